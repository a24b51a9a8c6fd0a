/*
 * Help window whose constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace StreamingSetterTransfer
{
    public partial class HelpView : Window
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
