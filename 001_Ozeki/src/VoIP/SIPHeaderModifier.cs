/*
 * Applies the shared line-modifier logic to SIP messages, matching header lines by full or compact
 * name followed directly by ':'. PrepareAdditionalHeaders returns null here and can be overridden
 * to return extra outgoing headers.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class SIPHeaderModifier : AbstractMessageModifier, ISIPMessageManipulator
    {
        protected override string Separator
        {
            get
            {
                return ":";
            }
        }

        public virtual string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
        {
            return ChangeHeaderValue(true, incomingMessageInfo);
        }

        public virtual string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
        {
            return ChangeHeaderValue(false, outgoingMessageInfo);
        }

        public virtual IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo)
        {
            return null;
        }
    }
}
