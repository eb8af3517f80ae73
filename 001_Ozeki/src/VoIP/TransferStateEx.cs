/*
 * Maps SIP status codes to transfer states and tells which states mean the transfer failed.
 */
namespace Ozeki.VoIP
{
	public static class TransferStateEx
	{
		public static bool IsTransferFailed(this TransferState state)
		{
			// Busy, Failed, NotFound and Rejected count as failed; FromStatusCode never returns
			// Rejected.
			return (state == TransferState.Busy) ||
				   (state == TransferState.Failed) ||
				   (state == TransferState.NotFound) ||
				   (state == TransferState.Rejected);
		}

		/// <summary>
		/// Example: 100 gives Trying, 202 gives Completed, 486 or 600 give Busy, 404 gives
		/// NotFound, and any other code, such as 403 or 500, gives Failed.
		/// </summary>
		public static TransferState FromStatusCode(int statusCode)
		{
			if (statusCode < 200) { // temporary, OK so far
				return TransferState.Trying;
			} else if (statusCode >= 200 && statusCode < 300) {
				return TransferState.Completed;
			} else if (statusCode == 486) { // busy here
				return TransferState.Busy;
			} else if (statusCode == 600) { // busy everywhere
				return TransferState.Busy;
			} else if (statusCode == 404) {	// not found
				return TransferState.NotFound;
			} else {
				return TransferState.Failed;
			}
		}
	}
}
