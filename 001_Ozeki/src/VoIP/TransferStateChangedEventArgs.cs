namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// Describes a transfer progress step: a SIP status code, its reason phrase and the resulting
    /// TransferState.
    /// </summary>
    public class TransferStateChangedEventArgs : EventArgs
    {
        public int StatusCode { get; set; }

        public string ReasonPhrase { get; set; }

        public TransferState TransferState { get; set; }

        public TransferStateChangedEventArgs()
        { }

        public TransferStateChangedEventArgs(TransferState state)
        {
            // The status code is the enum's underlying integer value, and ReasonPhrase stays null.
            StatusCode = (int)state;
            TransferState = state;
        }

        public TransferStateChangedEventArgs(int statusCode, string reasonPhrase, TransferState state)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            TransferState = state;
        }
    }
}
