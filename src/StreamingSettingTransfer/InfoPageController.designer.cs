using Foundation;
using System.CodeDom.Compiler;

namespace StreamingSettingTransfer
{
    [Register ("InfoPageController")]
    partial class InfoPageController
    {
        [Outlet]
        StreamingSettingTransfer.CustomButton HelpButton { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomButton LicenseButton { get; set; }

        [Outlet]
        AppKit.NSTextField Version { get; set; }

        [Action ("HelpButtonClick:")]
        partial void HelpButtonClick (Foundation.NSObject sender);

        [Action ("LicenseButtonClick:")]
        partial void LicenseButtonClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (HelpButton != null) {
                HelpButton.Dispose ();
                HelpButton = null;
            }

            if (LicenseButton != null) {
                LicenseButton.Dispose ();
                LicenseButton = null;
            }

            if (Version != null) {
                Version.Dispose ();
                Version = null;
            }
        }
    }
}
