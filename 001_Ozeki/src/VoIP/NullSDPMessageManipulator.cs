/*
 * SDP manipulator that does nothing: both directions return null instead of a rewritten message.
 */
namespace Ozeki.VoIP
{
	public class NullSDPMessageManipulator : ISDPMessageManipulator
	{
		public string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
		{
			return null;
		}

		public string ModifyOutgoingMessage(MessageModifierInfo outGoingMessageInfo)
		{
			return null;
		}
	}
}
