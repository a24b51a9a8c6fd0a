/*
 * Confirmation window naming an output path that already exists. OK sets DialogResult to true,
 * which closes a window opened with ShowDialog and reports the choice.
 */
using System.Windows;

namespace StreamingSetterTransfer
{
    public partial class OverWriteView : Window
    {
        public OverWriteView(string outFilePath)
        {
            InitializeComponent();
            this.message.Text = "\"" + outFilePath + "\" already exists.";
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
