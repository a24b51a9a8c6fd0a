/*
 * Builds a settings file for a streaming destination from form input and a public key found on
 * mounted volumes. PubKeyListRefresh fills the key list, and changes to the key, preset number,
 * display name or URL rerun CheckCreFileButton, so the create button is enabled only when all of
 * them are filled. Clicking create derives an output path next to the key, asks before
 * overwriting, and writes the bytes from SSTData.MakeOutputData. Each outcome is reported by
 * storing a CustomDialogState in _state and performing the "CustomDialog" segue. PrepareForSegue
 * reads _state to fill the dialog, so _state must be set before each PerformSegue.
 */
using System;
using System.IO;

using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

using StreamingSettingTransfer.Model;

namespace StreamingSettingTransfer
{

    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Set just before every "CustomDialog" segue; PrepareForSegue turns it into the dialog's
        /// title and text.
        /// </summary>
        private CustomDialogState _state;
        /// <summary>
        /// True while the plain StreamName field is visible; CreateFile reads the password from
        /// whichever field this flag selects.
        /// </summary>
        private bool _isShowPassword;
        private NSTimer _endShowTimer;
        /// <summary>
        /// Kept between calls so the overwrite dialog and a later accepted overwrite use the same
        /// path.
        /// </summary>
        private string _outputFilePath = string.Empty;

        public ViewController (IntPtr handle) : base (handle)
        {
        }

        public override void ViewDidLoad ()
        {
            try {
                base.ViewDidLoad ();

                // Order matters: UIInit wires the fields, CheckCreFileButton sets the starting
                // button state, and then the key list is filled.
                UIInit ();

                CheckCreFileButton ();

                PubKeyListRefresh ();
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        public override void ViewWillAppear ()
        {
            base.ViewWillAppear ();
        }

        public override NSObject RepresentedObject {
            get {
                return base.RepresentedObject;
            }
            set {
                base.RepresentedObject = value;
                // Update the view, if already loaded.
            }
        }

        //
        // Event handler
        //

        partial void CreateFileButtonClicked (NSObject sender)
        {
            try {
                // With the key "/Volumes/USB/key.pub" and preset "3", the path is
                // "/Volumes/USB/key_setting3.rtmp". An existing file leads to the OverWright
                // dialog, whose accept handler writes the file.
                _outputFilePath = MakeOutputFilePath (PubKeyListComboBox.StringValue);

                if (File.Exists (_outputFilePath)) {
                    _state = CustomDialogState.OverWright;
                    PerformSegue ("CustomDialog", this);
                }
                else {
                    // When MakeOutputFilePath returns an empty string, File.Exists is false and
                    // the FileStream in CreateFile throws. CreateFile then returns false, which
                    // shows CreateFileError.
                    _state = CreateFile () ? CustomDialogState.CreateFileDone : CustomDialogState.CreateFileError;
                    PerformSegue ("CustomDialog", this);
                }
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        partial void RefreshButtonClicked (NSObject sender)
        {
            PubKeyListRefresh ();
        }

        partial void ShowStreamNameButtonClicked (NSObject sender)
        {
            try {
                // A click while the name is already shown does nothing, so the timer is not
                // restarted.
                if (!_isShowPassword) {
                    // Both the text and OldStringVal are copied, so the visible field continues
                    // from the same state as the hidden one.
                    StreamName.StringValue = StreamNameSecure.StringValue;
                    StreamName.OldStringVal = StreamNameSecure.OldStringVal;

                    _isShowPassword = true;
                    StreamName.Hidden = false;
                    StreamNameSecure.Hidden = true;
                    // This is a one-shot timer: after 20 seconds, timeOutShowPassword copies the
                    // text back and hides the plain field again.
                    _endShowTimer = NSTimer.CreateScheduledTimer (20, false, timeOutShowPassword);
                }
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        //
        // Other
        //

        void timeOutShowPassword (NSTimer timer)
        {
            try {
                // The copy runs in the reverse direction, so edits made while the name was shown
                // carry over to the secure field.
                StreamNameSecure.StringValue = StreamName.StringValue;
                StreamNameSecure.OldStringVal = StreamName.OldStringVal;

                _isShowPassword = false;
                StreamNameSecure.Hidden = false;
                StreamName.Hidden = true;
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        private void PubKeyListRefresh ()
        {
            try {
                // Clearing the list drops the selection to -1, so the CheckCreFileButton call
                // below disables the create button until a key is picked again.
                PubKeyListComboBox.RemoveAll ();

                PubKeyListComboBox.StringValue = "";

                CheckCreFileButton ();

                // Only the top level of each mounted volume is searched: "/Volumes/USB/key.pub" is
                // listed, but "/Volumes/USB/keys/key.pub" is not. Full paths are stored as items
                // so MakeOutputFilePath can split them.
                var volumesPath = Directory.GetDirectories ("/Volumes",
                                                           "*",
                                                           SearchOption.TopDirectoryOnly);

                foreach (var path in volumesPath) {
                    if (path.IndexOf ("Volumes") != -1) {
                        var files = Directory.GetFiles (path, "*.pub");

                        foreach (var file in files) {
                            PubKeyListComboBox.Add (new NSString (file));
                        }
                    }
                }
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        private bool CreateFile ()
        {
            bool createResult = false;

            try {
                var pubFilePath = PubKeyListComboBox.StringValue;

                // The visible field holds the current text, because each show or hide step copies
                // the text into it.
                string password = _isShowPassword ? StreamName.StringValue : StreamNameSecure.StringValue;

                var createData = SSTData.MakeOutputData (DisplayName.StringValue, DestinationURL.StringValue, password, pubFilePath);
                
                // FileMode.Create truncates an existing file, which is how an accepted overwrite
                // replaces it. createResult becomes true only after Write returns; any exception
                // leaves it false.
                using (var stream = new FileStream (_outputFilePath, FileMode.Create)) {

                    stream.Write (createData, 0, createData.Length);

                    createResult = true;
                }
            } catch {
            }

            return createResult;
        }

        private string MakeOutputFilePath (string keyPath)
        {
            try {
                // With no selection the method returns an empty string. int.Parse drops leading
                // zeros, so preset "03" gives "_setting3". An empty preset throws, and the system
                // error dialog is shown.
                if (PubKeyListComboBox.SelectedIndex > -1) {
                    string fileNameNoExt = Path.GetFileNameWithoutExtension (keyPath);

                    string directoryName = Path.GetDirectoryName (keyPath);

                    string outPutFormat = "{0}_setting{1}.rtmp";

                    return directoryName + @"/" + string.Format (outPutFormat, fileNameNoExt, int.Parse (PresetNo.StringValue));
                }
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }

            return string.Empty;
        }

        private void UIInit ()
        {
            try {
                var mainMessage = "Please input the \"Streaming ";
                var warningMessage = "\" provided by the streaming service vendor by using \"Copy & Paste\" from the Web page of the vendor. (Of course, direct input can be used)";
                // Both placeholders share this text and differ only by "Name" or "URL" inserted
                // between its two parts.
                var streamNamePlaceHolderString = mainMessage + "Name" + warningMessage;
                 
                var titleFont = NSFontManager.SharedFontManager.ConvertFont (NSFont.SystemFontOfSize (16f), NSFontTraitMask.Italic);
                
                StreamNameSecure.Cell.PlaceholderAttributedString = new NSAttributedString (streamNamePlaceHolderString,
                                                                                             titleFont,
                                                                                             NSColor.FromRgb (158, 158, 158));
                
                StreamNameSecure.FocusRingType = NSFocusRingType.None;
                StreamNameSecure.Bordered = false;
                StreamNameSecure.MaxLen = 255;
                // The anchored pattern ^[...]*$ describes the whole text: letters, digits and the
                // listed symbols are allowed, and an empty string also matches.
                StreamNameSecure.PermissionCharacters = "^[a-zA-Z0-9!#$%&/'()*+,-./:;<=>?@\\[\\]~_]*$";
                StreamNameSecure.Changed += (sender, e) => {
                    StreamNameSecure.CheckInputText ();
                };

                StreamName.Cell.PlaceholderAttributedString = new NSAttributedString (streamNamePlaceHolderString,
                                                                                      titleFont,
                                                                                      NSColor.FromRgb (158, 158, 158));
                StreamName.FocusRingType = NSFocusRingType.None;
                StreamName.Bordered = false;
                StreamName.MaxLen = 255;
                StreamName.PermissionCharacters = "^[a-zA-Z0-9!#$%&/'()*+,-./:;<=>?@\\[\\]~_]*$";
                // The stream name handlers do not call CheckCreFileButton, because the stream name
                // is not part of that check.
                StreamName.Changed += (sender, e) => {
                    StreamName.CheckInputText ();
                };

                PresetNo.FocusRingType = NSFocusRingType.None;
                PresetNo.Bordered = false;
                PresetNo.MaxLen = 2;
                // The preset is later passed to int.Parse, so this field accepts only digits.
                PresetNo.PermissionCharacters = "^[0-9]*$";
                PresetNo.Changed += (sender, e) => {
                    PresetNo.CheckInputText ();
                    CheckCreFileButton ();
                };

                DisplayName.FocusRingType = NSFocusRingType.None;
                DisplayName.Bordered = false;
                DisplayName.OldStringVal = "SETTING";
                DisplayName.MaxLen = 16;
                // This is the only pattern here without '_'.
                DisplayName.PermissionCharacters = "^[a-zA-Z0-9!#$%&/'()*+,-./:;<=>?@\\[\\]~]*$";
                DisplayName.Changed += (sender, e) => {
                    DisplayName.CheckInputText ();
                    CheckCreFileButton ();
                };

                var destinationPlaceHolderString = mainMessage + "URL" + warningMessage;
                
                DestinationURL.Cell.PlaceholderAttributedString = new NSAttributedString (destinationPlaceHolderString,
                                                                                           titleFont,
                                                                                           NSColor.FromRgb (158, 158, 158));
                DestinationURL.FocusRingType = NSFocusRingType.None;
                DestinationURL.Bordered = false;
                DestinationURL.MaxLen = 255;
                DestinationURL.PermissionCharacters = "^[a-zA-Z0-9!#$%&/'()*+,-./:;<=>?@\\[\\]~_]*$";
                DestinationURL.Changed += (sender, e) => {
                    DestinationURL.CheckInputText ();
                    CheckCreFileButton ();
                };

                // Each button is styled through ViewWillDraw before its frame is set.
                CreateFileButton.ViewWillDraw ();
                CreateFileButton.Frame = new CGRect (204f, 95f, 120f, 28f);

                ShowStreamNameButton.ViewWillDraw ();
                ShowStreamNameButton.Frame = new CGRect (878f, 240f, 32f, 28f);

                RefreshButton.ViewWillDraw ();
                RefreshButton.Frame = new CGRect (878f, 563f, 32f, 28f);

                // With editing off, the value changes only through list selection, which
                // SelectionChanged passes on to CheckCreFileButton.
                PubKeyListComboBox.Editable = false;
                PubKeyListComboBox.Frame = new CGRect (204f, 563f, 666f, 28f);
                PubKeyListComboBox.SelectionChanged += (sender, e) => {
                    CheckCreFileButton ();
                };
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        private void RestoreString (CustomTextField customText)
        {
            try {
                var caretPosition = StreamNameSecure.CurrentEditor.SelectedRange.Location - (StreamNameSecure.StringValue.Length - StreamNameSecure.OldStringVal.Length);

                StreamNameSecure.CurrentEditor.SelectedRange = new NSRange (caretPosition, 0);

                StreamNameSecure.StringValue = StreamNameSecure.OldStringVal;
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        private void CheckCreFileButton ()
        {
            try {

                // The button is disabled when no item is selected, the selected item's text is
                // empty, or the preset, display name or URL is empty. The || stops at the first
                // true test, so GetItemObject never runs with index -1.
                if (PubKeyListComboBox.SelectedIndex < 0 ||
                    string.Empty.Equals (PubKeyListComboBox.GetItemObject (PubKeyListComboBox.SelectedIndex).ToString ()) ||
                    string.Empty.Equals (PresetNo.StringValue) ||
                    string.Empty.Equals (DisplayName.StringValue) ||
                    string.Empty.Equals (DestinationURL.StringValue)) {
                    
                    CreateFileButton.SetDisableState ();

                    return;
                }

                CreateFileButton.SetEnableState ();
            } catch {
                _state = CustomDialogState.SystemError;
                PerformSegue ("CustomDialog", this);
            }
        }

        public override void PrepareForSegue (NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue (segue, sender);

            try {
                switch (segue.Identifier) {
                case "CustomDialog":
                    var nextController = segue.DestinationController as CustomDialogController;

                    // Only OverWright adds an accept handler. Accepting runs CreateFile and
                    // performs the segue again, so a second dialog reports done or error. The
                    // other states only set text.
                    switch(this._state) {
                    case CustomDialogState.OverWright:
                        nextController.DialogTitle = "Warning";
                        nextController.DialogDescription = "\"" + this._outputFilePath + "\" already exists.\n" + "Do you want to replace it?";
                        nextController.DialogAccepted += (s, e) => {
                            _state = CreateFile () ? CustomDialogState.CreateFileDone : CustomDialogState.CreateFileError;
                            PerformSegue ("CustomDialog", this);
                        };
                        break;

                    case CustomDialogState.CreateFileDone:
                        nextController.DialogTitle = "Create File completed";
                        nextController.DialogDescription = "Create File to \n\"" + _outputFilePath + "\"\nis completed.";
                        break;

                    case CustomDialogState.CreateFileError:
                        nextController.DialogTitle = "Create File failed";
                        nextController.DialogDescription = "Create File is failed.\nPlease Check Output Device.";
                        break;

                    case CustomDialogState.SystemError:
                        nextController.DialogTitle = "Error";
                        nextController.DialogDescription = "System error.";
                        break;
                    }

                    // State and Presentor are passed on for every state, including one with no
                    // matching case above.
                    nextController.State = _state;
                    nextController.Presentor = this;
                    break;
                }
            } catch {
            }
        }
    }
}
