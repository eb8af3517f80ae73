/*
 * Sends an ACK for an INVITE in a dialog and returns the request.
 */
using Ozeki.Media;

namespace Ozeki.VoIP
{
	public interface IAckSenderUA
	{
		Request SendACK(Request invite, DialogID dialogID, MediaDescription answer);
	}
}
