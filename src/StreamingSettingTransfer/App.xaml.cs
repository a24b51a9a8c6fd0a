/*
 * WPF application class; its constructor attaches Costura's assembly loader first.
 */
using System.Windows;

namespace StreamingSettingTransfer
{
    public partial class App : Application
    {
        public App()
        {
            Costura.AssemblyLoader.Attach();
        }
    }
}
