
/*
 * Response arguments for INFO requests; it adds nothing to SIPResponseArgs.
 */
namespace Ozeki.VoIP
{
	public class SIPInfoResponse : SIPResponseArgs
	{
		public SIPInfoResponse()
		{
		}
	}
}
