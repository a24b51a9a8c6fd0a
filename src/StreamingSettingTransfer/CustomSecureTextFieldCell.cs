/*
 * Shrinks a secure text field cell's height by one border thickness, both when drawing and when
 * selecting text. This keeps the field editor and the drawn cell on the same reduced rectangle.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace StreamingSettingTransfer
{
    [Register("CustomSecureTextFieldCell")]
    partial class CustomSecureTextFieldCell : NSSecureTextFieldCell
    {
        float borderThickness = 1f;

        public  CustomSecureTextFieldCell() : base(NSObjectFlag.Empty)
        {
        }

        public CustomSecureTextFieldCell (NSCoder coder) : base (coder)
        {
        }

        public CustomSecureTextFieldCell (string aString) : base (NSObjectFlag.Empty)
        {
        }

        public CustomSecureTextFieldCell (NSImage image) : base (NSObjectFlag.Empty)
        {
        }

        public CustomSecureTextFieldCell (IntPtr handle) : base (handle)
        {
        }

        public override void SelectWithFrame (CGRect cellFrame, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength)
        {
            // CGRect is a struct, so this edits a local copy. A 28-point frame becomes 27 before
            // the base call.
            cellFrame.Height -= borderThickness;

            base.SelectWithFrame(cellFrame, inView, editor, delegateObject, selStart, selLength);
        }

        public override void DrawWithFrame (CGRect cellFrame, NSView inView)
        {
            cellFrame.Height -= borderThickness;

            base.DrawWithFrame(cellFrame, inView);
        }        
    }
}
