/*
 * Declares a logger hook called with received and sent SIP messages, and string constants for
 * header token names and their allowed values.
 */
using System.Diagnostics.CodeAnalysis;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISIPMessageLogger
    {
        void HandleReceivedMessage(SIPMessage msg);
        void HandleSentMessage(SIPMessage msg);
    }

    /// <summary>
    /// All members are const, so their values are copied into each compiled caller; changing one
    /// means rebuilding every assembly that uses it.
    /// </summary>
    public static class RPIConsts
    {
        /// <summary>
        /// Each TokenName constant is a parameter name, and the Value constants sharing its prefix
        /// are the values written for it, so screen pairs with yes or no.
        /// </summary>
        public const string ScreenTokenName = "screen";
        public const string ScreenValueNo = "no";
        public const string ScreenValueYes = "yes";
        public const string PartyTokenName = "party";
        public const string PartyValueCalling = "calling";
        public const string PartyValueCalled = "called";
        public const string IdTypeTokenName = "id-type";
        public const string IdTypeValueSubscriber = "subscriber";
        public const string IdTypeValueUser = "user";
        public const string IdTypeValueAlias = "alias";
        public const string IdTypeValueReturn = "return";
        public const string IdTypeValueTerm = "term";
        public const string PrivacyTokenName = "privacy";
        public const string PrivacyValueFull = "full";
        public const string PrivacyValueName = "name";
        public const string PrivacyValueUri = "uri";
        public const string PrivacyValueOff = "off";
    }


}
