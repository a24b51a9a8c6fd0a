/*
 * First page of the app: the user picks a region, reads that region's license text and agrees to
 * it or quits. Agreeing writes the chosen region into a hidden file in the working directory. On
 * later launches the file's content is found in ViewDidAppear, which skips straight to the main
 * page. The region is kept in the static Destination, and failures on agree go to the custom
 * dialog as a system error.
 */
using AppKit;
using CustomButton;
using Foundation;
using System;
using System.IO;
using System.Reflection;

namespace StreamingSettingTransfer
{
    [Register ("EulaPageController")]
    public class EulaPageController : NSViewController
    {
        /// <summary>
        /// Static, so the region survives after this controller is replaced and is shared by all
        /// instances; it holds "US" or "Others".
        /// </summary>
        static string _destination = "";
        public static string Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                _destination = value;
            }
        }
        private CustomDialogState _state;
        /// <summary>
        /// A relative path, so the agreement file is resolved against the process's current working
        /// directory; the leading dot hides it on macOS.
        /// </summary>
        private string _fileName = "./.Agree";
        /// <summary>
        /// Names of embedded manifest resources in this assembly, not file paths.
        /// </summary>
        private string _usEulaName = "StreamingSettingTransfer.Resources.License_US.txt";
        private string _othersEulaName = "StreamingSettingTransfer.Resources.License_Others.txt";
        private string _usEula = "";
        private string _othersEula = "";
        public EulaPageController (IntPtr handle) : base (handle)
    {
    }
    public override void ViewDidLoad ()
    {
        base.ViewDidLoad ();
        CancelButton.ViewWillDraw();
        AgreeButton.ViewWillDraw();
        USButton.State = NSCellStateValue.On;
        // Both texts are loaded once so switching region only swaps the shown string.
        _usEula = ReadEulaFile(_usEulaName);
        _othersEula = ReadEulaFile(_othersEulaName);
        ShowEula();
    }

    public override void ViewDidAppear ()
    {
        base.ViewDidAppear ();
        var destination = GetDestinationInfo();
        // Any non-empty file content counts as prior agreement and is taken as the destination
        // region.
        if (destination != "")
        {
            _destination = destination;
            // Enables the first item of the first menu's submenu, the same step AgreeButtonClick
            // takes after agreement.
            View.Window.Menu.Items[0].Submenu.Items[0].Enabled = true;
            PerformSegue("Main", this);
        }
    }

    public override NSObject RepresentedObject {
        get {
            return base.RepresentedObject;
        }
        set {
            base.RepresentedObject = value;
        }
    }
        /// <summary>
        /// Returns "" when the file is missing or unreadable, which ViewDidAppear treats as not yet
        /// agreed.
        /// </summary>
        private string GetDestinationInfo()
        {
            try
            {
             return System.IO.File.ReadAllText(_fileName);
            }
            catch
            {
                return "";
            }
        }
        public void MakeHiddenFile()
        {
            try
            {
                // Any state of OthersButton other than On records "US", matching ShowEula's
                // default.
                _destination = OthersButton.State == NSCellStateValue.On ? "Others" : "US";
                System.IO.File.WriteAllText(_fileName, _destination);
                var fileInfo = new System.IO.FileInfo(_fileName);
                fileInfo.Attributes |= System.IO.FileAttributes.Hidden;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns "" if the resource is not found (null stream) or reading fails, so a missing
        /// text leaves the view empty.
        /// </summary>
        internal string ReadEulaFile(string fileName)
        {
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                return "";
            }
            return "";
        }
        /// <summary>
        /// Shows the text for the selected region; USButton starts On, so US is the default.
        /// </summary>
        private void ShowEula()
        {
            ((NSTextView)LicenseTextView.DocumentView).Value = OthersButton.State == NSCellStateValue.On ? _othersEula : _usEula;
        }
        [Action("RegionButtonClick:")]
        void RegionButtonClick(Foundation.NSObject sender)
        {
            ShowEula();
        }
        [Action("AgreeButtonClick:")]
        void AgreeButtonClick(Foundation.NSObject sender)
        {
            try
            {
                // MakeHiddenFile catches its own exceptions, so this catch only sees failures from
                // the menu access or the segue.
                MakeHiddenFile();
                View.Window.Menu.Items[0].Submenu.Items[0].Enabled = true;
                PerformSegue("Main", this);
            }
            catch
            {
                _state = CustomDialogState.SystemError;
                // The error path goes through PrepareForSegue, which reads _state to fill in the
                // dialog.
                PerformSegue("CustomDialog", this);
            }
        }
        [Action("CancelButtonClick:")]
        void CancelButtonClick(Foundation.NSObject sender)
        {
            NSApplication.SharedApplication.Terminate(this);
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            try
            {
                if (segue.Identifier == "CustomDialog")
                {
                    CustomDialogController cdc = segue.DestinationController as CustomDialogController;
                    // Only SystemError gets a title, text and accept handler here; other states
                    // pass through with empty strings.
                    if (_state == CustomDialogState.SystemError)
                    {
                        cdc.DialogTitle = "Error";
                        cdc.DialogDescription = "System error.";
                        cdc.DialogAccepted += (s, e) =>
                        {
                            NSApplication.SharedApplication.Terminate(this);
                        };
                    }
                    cdc.State = _state;
                    // Gives the dialog the controller it calls DismissViewController on when a
                    // button is clicked.
                    cdc.Presentor = this;
                }
            }
            catch
            {
            }
        }

        [Outlet]
        CustomButton AgreeButton { get; set; }

        [Outlet]
        CustomButton CancelButton { get; set; }

        [Outlet]
        NSScrollView LicenseTextView { get; set; }

        [Outlet]
        NSButton OthersButton { get; set; }

        [Outlet]
        NSButton USButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (AgreeButton != null)
            {
                AgreeButton.Dispose();
                AgreeButton = null;
            }
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }
            if (LicenseTextView != null)
            {
                LicenseTextView.Dispose();
                LicenseTextView = null;
            }
            if (USButton != null)
            {
                USButton.Dispose();
                USButton = null;
            }
            if (OthersButton != null)
            {
                OthersButton.Dispose();
                OthersButton = null;
            }
        }
    }
}
