/*
 * Gives a layer-backed button a flat grey, rounded look whose background color follows the mouse.
 * SetButtonState runs from ViewWillDraw, styles the title and picks the enabled or disabled color.
 * The mouse handlers then swap colors on enter, exit, press and release, but only while Enabled,
 * so a disabled button keeps its dim color. UpdateTrackingAreas supplies the enter and exit
 * events. SetEnableState and SetDisableState change Enabled and the color together.
 */
using System;

using Foundation;
using AppKit;
using CoreAnimation;
using CoreGraphics;

namespace StreamingSettingTransfer
{
    [Register("CustomButton")]
    public partial class CustomButton : NSButton
    {
        /// <summary>
        /// Kept so the previous tracking area can be removed before a new one is added.
        /// </summary>
        private NSTrackingArea _trackingArea;
        
        /// <summary>
        /// The grey levels order the states: hover (189) is lighter than the resting color (179),
        /// and pressed (143) is darker.
        /// </summary>
        private CGColor ActiveColor = NSColor.FromRgb (179, 179, 179).CGColor;
        private CGColor HoverColor = NSColor.FromRgb (189, 189, 189).CGColor;
        private CGColor PressedColor = NSColor.FromRgb (143, 143, 143).CGColor;
        private CGColor DisableColor = NSColor.FromSrgb (90, 90, 90, 0.3f).CGColor;

        public CustomButton() {
        }

        public CustomButton(IntPtr ptr) : base(ptr) 
        {
            // Only this constructor creates a layer, and every color change below writes to Layer.
            this.Layer = CALayer.Create();
        }

        public CustomButton(NSCoder coder) : base(coder)
        {
        }

        public CustomButton(CGRect frameRect) : base(frameRect)
        {
        }

        public CustomButton(NSObjectFlag t) : base(t)
        {
        }

        public CustomButton(System.Drawing.RectangleF frameRect) : base (frameRect)
        {
        }
        //
        // Life Cycle
        //
        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);

            // The color stays unchanged when the button is disabled. MouseUp returns to
            // ActiveColor rather than HoverColor.
            if (this.Enabled)
            {
                Layer.BackgroundColor = ActiveColor;
            }
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            if (this.Enabled)
            {
                Layer.BackgroundColor = HoverColor;
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            if (this.Enabled)
            {
                Layer.BackgroundColor = ActiveColor;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (this.Enabled)
            {
                Layer.BackgroundColor = PressedColor;
            }
        }

        public override void ViewWillDraw ()
        {
            base.ViewWillDraw ();
            SetButtonState();
        }

        public override void UpdateLayer()
        {
            base.UpdateLayer();
        }

        public override void UpdateTrackingAreas()
        {
            // Removing the old area first keeps one area per button, so enter and exit events are
            // not delivered twice.
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            var options = NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited;
            // With InVisibleRect, AppKit follows the visible rect and ignores the Bounds passed
            // here, so a resize needs no new geometry.
            _trackingArea = new NSTrackingArea(this.Bounds, options, this, null);
            AddTrackingArea(_trackingArea);
            base.UpdateTrackingAreas();
        }

        //
        // Other
        //
        public void SetDisableState()
        {
            this.Enabled = false;
            Layer.BackgroundColor = DisableColor;
        }

        public void SetEnableState()
        {
            this.Enabled = true;
            Layer.BackgroundColor = ActiveColor;
        }

        public void SetButtonState()
        {
            Layer.CornerRadius = 5f;
            // This color is overwritten at once by the Enabled branch below, so the final color
            // always matches Enabled.
            Layer.BackgroundColor = ActiveColor;

            var attributedTitle = new NSMutableAttributedString(this.Title);

            // Each attribute spans the whole title, from 0 to Title.Length; an empty title gives
            // an empty range.
            attributedTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.SystemFontOfSize(14f), new NSRange(0, this.Title.Length));
            attributedTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.FromRgb(42, 42, 42), new NSRange(0, this.Title.Length));
            attributedTitle.SetAlignment(NSTextAlignment.Center, new NSRange(0, this.Title.Length));

            this.AttributedTitle = attributedTitle;

            if (this.Enabled) {
                SetEnableState ();
            } else {
                SetDisableState ();
            }
        }
    }
}
