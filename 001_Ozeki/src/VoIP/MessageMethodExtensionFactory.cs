/*
 * Registers MESSAGE as an allowed SIP method through the stack's extension tags.
 */
namespace Ozeki.VoIP
{
	public class MessageMethodExtensionFactory : AbstractExtensionFactory
	{
		public override SIPStackExtensionTags CreateExtensionTags()
		{
			return new SIPStackExtensionTags()
			{
				AllowedMethods =
					{
						"MESSAGE"
					}
			};
		}
	}
}
