namespace Ozeki.VoIP
{
    /// <summary>
    /// The dialog protocol layer. Extension factories can be registered with it to take part in
    /// dialog handling.
    /// </summary>
    public interface IDialogLayer : ISIPProtocolLayer, IDialogMessageHelper
    {
        void RegisterExtension(AbstractExtensionFactory abstractExtensionFactory);
    }

    /// <summary>
    /// Dialog rules: which requests and responses create a dialog, end it or refresh its target.
    /// </summary>
    public interface IDialogMessageHelper
    {
        bool DoesCreateDialog(Response resp);

        bool DoesCreateDialog(Request req);

        bool IsTerminateRequest(SIPMessage msg);

        bool IsTargetRefreshRequest(MethodType method);

        /// <summary>
        /// The reason is optional and defaults to null.
        /// </summary>
        Response GenerateResponse(Request req, ResponseCodes code, string reason = null);
    }

    /// <summary>
    /// Hooks that let an extension decide, message by message, how dialogs are created, refreshed,
    /// established and terminated.
    /// </summary>
    public interface IDialogManagerExtension
    {
        /// <summary>
        /// Gets the datermine the owner creates a dialog.
        /// </summary>
        bool DoesCreateDialog(Request req);
        /// <summary>
        /// Gets the datermine the owner modifies a dialog.
        /// </summary>
        bool IsTargetRefreshRequest(MethodType method);
        /// <summary>
        /// Gets the datermine the owner establishes a dialog.
        /// </summary>
        bool DoesEstablishDialog(Response resp);
        /// <summary>
        /// Determines whether it is appropriate message or not.
        /// </summary>
        bool IsAppropriateMessage(SIPMessage msg);
        /// <summary>
        /// Determines whether message terminates dialog or not.
        /// </summary>
        bool IsDialogTerminateRequest(SIPMessage msg);
    }
}
