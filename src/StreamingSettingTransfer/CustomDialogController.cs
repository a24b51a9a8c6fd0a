/*
 * Modal dialog controller set up by a presenting controller before it appears. The presenter sets
 * the state, title, description and Presentor, and attaches handlers to the accept and cancel
 * events. ViewWillAppear lays out the buttons and window for the known states. The button actions
 * raise an event and then ask Presentor to dismiss the dialog. A SystemError dialog quits the
 * application when it disappears.
 */
using AppKit;
using CustomButton;
using Foundation;
using System;

namespace StreamingSettingTransfer
{
    [Register ("CustomDialogController")]
    public class CustomDialogController : NSViewController
    {
        /// <summary>
        /// Chooses the layout in ViewWillAppear and whether ViewWillDisappear terminates the app;
        /// None means no dialog content.
        /// </summary>
        private CustomDialogState _state;
        string _dialogTitle = "";
        public string DialogTitle
        {
            get
            {
                return _dialogTitle;
            }
            set
            {
                _dialogTitle = value;
            }
        }
        string _dialogDescription = "";
        private NSViewController _presentor;
        public string DialogDescription
        {
            get
            {
                return _dialogDescription;
            }
            set
            {
                _dialogDescription = value;
            }
        }
        public NSViewController Presentor
        {
            get
            {
                return _presentor;
            }
            set
            {
                _presentor = value;
            }
        }
        public CustomDialogState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }
        /// <summary>
        /// Presentor must be set before either button is clicked; EulaPageController sets it to
        /// itself in PrepareForSegue.
        /// </summary>
        private void CloseDialog()
        {
            Presentor.DismissViewController(this);
        }
        /// <summary>
        /// Public delegate fields rather than events; handlers are attached with += and called with
        /// this dialog as sender.
        /// </summary>
        public EventHandler DialogAccepted;
        public EventHandler DialogCanceled;

        internal void RaiseDialogAccepted()
        {
            if (this.DialogAccepted != null)
            {
                this.DialogAccepted(this, EventArgs.Empty);
            }
        }
        internal void RaiseDialogCanceled()
        {
            if (this.DialogCanceled != null)
            {
                this.DialogCanceled(this, EventArgs.Empty);
            }
        }
        [Action("AcceptDialog:")]
        void AcceptDialog(Foundation.NSObject sender)
        {
            // The handlers run before the dismissal, while the dialog is still presented.
            RaiseDialogAccepted();
            CloseDialog();
        }
        [Action("CancelDialog:")]
        void CancelDialog(Foundation.NSObject sender)
        {
            RaiseDialogCanceled();
            CloseDialog();
        }

        public CustomDialogController (IntPtr handle) : base (handle)
    {
    }
    public override void ViewDidLoad ()
    {
        base.ViewDidLoad ();
    }
    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        OKButton.ViewWillDraw();
        // Fixed frames put OK at the right and Cancel 10 points to its left, both 120x28.
        OKButton.Frame = new CoreGraphics.CGRect(456, 12, 120, 28);
        CancelButton.ViewWillDraw();
        CancelButton.Frame = new CoreGraphics.CGRect(326, 12, 120, 28);
        switch (_state)
        {
            case CustomDialogState.CreateFileDone:
            case CustomDialogState.CreateFileError:
            case CustomDialogState.SystemError:
            case CustomDialogState.OverWright:
                // Only the overwrite prompt offers a choice, so the other three states show just
                // the OK button.
                if (_state != CustomDialogState.OverWright)
                {
                    CancelButton.Hidden = true;
                }
                Info.StringValue = _dialogDescription;
                View.Window.Title = _dialogTitle;
                View.Window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameDarkAqua);
                View.Window.TitlebarAppearsTransparent = true;
                // Clearing the Resizable bit keeps the window's other style flags as they were.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
                break;
            case CustomDialogState.None:
            default:
                // An unknown or None state shows nothing and reports the dialog as canceled right
                // away.
                if (this.DialogCanceled != null)
                {
                    this.DialogCanceled(this, EventArgs.Empty);
                }
                break;
        }
    }
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            if (_state == CustomDialogState.SystemError)
            {
                // Closing a system-error dialog by any route ends the application.
                AppKit.NSApplication.SharedApplication.Terminate(this);
            }
        }

        [Outlet]
        CustomButton CancelButton { get; set; }

        [Outlet]
        NSTextField Info { get; set; }

        [Outlet]
        CustomButton OKButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (OKButton != null)
            {
                OKButton.Dispose();
                OKButton = null;
            }
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }
            if (Info != null)
            {
                Info.Dispose();
                Info = null;
            }
        }
    }
}
