/*
 * Registers an empty AppKit view controller named CreateFileDialogController, built only from a
 * native handle.
 */
using System;

using Foundation;
using AppKit;

namespace StreamingSettingTransfer
{
	[Register("CreateFileDialogController")]
	public class CreateFileDialogController : NSViewController
	{
		public CreateFileDialogController(IntPtr handle) : base (handle)
		{
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}
