using Foundation;
using System.CodeDom.Compiler;

namespace StreamingSettingTransfer
{
    [Register ("ViewController")]
    partial class ViewController
    {
        [Outlet]
        StreamingSettingTransfer.CustomButton CreateFileButton { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomTextField DestinationURL { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomTextField DisplayName { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomTextField PresetNo { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomComboBox PubKeyListComboBox { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomButton RefreshButton { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomButton ShowStreamNameButton { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomTextField StreamName { get; set; }

        [Outlet]
        StreamingSettingTransfer.CustomTextField StreamNameSecure { get; set; }

        [Action ("CreateFileButtonClicked:")]
        partial void CreateFileButtonClicked (Foundation.NSObject sender);

        [Action ("RefreshButtonClicked:")]
        partial void RefreshButtonClicked (Foundation.NSObject sender);

        [Action ("ShowStreamNameButtonClicked:")]
        partial void ShowStreamNameButtonClicked (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (CreateFileButton != null) {
                CreateFileButton.Dispose ();
                CreateFileButton = null;
            }

            if (RefreshButton != null) {
                RefreshButton.Dispose ();
                RefreshButton = null;
            }

            if (ShowStreamNameButton != null) {
                ShowStreamNameButton.Dispose ();
                ShowStreamNameButton = null;
            }

            if (PubKeyListComboBox != null) {
                PubKeyListComboBox.Dispose ();
                PubKeyListComboBox = null;
            }

            if (DestinationURL != null) {
                DestinationURL.Dispose ();
                DestinationURL = null;
            }

            if (StreamName != null) {
                StreamName.Dispose ();
                StreamName = null;
            }

            if (StreamNameSecure != null) {
                StreamNameSecure.Dispose ();
                StreamNameSecure = null;
            }

            if (PresetNo != null) {
                PresetNo.Dispose ();
                PresetNo = null;
            }

            if (DisplayName != null) {
                DisplayName.Dispose ();
                DisplayName = null;
            }
        }
    }
}
