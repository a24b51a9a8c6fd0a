/*
 * Non-editable combo box that paints its own bottom border line and a chevron over the standard
 * drawing. The chevron sits in a square at the right edge. The popup and dismiss events keep a
 * flag that DrawRect reads to pick the stroke color and which way the chevron points.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Drawing;

namespace StreamingSettingTransfer
{
    [Register("CustomComboBox")]
    public class CustomComboBox : NSComboBox
    {
        /// <summary>
        /// True from WillPopUp until WillDismiss; DrawRect reads it to choose between the open and
        /// closed drawing.
        /// </summary>
        bool _popup;
        public CustomComboBox (IntPtr handle) : base (handle)
    {
            ViewWillDraw();
            this.Editable = false;
            this.WillPopUp += (object sender, EventArgs e) => { _popup = true; };
            this.WillDismiss += (object sender, EventArgs e) => { _popup = false; };
    }
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
        }

        public override void DrawRect(CGRect cellFrame)
        {
            base.DrawRect(cellFrame);
            try
            {
                // Square as tall as the frame at its right edge; for a 100x24 frame it is x=76,
                // width 24, so the chevron apex lands at x=88.
                var rect = new CGRect(cellFrame.X + cellFrame.Size.Width - cellFrame.Size.Height, cellFrame.Y, cellFrame.Size.Height, cellFrame.Size.Height);
                var linewidth = 1f;
                var borderPath = new NSBezierPath();
                borderPath.LineWidth = linewidth;
                // The border is a 1-point line one half-width below the frame's top y value, so
                // the whole stroke stays inside the frame.
                borderPath.MoveTo(new CGPoint(0, cellFrame.Height - (linewidth/2)));
                borderPath.LineTo(new CGPoint(cellFrame.Width, cellFrame.Height - (linewidth / 2)));
                if (_popup)
                {
                    NSColor.FromRgb(4, 112, 191).SetStroke();
                    borderPath.Stroke();
                    var path = new NSBezierPath { LineWidth = 1 };
                    NSColor.FromRgb(153, 153, 153).SetStroke();
                    // With height 24 the apex is at y=24/3+2=10 and the arms end at y=24-8-2=14,
                    // at x=76+6+2=84 and x=100-6-2=92.
                    path.MoveTo(new CGPoint(rect.X + (rect.Width / 2), rect.Height / 3 + 2));
                    path.LineTo(new CGPoint(rect.X + (rect.Width / 4) + 2, rect.Height - (rect.Height / 3) - 2));
                    path.Stroke();
                    path.MoveTo(new CGPoint(rect.X + (rect.Width / 2), rect.Height / 3 + 2));
                    path.LineTo(new CGPoint(cellFrame.Width - (rect.Width / 4) - 2, rect.Height - (rect.Height / 3) - 2));
                    path.Stroke();
                    // A 1-point segment across the apex fills in the point where the two arms
                    // meet.
                    path.MoveTo(new CGPoint(rect.X + (rect.Width / 2) - 0.5, rect.Height / 3 + 2));
                    path.LineTo(new CGPoint(rect.X + (rect.Width / 2) + 0.5, rect.Height / 3 + 2));
                    path.Stroke();
                }
                else
                {
                    NSColor.FromRgb(153, 153, 153).SetStroke();
                    borderPath.Stroke();
                    var path = new NSBezierPath { LineWidth = 1 };
                    NSColor.FromRgb(153, 153, 153).SetStroke();
                    // The closed state uses the same points with the y values swapped, so the
                    // chevron points the other way.
                    path.MoveTo(new CGPoint(rect.X + (rect.Width / 2), rect.Height - (rect.Height / 3) - 2));
                    path.LineTo(new CGPoint(rect.X + (rect.Width / 4)+2, rect.Height / 3 + 2));
                    path.Stroke();
                    path.MoveTo(new CGPoint(rect.X + (rect.Width / 2), rect.Height - (rect.Height / 3) - 2));
                    path.LineTo(new CGPoint(cellFrame.Width - (rect.Width / 4) - 2, rect.Height / 3 + 2));
                    path.Stroke();
                    path.MoveTo(new CGPoint(rect.X + (rect.Width / 2)-0.5 , rect.Height - (rect.Height / 3) - 2));
                    path.LineTo(new CGPoint(rect.X + (rect.Width / 2)+0.5, rect.Height - (rect.Height / 3) - 2));
                    path.Stroke();
                }
            }
            catch(Exception e)
            {
                // A drawing failure is only written to debug output and the control keeps whatever
                // base.DrawRect painted.
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
