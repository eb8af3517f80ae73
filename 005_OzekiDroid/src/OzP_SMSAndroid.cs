/*
 * Sends and receives SMS through the Android SmsManager of one configured SIM card, acting as a
 * protocol layer in the message stack. PerformSendData wraps outgoing data in a delivery task,
 * SendAndroidSMS checks the configuration and builds an OzAndroidSMSPDU, and SubmitPDU registers
 * that PDU in the outstanding dictionaries before handing it to the SmsManager. The broadcast
 * listeners registered in PerformConnect raise submit and delivery events. Their handlers locate
 * the PDU by message ID, record a report for each part, and finish the task once every part is
 * resolved. Incoming SMS are passed upward through CallOnDataReceived. init, run by both
 * constructors, must create the listeners before PerformConnect uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Telephony;
using System.Runtime.Serialization;

namespace Ozeki.Droid
{
 
    /// <summary>
    /// Represents an SMS protocol adapter class that enables Ozeki Message Server to send and receive SMS messages through the android device using the listed SIM cards.
    /// </summary>
    [OzA_NiceTypeName("SMS Android Protocol", ShortName = "SMS Android")]
    [DataContract(Name = "OzP_SMSAndroid", Namespace = "Ozeki.Android")]
    public class OzP_SMSAndroid : Ozeki.OzP
    {
        /// <summary>
        /// Tag names written into the outgoing message: the total part count at send time, the
        /// number of confirmed parts, and the number of delivered parts, each recounted on every
        /// update.
        /// </summary>
        private const string TAG_PART_COUNT_TOTAL = "PartCount";
        private const string TAG_PART_COUNT_SUBMITTED = "SubmittedCount";
        private const string TAG_PART_COUNT_DELIVERED = "DeliveredCount";
		
		/// <summary>
		/// Taken from the configured SIM in init. When it is null, SendAndroidSMS rejects every
		/// message before any PDU is built.
		/// </summary>
		private SmsManager androidSMSManager;
		
        /// <summary>
        /// Both listeners are created in init only when UseForSending is set. PerformConnect and
        /// PerformDisconnect touch them under the same flag, so they stay null on receive-only
        /// connections.
        /// </summary>
        private OzAndroidSMSSubmitStateListener smsSubmitStateReceiver;
        private OzAndroidSMSDeliveryStateListener smsDeliveryStateReceiver;
        
        /// <summary>
        /// Always created, with the SIM subscription ID, whether or not UseForIncoming is set;
        /// ProcessIncomingSMS applies that setting.
        /// </summary>
        private OzAndroidIncomingSMSListener incomingSMSReceiver;
        /// <summary>
        /// Keyed by pdu.Msg.ID. An entry leaves this dictionary when every part is confirmed, when
        /// all parts are resolved with at least one rejection, or when the send call throws.
        /// UnderDeliveryPDUs uses the same key and is filled only when WaitForDeliveryReport is
        /// set.
        /// </summary>
        public Dictionary<string, OzAndroidSMSPDU> OutstandingPDUs = new Dictionary<string, OzAndroidSMSPDU>();
        // outstanding PDU's, adding PDU to this list when SMS send method is accepted by the android device
        public Dictionary<string, OzAndroidSMSPDU> UnderDeliveryPDUs = new Dictionary<string, OzAndroidSMSPDU>();
        // outstanding PDU's, adding PDU to this list when SMS is sent successfully

        public OzConf_P_SMSAndroid AndroidSMSConf
        {
            get
            {
                // Uses an "as" cast, so this yields null when Config is of another type.
                return Config as OzConf_P_SMSAndroid;
            }
        }


        /// <summary>
        /// Checks wether or not this protocol can accept the given data from its upper protocol stacks.
        /// </summary>
        /// <param name="data">Contains the data.</param>
        /// <returns>Returns a bool value that is true if the protocol supports it and false otherwise.</returns>
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            // Accepts anything. Type filtering happens in PerformSendData, which rejects any data
            // that is neither an OzMessage nor an OzMessageDeliveryTask.
            return true;
        }
        /// <summary>
        /// Checks wether or not this protocol can accept the given data from its lower protocol stacks.
        /// </summary>
        /// <param name="data">Contains the data.</param>
        /// <returns>Returns a bool value that is true if the protocol supports it and false otherwise.</returns>
        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            // Accepts anything from below as well; this class raises its received data itself,
            // through the listener events.
            return true;
        }

        private void logInfo(string logMessage, OzAndroidSMSPDU pdu)
        {
            log(logMessage, pdu, LogLevel.Info);
        }
        private void logError(string logMessage, OzAndroidSMSPDU pdu)
        {
            log(logMessage, pdu, LogLevel.Error);
        }
        /// <summary>
        /// Appends the PDU's message ID to every line, so pdu and its Msg must be non-null.
        /// </summary>
        private void log(string logMessage, OzAndroidSMSPDU pdu, LogLevel logLevel)
        {
            OzLogger.Log(LogSource, logLevel, $"{logMessage}. Message Id: {pdu.Msg.ID}");         
        }

        #region Public and protected methods

        /// <summary>
        /// Registers the SMS broadcast receivers and checks whether the configured SIM card slot holds a SIM card.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            // The submit and delivery receivers matter only for sending. Each receiver is
            // registered first, then gets the log source and then its event handler.
            if (AndroidSMSConf.UseForSending)
            {
                OzFrameworkAndroid.RegisterSMSSubmitStateBroadcastReceiver(smsSubmitStateReceiver);
                OzFrameworkAndroid.RegisterSMSDeliveryStateBroadcastReceiver(smsDeliveryStateReceiver);
                smsDeliveryStateReceiver.LogSource = LogSource;
                smsSubmitStateReceiver.LogSource = LogSource;
                smsSubmitStateReceiver.SubmitStateUpdateReceived += SmsSubmitStateReceiver_SubmitStateUpdateReceived;
                smsDeliveryStateReceiver.DeliveryStateUpdateReceived += SmsDeliveryStateReceiver_DeliveryStateUpdateReceived;
            }

            // Registered regardless of UseForIncoming, so incoming SMS on this SIM are still seen
            // and logged as unwanted when receiving is off.
            OzFrameworkAndroid.RegisterIncomingSMSBroadcastReceiver(incomingSMSReceiver);
            incomingSMSReceiver.IncomingSMSReceived += IncomingSMSReceiver_IncomingSMSReceived;
            incomingSMSReceiver.LogSource = LogSource;

            // This check comes after registration, so the receivers stay registered even when
            // ERROR is returned.
            if (AndroidSMSConf.Sim.State == OzSIMCardState.Absent)
            {
                OzLogger.Log(LogSource, LogLevel.Error, $" The SIM card slot at {AndroidSMSConf.Sim.SlotIndex}. index is empty. Please insert a SIM card.");
                return OzConnectionState.ERROR;
            }

            OzLogger.Log(LogSource, LogLevel.Info, " Connected");

            return OzConnectionState.CONNECTED;
        }

        /// <summary>
        /// Forwards to ProcessDeliveryStateUpdate, which filters updates by connection ID.
        /// </summary>
        private void SmsDeliveryStateReceiver_DeliveryStateUpdateReceived(object sender, OzSMSAndroidArgs e)
        {
            ProcessDeliveryStateUpdate(e);
        }

        /// <summary>
        /// Forwards to ProcessSubmitStateUpdate, which filters updates by connection ID.
        /// </summary>
        private void SmsSubmitStateReceiver_SubmitStateUpdateReceived(object sender, OzSMSAndroidArgs e)
        {
            ProcessSubmitStateUpdate(e);
        }

		/// <summary>
		/// Unregisters the SMS broadcast receivers and detaches their event handlers.
		/// </summary>
		protected override void PerformDisconnect()
        {
            // The handler is detached before the receiver is unregistered. It is detached again
            // after the unregister further down.
            incomingSMSReceiver.IncomingSMSReceived -= IncomingSMSReceiver_IncomingSMSReceived;

            // Mirrors the condition in PerformConnect, so only receivers that were registered are
            // unregistered.
            if(AndroidSMSConf.UseForSending)
            {
				OzFrameworkAndroid.UnregisterBroadcastReceiver(smsSubmitStateReceiver);
				OzFrameworkAndroid.UnregisterBroadcastReceiver(smsDeliveryStateReceiver);
                smsSubmitStateReceiver.SubmitStateUpdateReceived -= SmsSubmitStateReceiver_SubmitStateUpdateReceived;
                smsDeliveryStateReceiver.DeliveryStateUpdateReceived -= SmsDeliveryStateReceiver_DeliveryStateUpdateReceived;
            }

            OzFrameworkAndroid.UnregisterBroadcastReceiver(incomingSMSReceiver);
            incomingSMSReceiver.IncomingSMSReceived -= IncomingSMSReceiver_IncomingSMSReceived;

            OzLogger.Log(LogSource, LogLevel.Info, " Disonnected");
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Performs the disconnect method of the protocol and disposes the protocol without locking the protocol.
        /// </summary>
        protected override void DisposeWithoutLock()
        {
            // Disconnect runs before the base dispose, so the broadcast receivers are unregistered
            // while this object is still usable.
            Disconnect();

            base.DisposeWithoutLock();
        }

        #endregion

        #region SMS Delivery State Event Handling

        private void ProcessDeliveryStateUpdate(OzSMSAndroidArgs e)
        {
            // The update carries a connection ID. Updates for any other connection are ignored, so
            // each connection handles only its own parts.
            if (e.ConnectionID != ID)
            {
                return;
            }

            // Delivery reports are tracked only when WaitForDeliveryReport is set. In all other
            // cases SubmitPDU never adds to UnderDeliveryPDUs, so there would be nothing to match.
            if (!AndroidSMSConf.WaitForDeliveryReport)
            {
                OzLogger.Log(LogSource, LogLevel.Info, $"Received a delivery report intent, but waiting for delivery reports is disabled in the settings. You may want to consider changing the connection settings.");
                return;
            }

            // The part-specific SMS ID is cut back to the message ID that SubmitPDU used as the
            // dictionary key.
            var smsId = getSmsEnvelopeId(e);
            if (!UnderDeliveryPDUs.TryGetValue(smsId, out var pdu))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, $"There is no outgoing PDU with the ID received from delivery state update. ID: {e.SMSID}"); // if this happens, the id sent and the received id may differ a little
                return;
            }

            var deliveryReport = createDeliveryReport(pdu, e);
            
            // Keyed by the full per-part SMS ID, so a repeated report for the same part overwrites
            // the earlier one instead of adding a new entry.
            pdu.MessagePartsDeliveryProgress[e.SMSID] = deliveryReport;

            VerifyDeliveryState(pdu, e.SMSID, deliveryReport);
        }

        /// <summary>
        /// Follows the same pattern as ProcessDeliveryStateUpdate, but looks the PDU up in
        /// OutstandingPDUs and runs without any configuration gate.
        /// </summary>
        private void ProcessSubmitStateUpdate(OzSMSAndroidArgs e)
        {
            if (e.ConnectionID != ID)
            {
                return;
            }

            var smsId = getSmsEnvelopeId(e);
            if(!OutstandingPDUs.TryGetValue(smsId, out var pdu)) // if this happens, the id sent and the received id may differ a little
            {
                OzLogger.Log(LogSource, LogLevel.Warning, $"There is no outgoing PDU with the ID received from submit state update. ID: {e.SMSID}");
                return;
            }

            var submitReport = createSubmitReport(e);

            pdu.MessagePartsSubmitProgress[e.SMSID] = submitReport;

            VerifySubmitState(pdu, e.SMSID, submitReport);
        }

        /// <summary>
        /// Returns the text before the first "___". For example, "abc___2" gives "abc", and an ID
        /// without the separator is returned unchanged.
        /// </summary>
        private string getSmsEnvelopeId(OzSMSAndroidArgs e)
        {
            var id = e.SMSID;

            int separatorIndex = id.IndexOf("___");

            if (separatorIndex >= 0)
            {
                id = id.Substring(0, separatorIndex);
            }

            return id;
        }


        /// <summary>
        /// Only the Delivered state sets DeliveryDate, to the current time. DeliveryCanceled and
        /// every other state produce NotDelivered with no delivery date.
        /// </summary>
        private OzDeliveryReport createDeliveryReport(OzAndroidSMSPDU pdu, OzSMSAndroidArgs args)
        {
            var deliveryReport = new OzDeliveryReport { DeliveredToAddress = pdu.Msg.ToAddress, SubmitDate = pdu.Submitted, SubmitReference = args.SMSID };

            switch (args.State)
            {
                case OzSMSAndroid_MessageState.Delivered:
                    deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
                    deliveryReport.DeliveryDate = OzDateTime.Now;
                    break;

                case OzSMSAndroid_MessageState.DeliveryCanceled:
                    deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
                    break;

                default:
                    deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
                    break;
            }
            return deliveryReport;
        }

        /// <summary>
        /// Only the Sent state yields Confirmed, and that report carries no reference or message.
        /// Every other state yields Rejected with the part's SMS ID and a reason. Unlisted states
        /// use the state's nice type name as the reason.
        /// </summary>
        private OzSubmitReport createSubmitReport(OzSMSAndroidArgs args)
        {
            switch (args.State)
            {
                case OzSMSAndroid_MessageState.Sent:
                    return new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Confirmed);
   
                case OzSMSAndroid_MessageState.Failure:
                    return new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, args.SMSID, "Unknown device failure");

                case OzSMSAndroid_MessageState.NoService:
                    return new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, args.SMSID, "No service");

                case OzSMSAndroid_MessageState.NullPDU:
                    return new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, args.SMSID, "Empty PDU");

                case OzSMSAndroid_MessageState.RadioOFF:
                    return new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, args.SMSID, "Radio OFF");

                default:
                    return new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, args.SMSID, OzA_NiceTypeName.Get(args.State));
            }
        }

        #endregion

        #region IncomingSMS Event Handling

        private void IncomingSMSReceiver_IncomingSMSReceived(object sender, OzAndroidIncomingSMSArgs e)
        {
            ProcessIncomingSMS(e);
        }

        private void ProcessIncomingSMS(OzAndroidIncomingSMSArgs e)
        {
            // Incoming SMS are forwarded up the stack only when UseForIncoming is set. When it is
            // off, the SMS is dropped and only a warning is logged.
            if (AndroidSMSConf.UseForIncoming)
            {
                CallOnDataReceived(e.IncomingSMS);
                OzLogger.Log(LogSource, LogLevel.Debug, $"SMS received on the connection's SIM card: ID={e.IncomingSMS.ID}");
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Warning, $"SMS received on the connection's SIM card but this connection is not configured for receiving SMS");
            }
        }
        #endregion


        #region Delivery Report Handling

        /// <summary>
        /// First the report is recorded and forwarded, and the delivered count is updated. Then the
        /// PDU is removed if every part is delivered. Otherwise failures are logged, and the PDU is
        /// removed if no part is still Unknown. Trace with parts Delivered, NotDelivered, Unknown:
        /// it stays, and "1/3" is logged. When the last part arrives as Delivered, "1/3" is logged
        /// again, and because no part is Unknown the PDU is removed.
        /// </summary>
        private void VerifyDeliveryState(OzAndroidSMSPDU pdu, string smsId, OzDeliveryReport deliveryReport)
        {
            processDeliveryReport(pdu, smsId, deliveryReport);
            updateDeliveredCount(pdu, deliveryReport);

            if (removePDU_IfAllDelivered(pdu))
            {
                return;
            }

            log_IfAnyNotDelivered(pdu);

            removePDU_IfAllProcessed_IfAnyNotDelivered(pdu);
        }

        /// <summary>
        /// Each part's report is stored on the original message and also sent upward as a separate
        /// OzMessage, so upper layers receive one delivery-report message per part update.
        /// </summary>
        private void processDeliveryReport(OzAndroidSMSPDU pdu, string smsId, OzDeliveryReport deliveryReport)
        {
            var report = createDeliveryReport(pdu, smsId, deliveryReport);

            pdu.Msg.AddToDeliveryReportList(report);
            var message = createMessage(pdu, report);
            CallOnDataReceived(message);
        }

        /// <summary>
        /// The count is recomputed over all recorded parts on each Delivered update, rather than
        /// incremented. A duplicate report for a part therefore cannot raise it. Progress is logged
        /// only for multipart messages.
        /// </summary>
        private void updateDeliveredCount(OzAndroidSMSPDU pdu, OzDeliveryReport deliveryReport)
        {
            // update delivered count
            if (deliveryReport.DeliveryStatus != OzDeliveryReport.DeliveryStatusType.Delivered)
            {
                return;
            }

            var deliveredPartCount = pdu.MessagePartsDeliveryProgress.Values.Count(dr => dr.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Delivered);
            pdu.Msg.Tags.AddTag(TAG_PART_COUNT_DELIVERED, deliveredPartCount.ToString());

            if (pdu.MessagePartCount < 2)
            {
                return;
            }
            logInfo($"{deliveredPartCount}/{pdu.MessagePartCount} parts of the message has been delivered to: {pdu.To}", pdu);
        }

        /// <summary>
        /// This removes the PDU only from UnderDeliveryPDUs. OutstandingPDUs is handled separately
        /// by the submit path.
        /// </summary>
        private bool removePDU_IfAllDelivered(OzAndroidSMSPDU pdu)
        {
            // remove pdu if all delivered
            if (!pdu.MessagePartsDeliveryProgress.Values.All(dr => dr.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Delivered))
            {
                return false;
            }

            if (pdu.MessagePartCount > 1)
            {
                logInfo($"All parts of the message has been delivered to: {pdu.To}", pdu);
            }
            else
            {
                logInfo($"Message was delivered to: {pdu.To}", pdu);
            }

            UnderDeliveryPDUs.Remove(pdu.Msg.ID);
            return true;
        }

        /// <summary>
        /// This runs on every non-complete update, so once one part has failed, the error is logged
        /// again on each later report.
        /// </summary>
        private void log_IfAnyNotDelivered(OzAndroidSMSPDU pdu)
        {
            // log not delivered message part count, if any
            var notDeliveredCount = pdu.MessagePartsDeliveryProgress.Values.Count(dr => dr.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.NotDelivered);

            if (notDeliveredCount == 0)
            {
                return;
            }

            logError($"Message delivery partially failed. {notDeliveredCount}/{pdu.MessagePartCount} parts was not delivered to: {pdu.To}", pdu);
        }

        /// <summary>
        /// The PDU stays while any part is Unknown, or when no part failed. In the second case
        /// removePDU_IfAllDelivered is responsible for it.
        /// </summary>
        private bool removePDU_IfAllProcessed_IfAnyNotDelivered(OzAndroidSMSPDU pdu)
        {
            // remove pdu if all delivery state has been processed, and there were some not delivered messages, they won't be removed on removePDU_IfAllDelivered call since that checks for all delivered message parts
            var progressValues = pdu.MessagePartsDeliveryProgress.Values;

            if (progressValues.Any(dr => dr.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Unknown))
            {
                return false;
            }

            if (progressValues.Count(dr => dr.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.NotDelivered) == 0)
            {
                return false;
            }

            UnderDeliveryPDUs.Remove(pdu.Msg.ID);
            return true;
        }

        /// <summary>
        /// A per-part copy of the report. It uses pdu.To as the address and the given SMS ID as the
        /// reference, unlike the overload that builds a report from the broadcast arguments.
        /// </summary>
        private OzDeliveryReport createDeliveryReport(OzAndroidSMSPDU pdu, string smsId, OzDeliveryReport drToCopy)
        {
            return new OzDeliveryReport
            {
                DeliveredToAddress = pdu.To,
                SubmitDate = drToCopy.SubmitDate,
                DeliveryDate = drToCopy.DeliveryDate,
                DeliveryStatus = drToCopy.DeliveryStatus,
                SubmitReference = smsId
            };
        }

        /// <summary>
        /// The message keeps the original sender and recipient. Its text is the report's string
        /// form, and it is tagged "DeliveryReport" plus the report's own tags so upper layers can
        /// tell it apart from a real incoming SMS.
        /// </summary>
        private OzMessage createMessage(OzAndroidSMSPDU pdu, OzDeliveryReport dr)
        {
            var msg = new OzMessage
            {
                FromAddress = pdu.Msg.FromAddress,
                ToAddress = pdu.Msg.ToAddress,
                Text = dr.ToString()
            };

            msg.Tags.AddTag("DeliveryReport");
            msg.Tags.AddTag(dr.ToTags(), false);
            return msg;
        }

        #endregion

        #region Submit Report Handling

        /// <summary>
        /// Mirrors VerifyDeliveryState. A true result from the success check ends processing, so
        /// the failure path runs only while not every part is confirmed.
        /// </summary>
        private void VerifySubmitState(OzAndroidSMSPDU pdu, string smsId, OzSubmitReport submitReport)
        {
            processSubmitReport(pdu, smsId, submitReport);
            updateSubmittedCount(pdu, submitReport);

            // check if all submitted and call on submit successful
            if (callOnSubmitSuccessful_IfAllSubmitted(pdu))
            {
                return;
            }

            // show not submitted message part count, if any
            log_IfAnyRejected(pdu);

            // if all processed, call on submit fail
            callOnSubmitFailed_IfAllProcessed_IfAnyRejected(pdu);
        }

        /// <summary>
        /// The message gets its own copy of each part report. Only confirmed parts create a router
        /// delivery-report entry linking the part's SMS ID to a reference. Each such call advances
        /// the SubmitProgress counter through getPreferredReference.
        /// </summary>
        private void processSubmitReport(OzAndroidSMSPDU pdu, string smsId, OzSubmitReport submitReport)
        {
            pdu.Msg.AddSubmitReport(copySubmitReport(submitReport));

            if (submitReport.SubmitStatus != OzSubmitReport.SubmitStatusType.Confirmed)
            {
                return;
            }

            var reference = getPreferredReference(pdu.Task);

            OzRouterDeliveryReport.Instance.CreateEntry(Stack.Owner, pdu.Task, smsId, reference);
        }

        /// <summary>
        /// Rejected parts leave the count unchanged. The count is recomputed from all parts, and
        /// progress is logged only when there are at least two parts.
        /// </summary>
        private void updateSubmittedCount(OzAndroidSMSPDU pdu, OzSubmitReport submitReport)
        {

            // update submited count if needed
            if (submitReport.SubmitStatus != OzSubmitReport.SubmitStatusType.Confirmed)
            {
                return;
            }

            var submittedPartCount = pdu.MessagePartsSubmitProgress.Values.Count(sr => sr.SubmitStatus == OzSubmitReport.SubmitStatusType.Confirmed);
            pdu.Msg.Tags.AddTag(TAG_PART_COUNT_SUBMITTED, submittedPartCount.ToString());

            if (pdu.MessagePartCount < 2)
            {
                return;
            }

            logInfo($"{submittedPartCount}/{pdu.MessagePartCount} parts of the message has been submitted to: {pdu.To}", pdu);

        }

        /// <summary>
        /// Reached at most once per PDU for success: the PDU is removed from OutstandingPDUs here,
        /// so later updates for it no longer find it.
        /// </summary>
        private bool callOnSubmitSuccessful_IfAllSubmitted(OzAndroidSMSPDU pdu)
        {
            if (!pdu.MessagePartsSubmitProgress.Values.All(sr => sr.SubmitStatus == OzSubmitReport.SubmitStatusType.Confirmed))
            {
                return false;
            }

            if (pdu.MessagePartCount > 1)
            {
                logInfo($"All parts of the message has been submitted to: {pdu.To}", pdu);
            }
            else
            {
                logInfo($"Message was submitted to: {pdu.To}", pdu);
            }

            OutstandingPDUs.Remove(pdu.Msg.ID);
            CallOnSubmitSuccessful(pdu.Task, pdu.ID);
            return true;
        }

        /// <summary>
        /// Like the delivery counterpart, this repeats on every update after the first rejected
        /// part.
        /// </summary>
        private void log_IfAnyRejected(OzAndroidSMSPDU pdu)
        {
            // show rejected message part count, if any
            var rejectedPartCount = pdu.MessagePartsSubmitProgress.Values.Count(sr => sr.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected);
            if (rejectedPartCount == 0)
            {
                return;
            }

            logError($"Message sending partially failed. {rejectedPartCount}/{pdu.MessagePartCount} parts were rejected", pdu);
        }

        /// <summary>
        /// Nothing happens until no part is Unknown and at least one part is rejected. Example: two
        /// parts, one rejected with "No service" and one confirmed, give "Message sending failed.
        /// 1/2 parts were rejected. Reason: No service". Empty reasons are dropped and duplicates
        /// are merged.
        /// </summary>
        private bool callOnSubmitFailed_IfAllProcessed_IfAnyRejected(OzAndroidSMSPDU pdu)
        {
            var submitProgress = pdu.MessagePartsSubmitProgress.Values;

            // if not all processed, do nothing
            if (submitProgress.Any(sr => sr.SubmitStatus == OzSubmitReport.SubmitStatusType.Unknown))
            {
                return false;
            }

            // show rejected message part count, if any
            var rejectedReports = submitProgress.Where(sr => sr.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected).ToList(); ;
            if (rejectedReports.Count == 0)
            {
                return false;
            }


            // create client facing error message
            var reasons = rejectedReports.Select(r => r.StatusMessage).Where(msg => !string.IsNullOrEmpty(msg)).Distinct().ToList();
            var messageSendingFailed = $"Message sending failed. {rejectedReports.Count}/{pdu.MessagePartCount} parts were rejected. Reason: {string.Join(", ", reasons)}";              

            // log error message
            logError(messageSendingFailed, pdu);

            // remove from outstanding pdu dictionary  to free up memory
            OutstandingPDUs.Remove(pdu.Msg.ID);

            // call on submit fail with facing error message
            CallOnSubmitFailed(pdu.Task, messageSendingFailed);
            return true;
        }

        /// <summary>
        /// Uses a counter stored in the task message's "SubmitProgress" tag. A missing or empty tag
        /// counts as 0. Example: from 0 the counter becomes 1, "PduSubmitReference_1" is read, and
        /// "1" is stored back. A non-numeric tag value makes int.Parse throw.
        /// </summary>
        private string getPreferredReference(OzMessageDeliveryTask task)
        {
            var submitProgress = task.Message.Tags.GetTag("SubmitProgress");
            if (string.IsNullOrEmpty(submitProgress))
            {
                submitProgress = "0";
            }

            var newSubmitProgress = int.Parse(submitProgress);
            newSubmitProgress++;

            var tagName = "PduSubmitReference_" + newSubmitProgress;

            var reference = task.Message.Tags.GetTag(tagName);

            task.Message.Tags.AddTag("SubmitProgress", newSubmitProgress.ToString());
            return reference;
        }

        /// <summary>
        /// The message receives its own OzSubmitReport instance instead of the one stored in
        /// MessagePartsSubmitProgress.
        /// </summary>
        private OzSubmitReport copySubmitReport(OzSubmitReport submitReport)
        {
            return new OzSubmitReport(submitReport.ID, submitReport.SubmitStatus, submitReport.SubmitReference, submitReport.StatusMessage);
        }
        #endregion

        /// <summary>
        /// Sends the SMS. Overrides and updates the OzProtocol.PerformSendData method.
        /// </summary>
        /// <param name="data">Contains the OzMessage.</param>
        /// <param name="transferReferenceIDorErrorMessage">Contains the status message sent by the GSM connection after the data has been sent.</param>
        /// <returns>Returns the status type, Succesfull if the sending was sucess and Rejected if it failed.</returns>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // msg stays null for any data that is neither an OzMessage nor an
            // OzMessageDeliveryTask, which leads to the rejection below.
            OzMessage msg = null;
            if (data is OzMessage)
            {
                // A bare OzMessage is wrapped in a task addressed to its own ToAddress, so both
                // input forms go through the task branch next.
                data = new OzMessageDeliveryTask(data as OzMessage, (data as OzMessage).ToAddress);
            }
            if(data is OzMessageDeliveryTask)
            {
                var t = data as OzMessageDeliveryTask;
                msg = t.Message;
                // Only the delivery task carries the recipient, so it is copied into the message
                // tags.
                msg.Tags.AddTag("To", t.To);
            }

            if (msg == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot send this data, unsupported PDU format.");
                transferReferenceIDorErrorMessage = "Unsupported PDU format.";
                return OzProcResult.Rejected;
            }

            // Stays empty on success. SendAndroidSMS overwrites it with the reason on rejection.
            transferReferenceIDorErrorMessage = "";

            // msg is non-null only when data is a delivery task, so this cast does not yield null
            // here.
            if(SendAndroidSMS(data as OzMessageDeliveryTask, ref transferReferenceIDorErrorMessage) == OzProcResult.Rejected)
            {
                return OzProcResult.Rejected;
            }

            // Successful here means only that the device accepted the send call. The final outcome
            // arrives later through CallOnSubmitSuccessful or CallOnSubmitFailed.
            return OzProcResult.Successful;
        }

        /// <summary>
        /// Checks run in this order: sending enabled, SMS manager present, then PDU construction
        /// and the own-number filter. The ConnectionID and part-count tags are added before the
        /// filter, so a dropped message still carries them.
        /// </summary>
        private OzProcResult SendAndroidSMS(OzMessageDeliveryTask env, ref string transferReference)
        {
            if (!AndroidSMSConf.UseForSending)
            {
                transferReference = "This connection is not configured for sending messages (UseForSending=false)";
                OzLogger.Log(LogSource, LogLevel.Error, transferReference);
                return OzProcResult.Rejected;
            }

            if (androidSMSManager == null)
            {
                transferReference = "The SIM card SMS access is not working.";
                OzLogger.Log(LogSource, LogLevel.Error, transferReference);
                return OzProcResult.Rejected;
            }

            env.Message.Tags.AddTag("ConnectionID", ID);

            // Pairs the delivery task with this SIM's SmsManager. The PDU supplies the parts and
            // the submit and delivery intents that are used in SubmitPDU.
            var pdu = new OzAndroidSMSPDU(env, androidSMSManager);
            pdu.Submitted = OzDateTime.Now;

            

            pdu.Msg.Tags.AddTag(TAG_PART_COUNT_TOTAL, pdu.MessagePartCount.ToString());

            // The filter uses exact string equality. A number written differently from SIMAddress
            // does not match and is sent.
            if (AndroidSMSConf.DropMessagesAimedAtOwnPhoneNumber && AndroidSMSConf.SIMAddress == pdu.To)
            {
                transferReference = $"Sending sms to own phone number is disabled in the connection settings, dropping message with ID={env.ID}, to {pdu.To}";
                OzLogger.Log(LogSource, LogLevel.Warning, transferReference);
                return OzProcResult.Rejected;
            }

            return SubmitPDU(pdu);
        }


        private OzProcResult SubmitPDU(OzAndroidSMSPDU pdu)
        {
            // note: setting smsc to null so the connected sim card services set it automatically

            try
            {
                // The PDU is registered before the send call, because the sent and delivered
                // broadcasts may arrive before it returns. Dictionary.Add throws on a duplicate
                // message ID, which is caught below as a rejection before anything is sent.
                OutstandingPDUs.Add(pdu.Msg.ID, pdu);

                // Delivery tracking mirrors the gate in ProcessDeliveryStateUpdate, so PDUs are
                // kept only when their reports will be processed.
                if (AndroidSMSConf.WaitForDeliveryReport)
                {
                    UnderDeliveryPDUs.Add(pdu.Msg.ID, pdu);
                }

                // A message with more than one part goes through the multipart call with the full
                // arrays. A single part uses element 0 of each array.
                if (pdu.MessagePartCount > 1)
                {
                    androidSMSManager.SendMultipartTextMessage(pdu.To, null, pdu.Parts, pdu.SubmitIntents, pdu.DeliveryIntents);
                    OzLogger.Log(LogSource, LogLevel.Debug, $"Sending multipart SMS containing {pdu.MessagePartCount} parts, Id={pdu.Msg.ID}, To {pdu.To}");
                }
                else
                {
                    androidSMSManager.SendTextMessage(pdu.To, null, pdu.Parts[0], pdu.SubmitIntents[0], pdu.DeliveryIntents[0]);
                    OzLogger.Log(LogSource, LogLevel.Debug, $"Sending SMS: Id={pdu.Msg.ID}, To {pdu.To}");
                }

                return OzProcResult.Successful;
            }
            catch (Exception ex)
            {
                // The PDU registered above is taken back, so the message can be sent again; an
                // earlier send's PDU under the same ID stays.
                if (OutstandingPDUs.TryGetValue(pdu.Msg.ID, out var registered) && registered == pdu)
                {
                    OutstandingPDUs.Remove(pdu.Msg.ID);
                }
                if (UnderDeliveryPDUs.TryGetValue(pdu.Msg.ID, out registered) && registered == pdu)
                {
                    UnderDeliveryPDUs.Remove(pdu.Msg.ID);
                }
                OzLogger.Log(LogSource, LogLevel.Error, "Sending SMS failed due to an exception: " + ex.Message);
                return OzProcResult.Rejected;
            }
        }

        /// <summary>
        /// Called by both constructors after the base constructor, so Config is already set. The
        /// listeners must exist before PerformConnect registers them.
        /// </summary>
        private void init()
        {
            // Resolved once at construction time from the configured SIM, not at connect time.
            androidSMSManager = AndroidSMSConf.Sim.AndroidSMSManager;
            Name = Config.Name;

            // if is listed for sending, create submit and delivery listeners.
            if (AndroidSMSConf.UseForSending)
            {
                smsSubmitStateReceiver = new OzAndroidSMSSubmitStateListener();
                smsDeliveryStateReceiver = new OzAndroidSMSDeliveryStateListener();
            }

            incomingSMSReceiver = new OzAndroidIncomingSMSListener(AndroidSMSConf.Sim.SubscriptionID);
            incomingSMSReceiver.LogSource = LogSource;

            // UseThread is set to false here.
            UseThread = false;
        }

        #region Constructors

        /// <summary>
        /// Initialize the OzP_SMSAndroid object
        /// </summary>
        public OzP_SMSAndroid()
            : base("P:SmsAndroid")
        {
            // Both constructors share init, so a protocol built either way has the same listeners
            // and SMS manager setup.
            init();
        }
        /// <summary>
        /// Initialize the OzP_SMSAndroid object with OzConf_P parameter
        /// </summary>
        /// <param name="conf">The config object</param>
        public OzP_SMSAndroid(OzConf_P conf)
            : base(conf, $"P:SmsAndroid ({conf.Name})")
        {
            init();
        }
        #endregion

    }
}
