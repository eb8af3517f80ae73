namespace Ozeki.VoIP
{
	/// <summary>
	/// SIP Dialog factory
	/// </summary>
	internal class DialogFactory
	{
		/// <summary>
		/// Create a SIPDialog
		/// </summary>
		/// <returns>Created Dialog</returns>
		internal ISIPDialog CreateDialog(SIPDialogSide side, Request request, Response resp, IDialogMessageHelper dialogHelper)
		{
			ISIPDialog dialog = SIPDialog.CreateDialog(side, request, resp, dialogHelper);
			// Failed creation gives null; only successful dialogs are wrapped.
			if (dialog == null)
				return null;
			return new SIPDialogWrapper(dialog);
		}
	}
}
