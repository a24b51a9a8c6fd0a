/*
 * Masks a WPF TextBox. The typed characters live in Password, a dependency property that binds
 * two-way by default, and Text shows one ● for each character. OnTextChanged copies each edit from
 * Text into Password, rewrites the mask and restores the caret. Setting Password from code or a
 * binding makes OnPasswordChanged rewrite the mask. Each handler first checks whether Text already
 * equals the mask, which ends the round trip between them.
 */
using System.Windows;
using System.Windows.Controls;

namespace StreamingSettingTransfer
{
    /// <summary>
    /// Password holds what is typed; Text shows one ● a character.
    /// </summary>
    public class PasswordTextBox : TextBox
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(string), typeof(PasswordTextBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordTextBox)d;
            var mask = new string('●', box.Password.Length);
            if (box.Text != mask)
            {
                box.Text = mask;
                box.CaretIndex = mask.Length;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            var password = this.Password ?? "";
            if (this.Text == new string('●', password.Length))
            {
                return;
            }
            foreach (var change in e.Changes)
            {
                // With password "abcd" shown as ●●●●, typing x after the second character gives
                // Text ●●x●● and one change at offset 2 that adds 1. Substring reads "x", and
                // Password becomes "abxcd".
                password = password.Remove(change.Offset, change.RemovedLength)
                    .Insert(change.Offset, this.Text.Substring(change.Offset, change.AddedLength));
            }
            var caret = this.CaretIndex;
            this.Password = password;
            this.Text = new string('●', this.Password.Length);
            this.CaretIndex = caret;
        }
    }
}
