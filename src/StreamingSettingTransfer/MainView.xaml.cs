/*
 * Code-behind for the main window: it builds the view model from the combo box and the window,
 * binds it as DataContext, and hands file creation and list reload to it. The password field can
 * be shown as plain text for 20 seconds, after which it is masked again with any edits kept.
 */
using System;
using System.Windows;
using StreamingSetterTransfer;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace StreamingSettingTransfer
{
    /// <summary>
    /// MainView.xaml の相互作用ロジック
    /// </summary>
    public partial class MainView : Window
    {
        private MainViewModel mainViewModel;
        /// <summary>
        /// True while the masked box is shown; ReleaseCheck sets it back after the delay.
        /// </summary>
        private bool isMask = true;
        /// <summary>
        /// Set during the 20 second wait so a second timer cannot start.
        /// </summary>
        private bool waitingRelease;

        public MainView()
        {
            InitializeComponent();
            this.mainViewModel = new MainViewModel(this.comboBox, this);
            this.DataContext = this.mainViewModel;
            // Start masked: the masked box is visible and the plain-text box hidden.
            this.passwordBox.Visibility = Visibility.Visible;
            this.passwordShowBox.Visibility = Visibility.Hidden;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.mainViewModel.CreateFile(sender, e);
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.mainViewModel.ReloadFileList();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            var securityWindow = new HelpView();
            // The owner is set only once the window has loaded.
            if (IsLoaded)
            {
                securityWindow.Owner = this;
            }
            securityWindow.ShowDialog();
        }

        /// <summary>
        /// 表示ボタンが押された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hiddenPassword_Click(object sender, RoutedEventArgs e)
        {
            // Only acts while masked, so clicking again during the visible period does not restart
            // the timer.
            if (this.isMask)
            {
                this.isMask = false;
                this.passwordShowBox.Text = this.passwordBox.Password;
                this.passwordBox.Visibility = Visibility.Hidden;
                this.passwordShowBox.Visibility = Visibility.Visible;
                this.ReleaseCheck();
            }
        }

        /// <summary>
        /// パスワードマスク解除を確認する処理
        /// </summary>
        private async void ReleaseCheck()
        {
            try
            {
                if (waitingRelease) return;

                this.waitingRelease = true;
                // Resumes on the UI thread, so the controls below can be changed directly.
                await Task.Delay(20000);
                this.passwordBox.Visibility = Visibility.Visible;
                this.passwordShowBox.Visibility = Visibility.Hidden;
                this.waitingRelease = false;
                isMask = true;
                // Copy the plain text back so edits made while unmasked are kept.
                this.passwordBox.Password = this.passwordShowBox.Text;
                this.passwordBox.Text = new string('●', this.passwordBox.Password.Length);
            }
            catch
            {
            }
        }
    }
}
