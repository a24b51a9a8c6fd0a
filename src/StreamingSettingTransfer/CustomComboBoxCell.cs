/*
 * Draws a combo box cell as a dark grey square at its right end, and draws the normal cell only in
 * the remaining left part. EditWithFrame has an empty override, so the base editor setup does not
 * run there.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace StreamingSettingTransfer
{
    [Register("CustomComboBoxCell")]
    partial class CustomComboBoxCell : NSComboBoxCell
    {
        private float borderThickness = 1f;
        private nfloat pointX = 0;
        private nfloat pointY = 0;
        private nfloat controlHeight = 0;
        private nfloat controlWidth = 0;

        public CustomComboBoxCell () : base(NSObjectFlag.Empty)
        {
        }

        public CustomComboBoxCell (NSCoder coder) : base (coder) {
        }

        public CustomComboBoxCell (string aString) : base (aString) {
        }
         
        public CustomComboBoxCell (IntPtr handle) : base(handle) {
        }

        private CGRect AdjustFrame (CGRect cellFrame)
        {
            return new CGRect (cellFrame.X, 
                               cellFrame.Y,
                               cellFrame.Width,
                               cellFrame.Height);
        }

        public override void EditWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent)
        {
        }
 
        public override void DrawWithFrame (CGRect cellFrame, NSView inView)
        {
            // The square's side equals the frame height and sits flush right; for a 200×28 frame
            // it spans x 172 to 200.
            CGRect arrowRange = new CGRect (
                x: (cellFrame.X + cellFrame.Size.Width) - (cellFrame.Size.Height),
                y: (cellFrame.Y),
                width: (cellFrame.Size.Height),
                height: (cellFrame.Size.Height)
            );

            // A stroke twice the height wide covers one height on each side of y = 0. The line
            // from arrowRange.X to the frame width therefore paints a solid block rather than a
            // thin line.
            var arrow = new NSBezierPath () {
                LineWidth = arrowRange.Height * 2
            };

            arrow.MoveTo (new CGPoint (arrowRange.X, 0));
            arrow.LineTo (new CGPoint (cellFrame.Width, 0));

            NSColor.FromRgb (72, 72, 72).SetStroke ();
            arrow.Stroke ();

            // 背景の描画
            var bgRange = new CGRect (
                x: cellFrame.X,
                y: cellFrame.Y,
                width: cellFrame.Width - cellFrame.Height,
                height: cellFrame.Height
            );

            // bgRange drops the square's width, so in the example 200 − 28 = 172 points are drawn
            // and the block stays uncovered.
            base.DrawWithFrame (bgRange, inView);
            base.DrawInteriorWithFrame(bgRange, inView);
        }        
    }
}
