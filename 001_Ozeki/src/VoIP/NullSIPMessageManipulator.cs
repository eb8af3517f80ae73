/*
 * SIP manipulator that does nothing: every method returns null, both for rewriting messages in
 * either direction and for the list of extra outgoing headers.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class NullSIPMessageManipulator : ISIPMessageManipulator
    {
        public string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
        {
            return null;
        }

        public string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
        {
            return null;
        }

        public IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo)
        {
            return null;
        }
    }
}
