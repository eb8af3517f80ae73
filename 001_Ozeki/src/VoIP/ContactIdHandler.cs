using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Ademco ContactID Reporting Device for sending or receiving a contact ID alarm
    /// message via RTP
    /// </summary>
    public class ContactIdHandler : TimerBasedMediaHandler, IAudioReceiver
    {
        #region -- Private fields ---------------------

        /// <summary>
        /// Only one of sender or receiver is driven at a time, chosen by _sendMode.
        /// </summary>
        private AlarmSender _alarmSender;
        private AlarmReceiver _alarmReceiver;
        private ILog _logger = Ozeki.Common.LogManager.GetLogger("Media.ContactIdHandler");
        private object _sync;
        private bool _sendMode;
        private bool _started;
        #endregion

        #region --Public methods ------------
        /// <summary>
        /// Constructor, initializes contact ID handler
        /// </summary>
        public ContactIdHandler()
        {
            _sync = new object();
            this.ConverterType = AudioConverterType.Algorithm;
            // _alarmSender is still null at this point, so the call returns at once.
            this.stopAlarmSender();
            this.createAlarmReceiver();
        }

        /// <summary>
        /// Sends a Ademco ContactID alarm message along with different codes such as
        /// eventCode or accountNumber
        /// </summary>
        /// <param name="accountNumber">4 hex digits Account number as hexadecimal string. Example: ADFF</param>
        /// <param name="eventQualifier">Types of alarm events: New Event, New Restore, Status report</param>
        /// <param name="eventCode">3 hex digits Event code as hexadecimal string, the type of the alarm
        /// (fire, burglar, etc.)</param>
        /// <param name="partitionNumber">Maximum hex 2 digits Group or Partition number as hexadecimal string. Use
        /// 0 to indicate that no specific group or partition information applies.</param>
        /// <param name="zoneNumber">Maximum 3 hex digits Zone number as hexadecimal string. Use 0 to indicate
        /// that no specific zone or user information applies</param>
        /// <returns>true, if the CINotification parameters are correct</returns>
        [Obsolete("Use the new SendNotification method with hex string parameters.")]
        public bool SendNotification(int accountNumber, ContactIdEventQualifier eventQualifier,
            int eventCode, int partitionNumber, int zoneNumber)
        {
            if (!this.ValidateNotification(accountNumber, eventCode, partitionNumber, zoneNumber))
            {
                return false;
            }

            // Switching to send mode also makes stopAlarmReceiver skip the receiver from then on.
            _sendMode = true;
            if (_alarmSender == null)
            {
                _alarmSender = new AlarmSender();
                _alarmSender.ContactIdSendSuccessfull += alarmSender_ContactIdSendSuccessfull;
                _alarmSender.ContactIdSendFailed += alarmSender_ContactIdSendFailed;
                _alarmSender.ContactIdSendCompleted += alarmSender_ContactIdSendCompleted;
            }

            // The integer overload always uses the preferred message type.
            _alarmSender.SendNotification(accountNumber, ContactIdMessageType.Preferred,
                eventQualifier, eventCode, partitionNumber, zoneNumber);

            // If the handler has not started yet, the sender is started later by Start through
            // startAlarmSender.
            if (_started)
            {
                _alarmSender.Start();
            }

            return true;
        }

        /// <summary>
        /// Sends a Ademco ContactID alarm message along with different codes such as
        /// eventCode or accountNumber
        /// </summary>
        /// <param name="accountNumber">4 hex digits Account number as hexadecimal string. Example: ADFF</param>
        /// <param name="eventQualifier">Types of alarm events: New Event, New Restore, Status report</param>
        /// <param name="eventCode">3 hex digits Event code as hexadecimal string, the type of the alarm
        /// (fire, burglar, etc.)</param>
        /// <param name="partitionNumber">Maximum hex 2 digits Group or Partition number as hexadecimal string. Use
        /// 0 to indicate that no specific group or partition information applies.</param>
        /// <param name="zoneNumber">Maximum 3 hex digits Zone number as hexadecimal string. Use 0 to indicate
        /// that no specific zone or user information applies</param>
        /// <param name="messageType">This 2- digit sequence is used to identify the Contact ID message to the receiver.
        /// It may be transmitted as either 18 (preferred) or 98 (optional). New receiver implementations shall accept either
        /// a 18 or a 98. Note that some older receivers may not accept 98.</param>
        public void SendNotification(string accountNumber, ContactIdEventQualifier eventQualifier,
            string eventCode, string partitionNumber, string zoneNumber,
            ContactIdMessageType messageType = ContactIdMessageType.Preferred)
        {
            // Each value is normalised to a fixed width of uppercase hex, for example "1f" with 3
            // digits becomes "01F".
            accountNumber = ValidateHexString(accountNumber, 4, "accountNumber");
            eventCode = ValidateHexString(eventCode, 3, "eventCode");
            partitionNumber = ValidateHexString(partitionNumber, 2, "partitionNumber");
            zoneNumber = ValidateHexString(zoneNumber, 3, "zoneNumber");

            _sendMode = true;
            if (_alarmSender == null)
            {
                // A sender created here has no event subscriptions until startAlarmSender attaches
                // them when the handler starts.
                _alarmSender = new AlarmSender();
            }

            _alarmSender.SendNotification(accountNumber, messageType, eventQualifier, eventCode, partitionNumber, zoneNumber);

            // When the handler is already running, the sender is started here with its event
            // subscriptions attached.
            if (_started)
            {
                startAlarmSender();
            }
        }

        /// <summary>
        /// Sends a Ademco ContactID alarm message specified by the message object parameter.
        /// </summary>
        /// <param name="message">a ContactIdAlarm object containing all the necessary data</param>
        public void SendNotification(ContactIdAlarm message)
        {
            this.SendNotification(message.AccountNumber, message.EventQualifier, message.EventCode,
                message.PartitionNumber, message.ZoneNumber, message.MessageType);
        }

        private string ValidateHexString(string str, int digits, string argName)
        {
            int parsedInt = 0;

            try
            {
                // HexNumber accepts no sign or prefix, and null or empty input fails here and is
                // wrapped as an ArgumentException.
                parsedInt = int.Parse(str, NumberStyles.HexNumber);
            }
            catch (Exception e)
            {
                throw new ArgumentException("Invalid " + argName + " value, see the inner Exception", e);
            }

            // Length is checked on the raw string, so leading zeros still count against the digit
            // limit.
            if (str.Length > digits)
                throw new ArgumentException(argName + " has too many digits.");

            // The hex digit A is rejected in either case.
            if (str.Contains("A") || str.Contains("a"))
                throw new ArgumentException(argName + "contains digit A. The Ademco ContactID protocol forbids hex digit a in " + argName);

            return parsedInt.ToString("X"+digits.ToString());
        }

        private bool ValidateNotification(int accountNumber, int eventCode, int partitionNumber, int zoneNumber )
        {
            // Only upper bounds are checked, so negative values pass this validation.
            if (accountNumber > 9999 || eventCode > 999 || partitionNumber > 99 || zoneNumber > 999)
                return false;

            return true;
        }

        /// <summary>
        /// Fires when a Contact ID alarm message was not sent successfully
        /// </summary>
        public event EventHandler<ContactIDSendEventArgs> ContactIdSendFailed;

        private void alarmSender_ContactIdSendFailed(object sender, ContactIDSendEventArgs e)
        {
            if (_alarmSender != null)
            {
                _alarmSender.Stop();
            }

            EventHandler<ContactIDSendEventArgs> handler = ContactIdSendFailed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Fires when a Contact ID alarm message was sent successfully
        /// </summary>
        public event EventHandler<ContactIDSendEventArgs> ContactIdSendSuccessful;
        
        private void alarmSender_ContactIdSendSuccessfull(object sender, ContactIDSendEventArgs e)
        {
            EventHandler<ContactIDSendEventArgs> handler = ContactIdSendSuccessful;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Fires when a Contact ID alarm message was sent and the Alarm sender process has been ended
        /// </summary>
        public event EventHandler<EventArgs> ContactIdSendCompleted;
        
        private void alarmSender_ContactIdSendCompleted(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handler = ContactIdSendCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void startAlarmSender()
        {
            if (!_sendMode)
            {
                return;
            }

            // Unsubscribing before subscribing keeps a single handler however often the sender
            // is started or was subscribed already.
            _alarmSender.ContactIdSendSuccessfull -= alarmSender_ContactIdSendSuccessfull;
            _alarmSender.ContactIdSendFailed -= alarmSender_ContactIdSendFailed;
            _alarmSender.ContactIdSendCompleted -= alarmSender_ContactIdSendCompleted;
            _alarmSender.ContactIdSendSuccessfull += alarmSender_ContactIdSendSuccessfull;
            _alarmSender.ContactIdSendFailed += alarmSender_ContactIdSendFailed;
            _alarmSender.ContactIdSendCompleted += alarmSender_ContactIdSendCompleted;
            _alarmSender.Start();
        }

        private void stopAlarmSender()
        {
            if (_alarmSender == null)
            {
                return;
            }

            _alarmSender.Stop();
            _alarmSender.ContactIdSendSuccessfull -= alarmSender_ContactIdSendSuccessfull;
            _alarmSender.ContactIdSendFailed -= alarmSender_ContactIdSendFailed;
            _alarmSender.ContactIdSendCompleted -= alarmSender_ContactIdSendCompleted;
        }

        /// <summary>
        /// Creates a new alarm receiver if it does not exist.
        /// Sets send mode to false.
        /// </summary>
        private void createAlarmReceiver()
        {
            if (_alarmReceiver == null)
            {
                _alarmReceiver = new AlarmReceiver();
                _alarmReceiver.ReceivedNotification += alarmReceiver_ReceivedNotification;
            }

            _sendMode = false;
        }

        /// <summary>
        /// Fires when a DTMF Contact ID notification chain is received by an alarm receiver
        /// </summary>
        public event EventHandler<ContactIdNotificationEventArg> ReceivedNotification;
        
        private void alarmReceiver_ReceivedNotification(object sender, ContactIdNotificationEventArg e)
        {
            EventHandler<ContactIdNotificationEventArg> handler = ReceivedNotification;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void startAlarmReceiver()
        {
            if (_sendMode)
            {
                return;
            }

            LogManager.LogWithCode(_logger, 50508, "Starting alarm receiver!");
            // Unsubscribing before subscribing keeps a single handler however often the receiver
            // is started.
            _alarmReceiver.ReceivedNotification -= alarmReceiver_ReceivedNotification;
            _alarmReceiver.ReceivedNotification += alarmReceiver_ReceivedNotification;
            _alarmReceiver.Start();
        }

        private void stopAlarmReceiver()
        {
            // In send mode the receiver is never started, so it needs no stopping.
            if (_sendMode || _alarmReceiver == null)
            {
                return;
            }

            LogManager.LogWithCode(_logger, 50508, "Stopping alarm receiver!");
            _alarmReceiver.ReceivedNotification -= alarmReceiver_ReceivedNotification;
            _alarmReceiver.Stop();
        }

        /// <summary>
        /// Disposes resources used by contact ID handler
        /// </summary>
        /// <param name="disposing">true, if alarm sender or alarm receiver objects are set</param>
        protected override void Dispose(bool disposing)
        {
            // Stop detaches the sender and receiver before they are disposed, so no late callback
            // reaches a disposed object.
            this.Stop();
            this.disposeAlarmSender();
            this.disposeAlarmReceiver();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposes alarm sender resources
        /// </summary>
        private void disposeAlarmSender()
        {
            if (_alarmSender == null)
            {
                return;
            }

            _alarmSender.Dispose();
            _alarmSender = null;
        }

        /// <summary>
        /// Disposes alarm receiver resources
        /// </summary>
        private void disposeAlarmReceiver()
        {
            if (_alarmReceiver == null)
            {
                return;
            }

            _alarmReceiver.Dispose();
            _alarmReceiver = null;
        }

        /// <summary>
        /// Starts the alarm receiver and sends a ContactID notification
        /// </summary>
        public void Start()
        {
            // Repeated calls are ignored so handlers and timers are not attached twice.
            if (_started)
            {
                return;
            }

            startAlarmReceiver();
            startAlarmSender();
            startTimer();
            _started = true;
        }

        /// <summary>
        /// Stops the alarm receiver
        /// </summary>
        public void Stop()
        {
            if (!_started)
            {
                return;
            }

            stopTimer();
            stopAlarmReceiver();
            stopAlarmSender();
            _started = false;
        }

        /// <summary>
        /// Raises the TimerTick event. You can get and set audio data in a real-time manner.
        /// </summary>
        /// <param name="timeStamp">Media timestamp</param>
        protected override void TimerTick(uint timeStamp)
        {
            // Only one outgoing frame is produced at a time.
            lock (_sync)
            {
                if (_sendMode)
                {
                    // _alarmSender is assumed to exist whenever _sendMode is true; both
                    // SendNotification overloads create it before setting the flag.
                    this.SendMediaData(_alarmSender.GetAudioData(timeStamp));
                }
                else
                {
                    this.SendMediaData(_alarmReceiver.GetAudioData(timeStamp));
                }
            }
        }

        /// <summary>
        /// Fires when the supported receive audio formats has been changed
        /// </summary>
        public event EventHandler ReceiveFormatsChanged;

        /// <summary>
        /// Supported audio formats, the width of the format is equal to 20 ms
        /// </summary>
        public List<AudioFormat> ReceiveFormats
        {
            get
            {
                // A new list is built on every read, so changing the returned list has no effect.
                return new List<AudioFormat>
                {
                    new AudioFormat(8000, 1, 16, 20)
                };
            }
        }

        /// <summary>
        /// This method is called by connector object when audio data has arrived.
        /// </summary>
        /// <param name="sender">Connector object.</param>
        /// <param name="data">Audio data received.</param>
        public void OnDataReceived(object sender, AudioData data)
        {
            // Audio that arrives before Start or after Stop is dropped.
            if (!_started)
            {
                return;
            }

            if (_sendMode)
            {
                _alarmSender.DataReceived(data.Data);
            }
            else
            {
                _alarmReceiver.DataReceived(data.Data);
            }
        }
        /// <summary>
        /// Returns the audio format from TimerBasedHandler
        /// </summary>
        /// <returns>Audio Format</returns>
        public override AudioFormat GetAudioFormat()
        {
            if (ReceiveFormats != null && ReceiveFormats.Count > 0)
            {
                return ReceiveFormats[0];
            }
            // This line is unreachable, because ReceiveFormats always holds one entry.
            return new AudioFormat(8000, 1, 16, 20);
        }

        /// <summary>
        /// Gets or sets the audio converter type for re-sampling audio data.
        /// </summary>
        public AudioConverterType ConverterType{ get; set; }

        /// <summary>
        /// Called when the media sender is connected to the media receiver
        /// </summary>
        /// <param name="sender"></param>
        public void SenderConnected(IAudioSender sender){}

        /// <summary>
        /// Called when the media sender is disconnected from the media receiver
        /// </summary>
        /// <param name="sender"></param>
        public void SenderDisconnected(IAudioSender sender){}
    }
    #endregion
}
