/*
 * Lists the states a custom dialog can be in, from None through SystemError.
 */
using CoreAnimation;

using CoreGraphics;
using AppKit;
using Foundation;

using StreamingSettingTransfer.Model;


namespace StreamingSettingTransfer
{
	public enum CustomDialogState
	{
		None,
		OverWright,
		CreateFileDone,
		CreateFileError,
		SystemError
	}
}
