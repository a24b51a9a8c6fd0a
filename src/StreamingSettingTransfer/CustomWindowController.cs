/*
 * Gives the main window a dark appearance and a transparent title bar once it is loaded from the
 * nib, and quits the whole application when that window closes.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace StreamingSettingTransfer
{
    [Register("CustomWindowController")]
    public partial class CustomWindowController : NSWindowController
    {
        public CustomWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public CustomWindowController(NSCoder coder) : base(coder)
        {
        }

        public CustomWindowController() : base("TitleBarDesigner")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            base.WindowDidLoad();

            base.Window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameDarkAqua);
            base.Window.TitlebarAppearsTransparent = true;

            // Any existing delegate is cleared before subscribing, so the WillClose event can
            // install its own delegate object.
            Window.WeakDelegate = null;
            Window.WillClose += (sender, e) => {
                NSApplication.SharedApplication.Terminate(this);
            };
        }
    }
}
