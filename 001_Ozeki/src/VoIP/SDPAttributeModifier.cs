/*
 * Applies the shared line-modifier logic to SDP bodies, where each line has the form name=value,
 * so a modifier named 'a' matches lines that start with 'a=' in either direction.
 */
namespace Ozeki.VoIP
{
    public class SDPAttributeModifier : AbstractMessageModifier, ISDPMessageManipulator
    {
        protected override string Separator
        {
            get
            {
                return "=";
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
    }
}
