/*
 * Extends an AppKit text field with input filtering, focus-dependent border drawing, mouse-driven
 * background colors and Command-key editing shortcuts. CheckInputText checks the current text
 * against a maximum length and a regular expression, and on failure it restores the last accepted
 * text held in OldStringVal. The Cmd+V handler stores the field editor's selection in SelectRange
 * before pasting, so a rejected paste can restore that selection. The value 256 in both range
 * fields means no selection is saved.
 */
using System;
using System.Text.RegularExpressions;

using AppKit;
using CoreGraphics;
using Foundation;

namespace StreamingSettingTransfer
{
    [Register("CustomTextField")]
    public class CustomTextField : NSTextField
    {
        /// <summary>
        /// Sentinel location and length for _selectRange; a saved range whose location is 256 or
        /// more counts as no saved selection.
        /// </summary>
        private readonly int defaultRangeVal = 256;
        private string _oldStringVal = String.Empty;
        /// <summary>
        /// The default filter accepts only ASCII digits, and the * also lets an empty string pass.
        /// </summary>
        private string _permissionCharacters = "^[0-9]*$";
        private NSRange _selectRange = new NSRange(256, 256);
        /// <summary>
        /// Starts at 0, so until MaxLen is set, any non-empty text fails CheckInputText and is
        /// reverted.
        /// </summary>
        private int _maxLen;
        /// <summary>
        /// Set only when the base class accepts first responder status and cleared when editing
        /// ends; DrawRect picks the border color from it.
        /// </summary>
        private bool isFocused = false;
        private NSTrackingArea _trackingArea;

        private readonly NSColor ActiveColor = NSColor.FromRgb(70, 70, 70);
        private readonly NSColor HoverColor = NSColor.FromRgb(70, 70, 70);
        private readonly NSColor PressedColor = NSColor.FromRgb(143, 143, 143);
        private readonly NSColor DisableColor = NSColor.FromSrgb(90, 90, 90, 0.66f);

        #region GET SET
        public int MaxLen
        {
            get { return _maxLen; }
            set { _maxLen = value; }
        }
        public string OldStringVal
        {
            get { return _oldStringVal; }
            set { _oldStringVal = value; }
        }
        public string PermissionCharacters
        {
            get { return _permissionCharacters; }
            set { _permissionCharacters = value; }
        }
        public NSRange SelectRange
        {
            get { return _selectRange; }
            set { _selectRange = value; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Runs ViewWillDraw once at construction so the background color and tracking area exist
        /// before the first draw.
        /// </summary>
        public CustomTextField(IntPtr handle) : base(handle)
        {
            ViewWillDraw();
        }
        #endregion

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            Cell.BackgroundColor = ActiveColor;
            UpdateTrackingAreas();
        }

        /// <summary>
        /// Accepts the text when it fits MaxLen and matches PermissionCharacters, and records it as
        /// OldStringVal; otherwise it moves the caret and restores OldStringVal. A saved paste
        /// selection (location below 256) is restored as it was; without one, the caret moves one
        /// place left, stepping back over the rejected character. Example: MaxLen 3 and
        /// OldStringVal "12"; typing "a" gives "12a", which fails the regex, so the caret goes from
        /// 3 to 2 and the text returns to "12".
        /// </summary>
        public void CheckInputText()
        {
            try
            {
                if (StringValue.Length > _maxLen
                || !Regex.IsMatch(StringValue, _permissionCharacters))
                {
                    if (_selectRange.Location < defaultRangeVal)
                    {
                        CurrentEditor.SelectedRange = _selectRange;
                    } 
                    else
                    {
                        nint loc = CurrentEditor.SelectedRange.Location - 1;
                        CurrentEditor.SelectedRange = new NSRange(loc, 0);
                    }
                    StringValue = OldStringVal;
                    // Resetting the saved range after each check means a stored paste selection is
                    // used by at most one check.
                    _selectRange = new NSRange(defaultRangeVal, defaultRangeVal);
                }
                else
                {
                    OldStringVal = StringValue;
                    _selectRange = new NSRange(defaultRangeVal, defaultRangeVal);
                }
            }
            catch
            {
                // Any failure, such as CurrentEditor being null while the field is not being
                // edited, still reverts to the last accepted text and clears the saved range.
                StringValue = OldStringVal;
                _selectRange = new NSRange(defaultRangeVal, defaultRangeVal);
            }
        }  

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);
            isFocused = false;
        }

        public override bool BecomeFirstResponder()
        {
            if (base.BecomeFirstResponder())
            {
                isFocused = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Strokes one line at y = height minus half the border width and one at y = 0, blue while
        /// focused and gray otherwise. The half-width offset keeps the centered 1-point stroke
        /// inside the bounds at that edge. The path keeps its first segment, so the second Stroke
        /// redraws both lines in the same color.
        /// </summary>
        public override void DrawRect(CGRect cellFrame)
        {
            base.DrawRect(cellFrame);
            
            float borderWidth = 1f;

            NSBezierPath bezierPath = new NSBezierPath() { LineWidth = borderWidth };
            bezierPath.MoveTo(new CGPoint(0, cellFrame.Height - borderWidth / 2));
            bezierPath.LineTo(new CGPoint(cellFrame.Width, cellFrame.Height - borderWidth / 2));
            if (isFocused)
            {
                NSColor.FromRgb(4, 112, 191).SetStroke();//蓝色
            }
            else
            {
                NSColor.FromRgb(153, 153, 153).SetStroke();//灰色
            }
            bezierPath.Stroke();

            bezierPath.MoveTo(new CGPoint(0, 0));
            bezierPath.LineTo(new CGPoint(cellFrame.Width, 0));
            bezierPath.Stroke();
        }

        public override bool NeedsToDraw(CGRect aRect)
        {
            return base.NeedsToDraw(aRect);
        }

        /// <summary>
        /// The mouse handlers change the background only while the field is enabled; a disabled
        /// field keeps its current color.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            if (this.Enabled)
            {
                Cell.BackgroundColor = HoverColor;
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            if (this.Enabled)
            {
                Cell.BackgroundColor = ActiveColor;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (this.Enabled)
            {
                Cell.BackgroundColor = PressedColor;
            }
        }

        #region TextViewChangeColor

        /// <summary>
        /// This runs on every ViewWillDraw as well as when AppKit calls it, so the previous
        /// tracking area is removed rather than piling up. With InVisibleRect, AppKit ignores the
        /// Bounds passed in and tracks the visible rectangle; ActiveAlways keeps enter and exit
        /// events coming while the app is inactive.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            NSTrackingAreaOptions opts = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect;
            _trackingArea = new NSTrackingArea(Bounds, opts, this, null);
            AddTrackingArea(_trackingArea);

            base.UpdateTrackingAreas();
        }
        #endregion
        
        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
        }

        #region CmdControlKeyProcess
        /// <summary>
        /// Sends the standard editing selectors with a null target, which AppKit routes along the
        /// responder chain. Flags are masked to the device-independent bits and compared exactly:
        /// Command alone or with Caps Lock maps X, C, V, Z and A to cut, copy, paste, undo and
        /// select all. Command+Shift+Z maps to redo. Anything else falls through to the base class.
        /// </summary>
        public override bool PerformKeyEquivalent(NSEvent e)
        {
            if (e.Type == NSEventType.KeyDown)
            {
                // Lowercasing lets an uppercase character, as typed with Caps Lock on, match the
                // cases below.
                string key = e.CharactersIgnoringModifiers.ToLower();
                NSEventModifierMask modifiers = e.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask;
                if (modifiers == NSEventModifierMask.CommandKeyMask
                    || modifiers == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.AlphaShiftKeyMask))
                {
                    switch (key)
                    {
                        case "x":
                            NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("cut:"), null, this);
                            return true;
                        case "c":
                            NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("copy:"), null, this);
                            return true;
                        case "v":
                            try
							{
								// Saves the selection before pasting so CheckInputText can restore
								// it if the pasted text is rejected; if the field editor cannot be
								// read, the sentinel range means nothing is saved.
								SelectRange = Window.FieldEditor(false, null).SelectedRange;
							}
							catch
							{
								SelectRange = new NSRange(defaultRangeVal, defaultRangeVal);
							}
							NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("paste:"), null, this);
                            return true;
                        case "z":
                            NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("undo:"), null, this);
                            return true;
                        case "a":
                            NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("selectAll:"), null, this);
                            return true;
                        default:
                            break;
                    }
                }
                else if (modifiers == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask)
                    || modifiers == (NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask | NSEventModifierMask.AlphaShiftKeyMask))
                {
                    if (key == "z")
                    {
                        NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("redo:"), null, this);
                        return true;
                    }
                }
            }
            return base.PerformKeyEquivalent(e);
        }
        #endregion

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
