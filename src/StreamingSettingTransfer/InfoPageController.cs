/*
 * Runs an information page: it styles two buttons, shows the bundle's short version string, and
 * opens a help or license PDF when the matching button is clicked. Each step swallows its
 * exceptions, so a failure leaves the page partly set up instead of stopping it.
 */
using System;
using System.IO;

using Foundation;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using AVFoundation;

namespace StreamingSettingTransfer
{

    public partial class InfoPageController : NSViewController
    {
        /// <summary>
        /// These relative paths resolve against the process's current directory, not the app
        /// bundle.
        /// </summary>
        string _helpFile = "./Help.pdf";
        string _licence_US = "./License_US.pdf";
        string _licence_Others = "./License_Others.pdf";
        readonly string VersionText = "Streaming Setting Transfer\nVersion: ";

        public InfoPageController(IntPtr handle) : base(handle)
        {
        }

        //
        // Life Cycle
        //
        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();

            try {
                // ViewWillDraw applies the button styling before the frame is fixed. The buttons
                // sit side by side, 120×28, at x 20 and x 178.
                LicenseButton.ViewWillDraw ();
                LicenseButton.Frame = new CGRect (20f, 12f, 120f, 28f);

                HelpButton.ViewWillDraw ();
                HelpButton.Frame = new CGRect (178f, 12f, 120f, 28f);
            } catch {
            }
        }

        public override void ViewWillAppear ()
        {
            base.ViewWillAppear ();

            try {
                View.Window.Appearance = NSAppearance.GetAppearance (NSAppearance.NameDarkAqua);
                View.Window.TitlebarAppearsTransparent = true;
                // Clearing only the Resizable bit fixes the window size and keeps the other style
                // bits.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
                View.Window.Title = String.Empty;

                var info = NSBundle.MainBundle;
                // With a short version of "1.2", the second line reads "Version: 1.2".
                Version.StringValue = VersionText + info.ObjectForInfoDictionary ("CFBundleShortVersionString").ToString ();
            } catch {
            }
        }

        //
        // Event Handler
        //
        partial void HelpButtonClick (NSObject sender)
        {
            try {
                if (File.Exists (_helpFile)) {
                    NSWorkspace.SharedWorkspace.OpenFile (_helpFile);
                }
            } catch {
            }
        }

        partial void LicenseButtonClick (NSObject sender)
        {
            try {
                // The value "Others" selects the Others license, and any other value falls back to
                // the US one. A missing file is ignored without notice.
                var appFilePath = EulaPageController.Destination.Equals ("Others") ? _licence_Others : _licence_US;

                if (File.Exists (appFilePath)) {
                    NSWorkspace.SharedWorkspace.OpenFile (appFilePath);
                }
            } catch {
            }
        }
    }
}
