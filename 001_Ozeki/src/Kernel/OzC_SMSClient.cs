/*
 * Sends the kernel's messages down ProtocolStack and hands what comes up from it to the kernel.
 * The stack is set by a subclass, as its setter is protected; subscribeEvents then routes received
 * messages to ProtocolStack_DataReceived and submit reports to ProtocolStack_SubmitResult.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An SMS connection. It sends messages through its protocol stack and hands the messages
    /// that come up the stack (incoming SMS, delivery reports) to the kernel.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzC_SMSClient")]
    public class OzC_SMSClient : OzC, IOzSMSNetConnection, IOzMonitored
    {
        public OzProtocolStack ProtocolStack { get; protected set; }

        /// <summary>
        /// Unlike the base, this does not call CallOnConnected, so the state changes only if
        /// PerformConnect2 reports the outcome.
        /// </summary>
        protected override void PerformConnect()
        {
            PerformConnect2();
        }

        /// <summary>
        /// Builds and connects the protocol stack.
        /// </summary>
        protected virtual void PerformConnect2()
        {
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Read once, so the null check and the send use the same stack.
            var stack = ProtocolStack;
            // Stays as the logged reason when there is no stack, e.g. "Message 7 to X: Rejected
            // (Not connected)", at Error level; only Successful logs at Info.
            string reference = "Not connected";
            var result = stack == null ? OzProcResult.Rejected : stack.SendData(task, out reference);
            OzLogger.Log(LogSource, result == OzProcResult.Successful ? LogLevel.Info : LogLevel.Error,
                "Message " + task.Message.ID + " to " + task.To + ": " + result + (string.IsNullOrEmpty(reference) ? "" : " (" + reference + ")"));
            return result;
        }

        /// <summary>
        /// Needs ProtocolStack set; a second call without unsubscribeEvents attaches each handler
        /// twice, so every event is handled twice.
        /// </summary>
        protected void subscribeEvents()
        {
            ProtocolStack.DataReceived += ProtocolStack_DataReceived;
            ProtocolStack.SubmitResult += ProtocolStack_SubmitResult;
        }

        protected void unsubscribeEvents()
        {
            ProtocolStack.DataReceived -= ProtocolStack_DataReceived;
            ProtocolStack.SubmitResult -= ProtocolStack_SubmitResult;
        }

        void ProtocolStack_DataReceived(object sender, OzEventArgs<object> e)
        {
            // Items that are not messages are dropped.
            if (!(e.Item is OzMessage message))
                return;
            // A received SMS is addressed to this connection's own number.
            if (string.IsNullOrEmpty(message.ToAddress))
                message.ToAddress = (Config as OzConf_C_SMSClient)?.TelephoneNumber;
            Out_ToEngine(message);
        }

        void ProtocolStack_SubmitResult(object sender, OzEventArgs<OzSubmitReport> e)
        {
            var report = e.Item;
            // Any status other than Confirmed is logged as an error.
            if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Confirmed)
                OzLogger.Log(LogSource, LogLevel.Info, "Message " + report.ID + " submitted" + (string.IsNullOrEmpty(report.SubmitReference) ? "" : ", reference " + report.SubmitReference));
            else
                OzLogger.Log(LogSource, LogLevel.Error, "Message " + report.ID + " not submitted: " + report.StatusMessage);
        }
    }
}
