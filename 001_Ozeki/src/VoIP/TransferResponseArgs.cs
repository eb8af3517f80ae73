/*
 * Transfer result reported to the owner identified by OwnerID, convertible to and from
 * ReferResponseArgs. Both conversions copy the status code and Expires. ToReferResponseArgs also
 * takes the transaction ID from the original request arguments, while CreateFromReferResponseArgs
 * copies CSeq and Call-ID.
 */
namespace Ozeki.VoIP
{
	public class TransferResponseArgs : SIPResponseArgs
	{
		public string OwnerID { get; private set; }
		public int Expires { get; private set; }

		public TransferResponseArgs(string ownerID)
		{
			OwnerID = ownerID;
		}

		/// <summary>
		/// Expires defaults to 200 here, as in ReferResponseArgs.CreateFromStatusCode, whereas the
		/// plain constructor leaves it at 0.
		/// </summary>
		public static TransferResponseArgs CreateFromStatusCode(string ownerID, int statusCode, int expires = 200)
		{
			TransferResponseArgs args = new TransferResponseArgs(ownerID);
			args.SetFromStatusCode(statusCode);
			
			args.Expires = expires;
			
			return args;
		}

		public ReferResponseArgs ToReferResponseArgs(ReferRequestArgs requestArgs)
		{
			ReferResponseArgs args = new ReferResponseArgs();
			args.SetFromStatusCode(StatusCode);

			args.Expires = Expires;
			args.TransactionID = requestArgs.TransactionID;

			return args;
		}

		public static TransferResponseArgs CreateFromReferResponseArgs(string ownerID, ReferResponseArgs args)
		{
			TransferResponseArgs transferArgs = new TransferResponseArgs(ownerID);
			transferArgs.SetFromStatusCode(args.StatusCode);
			transferArgs.Expires = args.Expires;
			transferArgs.CSeq = args.CSeq;
			transferArgs.CallID = args.CallID;

			return transferArgs;
		}
	}
}
