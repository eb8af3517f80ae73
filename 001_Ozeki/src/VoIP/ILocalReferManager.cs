/*
 * Handles call transfer for a local call: blind and attended transfers, preparing and ending a
 * transfer, notifying transfer state, and reacting to transfer requests, responses and state
 * changes. It exposes events for these and a session-level refer manager along with the current
 * transfer parameters.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Media;

    public interface ILocalReferManager : IReferReceiver, ISIPReceiver<ReferRequestArgs, TransferResponseArgs>
    {
        IReferManager Session { get; }
        LocalTransferParams TransferParams { get; }

        event EventHandler AttendedTransferPrepared;
        event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;
        event EventHandler<TransferResponseArgs> TransferResponseReceived;

        bool BlindTransfer(string target);
        bool AttendedTransfer(ICall target);

        bool PrepareTransfer();
        void EndTransfer();

        void NotifyTransferState(TransferStateChangedEventArgs args);
        void OnAttendedTransferRequested(AttendedTransferArgs args);
        void OnBlindTransferRequested(BlindTransferArgs args);

        void OnAttendedTransferPrepared();
        void OnTransferResponseReceived(TransferResponseArgs args);
        void OnTransferStateChanged(TransferStateChangedEventArgs e);
        void Close();
    }
}
