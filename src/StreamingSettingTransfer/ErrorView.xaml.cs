/*
 * Error window whose constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace StreamingSetterTransfer
{
    public partial class ErrorView : Window
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
