/*
 * Entry point: initializes AppKit, then runs the application's main loop.
 */
using AppKit;

namespace StreamingSettingTransfer
{
    static class MainClass
    {
        static void Main (string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
