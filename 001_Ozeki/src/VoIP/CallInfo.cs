using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains common information for both caller and callee sides
    /// </summary>
    public class CallInfo
    {
        public IExtensionBase Owner { get; private set; }

        public string CallID { get; private set; }

        public bool IsIncoming { get; private set; }

        /// <summary>
        /// Settable within the assembly so the media details can be replaced after the call object
        /// is built.
        /// </summary>
        public MediaDescription MediaDescription { get; internal set; }

        public CallMediaInfo MediaInfo { get; internal set; }

        public DialInfo DialInfo { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CallInfo(ISessionCall call)
        {
            Owner = call.Owner;
            CallID = call.CallID;
            IsIncoming = call.IsIncoming;
            MediaDescription = call.MediaDescription;
            DialInfo = call.DialInfo;

            // MediaInfo is never null: a missing media description still produces the audio-only
            // default.
            var callMediaInfo = CallMediaInfo.FromMediaDescription(call.MediaDescription);
            MediaInfo = callMediaInfo ?? new CallMediaInfo();
        }

        /// <summary>
        /// Replaces the dial info with one built from the dialed SIP address and the call's caller
        /// ID as caller.
        /// </summary>
        public static CallInfo CreateAsCaller(ISessionCall call)
        {
            return new CallInfo(call)
            {
                DialInfo = new DialInfo(call.DialInfo.SIPDialed, call.CallerIDAsCaller),
            };
        }

        /// <summary>
        /// The dialed argument is not used; the result is the same as the single-argument overload.
        /// </summary>
        public static CallInfo CreateAsCaller(ISessionCall call, SIPAddress dialed)
        {
            return CreateAsCaller(call);
        }

        public override string ToString()
        {
            return string.Format("{0}", CallID);
        }
    }
}
