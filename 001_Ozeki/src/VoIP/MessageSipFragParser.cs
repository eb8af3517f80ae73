using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This class parses the content of message/sipfrag SIP NOTIFY messages 
    /// (message/sipfrag, that are sent in the bodies of SIP NOTIFY messages, that 
    /// provide feedback on the status of an active SIP REFER (used for call transfer) 
    /// based call transfer).
    /// </summary>
    public class MessageSipFragParser : IContentParser<TransferStateChangedEventArgs>
    {
        public string ContentType
        {
            get { return "message/sipfrag"; }
        }

        /// <summary>
        /// Expects a status line such as "SIP/2.0 180 Ringing": 180 becomes StatusCode and
        /// "Ringing" the reason, with any trailing CR or LF removed.
        /// </summary>
        public TransferStateChangedEventArgs Parse(string content)
        {
            // The limit of 3 keeps spaces inside the reason phrase.
            string[] parts = content.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3) return null;

            TransferStateChangedEventArgs args = new TransferStateChangedEventArgs();

            int statusCode = 0;
            if (!Int32.TryParse(parts[1], out statusCode)) return null;
            args.StatusCode = statusCode;
            args.ReasonPhrase = parts[2].Trim(new char[] { '\r', '\n' });
            args.TransferState = TransferStateEx.FromStatusCode(statusCode);

            return args;
        }
    }
}
