/*
 * Response details for a REFER, extending the general SIP response arguments with the transaction,
 * dialog, transport, contact and an Expires value.
 */
namespace Ozeki.VoIP
{
	public class ReferResponseArgs : SIPResponseArgs
	{
		public TransactionID TransactionID { get; set; }

		public IUserAgentInstance Owner { get; set; }
		public DialogID DialogID { get; set; }
		public Ozeki.Network.TransportInfo TransportInfo { get; set; }
		public SIPAddress Contact { get; set; }
		public int Expires { get; set; }

		public bool IsAccepted
		{
			// Any 2xx code counts as accepted: 202 yields true, while 180 or 403 yield false.
			get { return StatusCode >= 200 && StatusCode < 300; }
		}

		/// <summary>
		/// When no expiry is given, Expires becomes 200.
		/// </summary>
		public static ReferResponseArgs CreateFromStatusCode(int statusCode, int expires = 200)
		{
			ReferResponseArgs args = new ReferResponseArgs();
			args.SetFromStatusCode(statusCode);
			
			args.Expires = expires;
			
			return args;
		}
	}
}
