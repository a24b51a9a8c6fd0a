/*
 * Application delegate registered for AppKit whose launch and termination callbacks add nothing to
 * the base behaviour.
 */
using AppKit;
using Foundation;

namespace StreamingSettingTransfer
{
    [Register ("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public AppDelegate ()
        {
        }

        public override void DidFinishLaunching (NSNotification notification)
        {
        }

        public override void WillTerminate (NSNotification notification)
        {
        }
    }
}
