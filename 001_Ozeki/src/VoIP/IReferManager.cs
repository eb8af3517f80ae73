/*
 * Sends and receives blind and attended transfers, transfer responses and transfer state
 * notifications, and can accept or reject a transfer. IReferSenderUA sends the REFER and its
 * response; sending the response returns a subscription.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IReferManager
    {
        event EventHandler<BlindTransferArgs> BlindTransferRequested;
        event EventHandler<AttendedTransferArgs> AttendedTransferRequested;

        event EventHandler<TransferResponseArgs> TransferResponseReceived;
        event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        bool SendBlindTransfer(BlindTransferArgs args);
        bool SendAttendedTransfer(AttendedTransferArgs args);

        void SendTransferResponse(TransferResponseArgs args);
        void NotifyTransferStateChanged(TransferStateChangedEventArgs e);

        /// <summary>
        /// If no values are passed, a rejection uses status code 403 and an accepted transfer uses
        /// an expires value of 200.
        /// </summary>
        void RejectTransfer(int statusCode = 403);
        void AcceptTransfer(string otherPartyID, int expires = 200);
    }

    public interface IReferSenderUA
    {
        ReferSendArgs SendRefer(IUserAgentInstance owner, ReferRequestArgs args);
        Subscription SendReferResponse(ReferResponseArgs args);
    }
}
