/*
 * Takes the border thickness off the cell frame's height before the base class draws the cell or
 * sets up the field editor for a selection. As a result, the drawn text and the editing area both
 * stop one point short of the full frame height.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace StreamingSettingTransfer
{
    [Register ("CustomTextFieldCell")]
	class CustomTextFieldCell : NSTextFieldCell
	{
		/// <summary>
		/// Amount taken off the frame height in both overrides.
		/// </summary>
		float borderThickness = 1f;
		NSColor StrokeColor = NSColor.FromRgb(153,153,153); 
		public CustomTextFieldCell() : base(NSObjectFlag.Empty)
		{
		}

		public CustomTextFieldCell(NSCoder coder) : base(coder)
		{
		}

		public CustomTextFieldCell(string aString) : base(NSObjectFlag.Empty)
		{
		}

		public CustomTextFieldCell(NSImage image) : base(NSObjectFlag.Empty)
		{
		}

		public CustomTextFieldCell(IntPtr handle) : base(handle)
		{
		}

		public override void SelectWithFrame(CGRect cellFrame, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength)
		{
			cellFrame.Height -= borderThickness;
			base.SelectWithFrame(cellFrame, inView, editor, delegateObject, selStart, selLength);
		}

		public override void DrawWithFrame(CGRect cellFrame, NSView inView)
		{
			cellFrame.Height -= borderThickness;
			base.DrawWithFrame(cellFrame, inView);
		}
	}
}
