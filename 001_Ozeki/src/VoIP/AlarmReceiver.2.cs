using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Timers;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Provides handshake and receives DTMF chains from the Contact ID Reporting Device
    /// </summary>
    class AlarmReceiver : IDisposable
    {
        /// <summary>
        /// Represents the states of alarm receiver machine
        /// </summary>
        private enum ReceiverStates
        {
            /// <summary>
            /// Idle state after Start; GetAudioData sends silence until the handshake timer moves
            /// the machine on.
            /// </summary>
            BeforeHandshake,
            /// <summary>
            /// While in this state each audio tick reads the next 320 bytes of the handshake
            /// buffer.
            /// </summary>
            HandshakeSending,
            /// <summary>
            /// Silence goes out while the detector collects digits; a detector error or timeout
            /// after digits began re-enters this state.
            /// </summary>
            WaitForDtmf,
            ReceivedDtmf,
            /// <summary>
            /// Entered 250 ms after a valid chain; when the kissoff buffer runs out the receiver
            /// waits for the next chain.
            /// </summary>
            KissoffSending
        }

        #region #-- Private fields ---------------------
        private DtmfChainDetector _dtmfDetector;
        private AudioFormat _format;
        private FrequencyGenerator _frequencyGenerator1400;
        private FrequencyGenerator _frequencyGenerator2300;
        private FrequencyGenerator _frequencyGenerator0;
        private ILog _logger = LogManager.GetLogger("Media.AlarmReceiver");
        private MemoryStream _handshakeBuffer;
        private MemoryStream _kissoffBuffer;
        private ReceiverStates _state;
        /// <summary>
        /// These timers belong to this AlarmReceiver instance, and Dispose nulls only its own.
        /// </summary>
        private Timer _timerBeforeHandshake;
        private Timer _timerBeforeKissoff;
        #endregion

        #region #-- Private constructors and methods ---
        /// <summary>
        /// Checks the checksum value verifying the DTMF chain
        /// </summary>
        /// <param name="dtmfList">DTMF tones list, containing the values received by
        /// DTMF detector</param>
        /// <returns>true, if the checksum is valid</returns>
        private static bool CheckChecksum(List<DtmfNamedEvents> dtmfList)
        {
            // Each digit is summed by its converted value and must total a multiple of 15, so the
            // checksum digit brings the sum up to the next multiple of 15.
            int sum = 0;

            foreach (DtmfNamedEvents e in dtmfList)
            {
                int value = (int)AdemcoContactIDDigitConverter.MapFromDTMF(e);
                sum += value;
            }

            // An empty list sums to 0 and passes this check; the parser then rejects it because it
            // is too short.
            if (sum % 15 == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposes the resources of alarm receiver
        /// </summary>
        public void Dispose()
        {
            // Stop runs first so the detector and timer handlers are detached before their objects
            // are disposed.
            this.Stop();
            this.disposeDtmfChainDetector();

            if (_timerBeforeHandshake != null)
            {
                _timerBeforeHandshake.Stop();
                _timerBeforeHandshake.Elapsed -= timerBeforeHandshake_Elapsed;
                _timerBeforeHandshake.Dispose();
                _timerBeforeHandshake = null;
            }

            if (_timerBeforeKissoff != null)
            {
                _timerBeforeKissoff.Stop();
                _timerBeforeKissoff.Elapsed -= timerBeforeKissoff_Elapsed;
                _timerBeforeKissoff.Dispose();
                _timerBeforeKissoff = null;
            }

            if (_handshakeBuffer != null)
            {
                _handshakeBuffer.Close();
                _handshakeBuffer.Dispose();
                _handshakeBuffer = null;
            }

            if (_kissoffBuffer != null)
            {
                _kissoffBuffer.Close();
                _kissoffBuffer.Dispose();
                _kissoffBuffer = null;
            }
        }

        /// <summary>
        /// Parses the ContactIdNotification object from the DTMF chain
        /// </summary>
        /// <param name="dtmfEvents">List of received DTMFs</param>
        /// <returns></returns>
        private ContactIdNotificationEventArg ParseContactIdNotification(List<DtmfNamedEvents> dtmfEvents)
        {
            // The digit string is indexed by position below, so a chain shorter than 15 digits
            // makes Substring throw and the method returns null.
            StringBuilder valueBuilder = new StringBuilder();

            List<AdemcoContactID_DTMF> contactIdDtmfList = new List<AdemcoContactID_DTMF>();

            foreach (DtmfNamedEvents e in dtmfEvents)
            {
                AdemcoContactID_DTMF contactIdDtmf = AdemcoContactIDDigitConverter.MapFromDTMF(e);
                valueBuilder.Append(AdemcoContactIDDigitConverter.ToDigitString(contactIdDtmf));
                contactIdDtmfList.Add(contactIdDtmf);
            }

            // The fields are fixed-width slices of the digit string: 4 account, 2 type, 1
            // qualifier, 3 event, 2 partition, 3 zone, which is 15 digits before the checksum.
            try
            {
                //1. Account Number
                string accountNumber = valueBuilder.ToString().Substring(0, 4);

                //2. Message Type (18 or 98)
                string messageType = valueBuilder.ToString().Substring(4, 2);
                // Parsing fails on non-decimal digits, which sends control to the catch and yields
                // null.
                int msgTypeIntValue = int.Parse(messageType);

                //3. Event Qualifier (1 or 3)
                string eventQualifier = valueBuilder.ToString().Substring(6, 1);
                int eventQualifierIntValue = int.Parse(eventQualifier);

                //4. Event code
                string eventCode = valueBuilder.ToString().Substring(7, 3);
                string eventName = ContactIdEventNames.GetEventName(eventCode);

                //5. Partition number
                string partitionNumber = valueBuilder.ToString().Substring(10, 2);

                //6. Zone Number
                string zoneNumber = valueBuilder.ToString().Substring(12, 3);

                // The raw digit list is passed along so handlers can see the chain as it was
                // received.
                ContactIdNotificationEventArg cinEventArg = new ContactIdNotificationEventArg(
                    accountNumber, messageType, eventQualifier, eventCode, eventName, partitionNumber,
                    zoneNumber, contactIdDtmfList);

                return cinEventArg;
            }
            catch (Exception)
            {
                // Any slicing or parse failure is reported as a bad chain rather than thrown to
                // the detector's event thread.
                LogManager.LogWithCode(_logger, 50508, "Wrong DTMF received in Contact ID message!");
            }

            return null;
        }

        /// <summary>
        /// Creates a new DTMF chain detector instance, sets the required parameters
        /// to the DTMF detector
        /// </summary>
        private void createDtmfChainDetector()
        {
            _dtmfDetector = new DtmfChainDetector();
        }

        /// <summary>
        /// Disposes the DTMF chain detector resources
        /// </summary>
        private void disposeDtmfChainDetector()
        {
            if (_dtmfDetector == null)
            {
                return;
            }

            _dtmfDetector.Dispose();
            _dtmfDetector = null;
        }

        /// <summary>
        /// Called when a DTMF chain detection event is fired by the DTMF chain detector
        /// </summary>
        /// <param name="sender">DTMF chain detector</param>
        /// <param name="e">DTMF detection event argument</param>
        private void dtmfDetector_DtmfChainDetected(object sender, DtmfDetectionEventArgs e)
        {
            if (e.Error)
            {
                if (e.Timeout)
                {
                    // A timeout after at least one digit restarts digit collection without
                    // repeating the handshake.
                    if (e.StartedDtmf)
                    {
                        LogManager.LogWithCode(_logger, 50508, "DTMF received timeout");
                        WaitForDtmfs();
                        return;
                    }
                    else
                    {
                        // A timeout with no digits at all rewinds the handshake and sends it
                        // again, so the panel gets another prompt.
                        _handshakeBuffer.Position = 0;
                        LogManager.LogWithCode(_logger, 50508, "Not received any DTMF signal");
                        this.ChangeState(ReceiverStates.HandshakeSending);
                        return;
                    }
                }
                else
                {
                    LogManager.LogWithCode(_logger, 50508, "DTMF received error");
                    WaitForDtmfs();
                    return;
                }
            }

            if (!e.Error)
            {
                // Leaving WaitForDtmf here means no more digit chains are expected until
                // WaitForDtmfs runs again.
                this.ChangeState(ReceiverStates.ReceivedDtmf);

                if (CheckChecksum(e.DtmfEvents))
                {
                    LogManager.LogWithCode(_logger, 50508, "DTMF received successful");
                    ContactIdNotificationEventArg cinEvent = ParseContactIdNotification(e.DtmfEvents);

                    // When the chain passes the checksum but cannot be parsed, no kissoff is sent,
                    // so the panel is made to repeat.
                    if (cinEvent == null)
                    {
                        WaitForDtmfs();
                        return;
                    }

                    // The kissoff timer is armed before subscribers run, so a slow handler does
                    // not delay the confirming tone.
                    wait250msBeforeKissOff();

                    EventHandler<ContactIdNotificationEventArg> handler = ReceivedNotification;
                    if (handler != null)
                    {
                        handler(this, cinEvent);
                    }
                }
                else
                {
                    LogManager.LogWithCode(_logger, 50508, "Invalid checksum received!");
                    WaitForDtmfs();
                }
            }
        }

        /// <summary>
        /// Fires when a DTMF Contact ID notification chain is received by an alarm receiver
        /// </summary>
        public event EventHandler<ContactIdNotificationEventArg> ReceivedNotification;

        #endregion

        #region #-- Public constructors and methods -----

        /// <summary>
        /// Public constructor, initiates the alarm receiver
        /// </summary>
        public AlarmReceiver()
        {
            _format = new AudioFormat();
            _frequencyGenerator1400 = new FrequencyGenerator(1400);
            _frequencyGenerator2300 = new FrequencyGenerator(2300);
            _frequencyGenerator0 = new FrequencyGenerator(0);
            createDtmfChainDetector();
        }

        /// <summary>
        /// Starts the alarm receiver by creating the Memory streams with the handshake tone, kissoff tone,
        /// starts the DTMF chain detector
        /// </summary>
        public void Start()
        {
            // Start attaches the handler every time it is called, and Stop detaches it; calling
            // Start twice without Stop raises each chain twice.
            _dtmfDetector.DtmfChainDetected += new EventHandler<DtmfDetectionEventArgs>(dtmfDetector_DtmfChainDetected);
            this.ChangeState(ReceiverStates.BeforeHandshake);

            // The tone buffers are rebuilt on every Start, and the earlier streams are dropped
            // without being disposed.
            setupHandshakeBuffer();
            setupKissoffBuffer();

            //Wait 1 second before sending the handshake
            waitASecBeforeHandshake();
        }

        /// <summary>
        /// Waits for 1 second before sending the handshake
        /// </summary>
        private void waitASecBeforeHandshake()
        {
            // A new timer is created on each call, and any earlier instance is left to the garbage
            // collector.
            _timerBeforeHandshake = new Timer(1000);
            _timerBeforeHandshake.Elapsed += timerBeforeHandshake_Elapsed;
            _timerBeforeHandshake.Start();
        }

        /// <summary>
        /// Called when TimerBeforeHandshake timer elapses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerBeforeHandshake_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped on its first tick, so the handshake fires only once per Start.
            _timerBeforeHandshake.Stop();
            // Rewinding the buffer ensures a repeated handshake plays from its beginning.
            _handshakeBuffer.Position = 0;
            this.ChangeState(ReceiverStates.HandshakeSending);
        }

        /// <summary>
        /// Returns Audio data of m. Sending a handshake when the tone is sent, sending
        /// Kissoff is tone is sent.
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public AudioData GetAudioData(uint timeStamp)
        {
            if (_state == ReceiverStates.HandshakeSending)
            {
                return this.SendHandshake(timeStamp);
            }
            else if (_state == ReceiverStates.KissoffSending)
            {
                return this.SendKissoff(timeStamp);
            }

            // The same 320-byte frame of silence goes out in every state that sends no tone,
            // keeping the outgoing stream continuous.
            return new AudioData(_format, new byte[320], timeStamp);
        }

        /// <summary>
        /// Sets up MemoryStream for handshake tone data to be sent
        /// </summary>
        private void setupHandshakeBuffer()
        {
            _handshakeBuffer = this.GenerateHandshake();
        }
       
        /// <summary>
        /// Generates the handshake tone by mixing equal amount of 1400 Hz, 0 Hz and 2300 Hz
        /// </summary>
        private MemoryStream GenerateHandshake()
        {
            using (MemoryStream _ms = new MemoryStream())
            {
                // The three segments are written back to back: 1400 Hz, then a silent gap made by
                // the 0 Hz generator, then 2300 Hz.
                byte[] data = Converters.ToByteArray(_frequencyGenerator1400.Generate(100, 50));
                _ms.Write(data, 0, data.Length);

                data = Converters.ToByteArray(_frequencyGenerator0.Generate(100, 50));
                _ms.Write(data, 0, data.Length);

                data = Converters.ToByteArray(_frequencyGenerator2300.Generate(100, 50));
                _ms.Write(data, 0, data.Length);

                // The bytes are copied into a fresh stream, so the disposed builder stream is not
                // returned.
                return new MemoryStream(_ms.ToArray());
            }
        }

        /// <summary>
        /// Changes the current state. Used to track the alarm receiver state
        /// </summary>
        /// <param name="changeState">along which state the alarm receiver changes to</param>
        private void ChangeState(ReceiverStates changeState)
        {
            _state = changeState;
            LogManager.LogWithCode(_logger, 50508, "-- " + _state.ToString() + " --");
        }

        /// <summary>
        /// Writes the Handshake tone to the MemoryStream to be sent
        /// </summary>
        /// <param name="timeStamp">Media timestamp</param>
        /// <returns>Audio Data</returns>
        private AudioData SendHandshake(uint timeStamp)
        {
            byte[] buffer = new byte[320];
            // The last, partial read still returns a full 320-byte frame, so the tail of the tone
            // is padded with zero bytes.
            if (_handshakeBuffer.Read(buffer, 0, buffer.Length) == 0)
            {
                // The detector is armed only once the whole handshake has been played.
                _handshakeBuffer.Seek(0, SeekOrigin.Begin);
                WaitForDtmfs();
            }

            return new AudioData(_format, buffer, timeStamp);
        }

        /// <summary>
        /// Starts the DTMF chain detector
        /// </summary>
        private void WaitForDtmfs()
        {
            // The detector is restarted with its parameters each time, which also clears any
            // partially collected chain.
            _dtmfDetector.Start(3000, 160, 16);
            this.ChangeState(ReceiverStates.WaitForDtmf);
        }

        /// <summary>
        /// Waits for 250 mS before kissoff
        /// </summary>
        private void wait250msBeforeKissOff()
        {
            _timerBeforeKissoff = new Timer(250);
            _timerBeforeKissoff.Elapsed += timerBeforeKissoff_Elapsed;
            _timerBeforeKissoff.Start();
        }

        private void timerBeforeKissoff_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerBeforeKissoff.Stop();
            // Rewinding lets a later chain trigger the full kissoff tone again.
            _kissoffBuffer.Position = 0;
            this.ChangeState(ReceiverStates.KissoffSending);
        }

        /// <summary>
        /// Sets up memory stream for the kissoff tone to be written to
        /// </summary>
        private void setupKissoffBuffer()
        {
            _kissoffBuffer = this.GenerateKissoff();
        }

        /// <summary>
        /// Generates the kissoff tone
        /// </summary>
        private MemoryStream GenerateKissoff()
        {
            using (MemoryStream _ms = new MemoryStream())
            {
                // The kissoff is a single 1400 Hz burst, longer than each handshake segment.
                byte[] data = Converters.ToByteArray(_frequencyGenerator1400.Generate(800, 50));
                _ms.Write(data, 0, data.Length);
                return new MemoryStream(_ms.ToArray());
            }
        }

        /// <summary>
        /// Writes the kissoff tone to the MemoryStream to be sent
        /// </summary>
        /// <param name="timeStamp">Media timestamp</param>
        /// <returns>Audio Data</returns>
        private AudioData SendKissoff(uint timeStamp)
        {
            byte[] buffer = new byte[320];
            if (_kissoffBuffer.Read(buffer, 0, buffer.Length) == 0)
            {
                _kissoffBuffer.Seek(0, SeekOrigin.Begin);
                // After the kissoff the receiver goes back to listening, so one call can deliver
                // several reports.
                WaitForDtmfs();
            }

            return new AudioData(_format, buffer, timeStamp);
        }

        /// <summary>
        /// Stops the alarm receiver
        /// </summary>
        public void Stop()
        {
            if (_dtmfDetector != null)
            {
                _dtmfDetector.DtmfChainDetected -= dtmfDetector_DtmfChainDetected;
                _dtmfDetector.Stop();
            }

            if (_timerBeforeKissoff != null)
            {
                _timerBeforeKissoff.Elapsed -= timerBeforeKissoff_Elapsed;
                _timerBeforeKissoff.Stop();
            };

            if (_timerBeforeHandshake != null)
            {
                _timerBeforeHandshake.Elapsed -= timerBeforeHandshake_Elapsed;
                _timerBeforeHandshake.Stop();
            }
        }

        /// <summary>
        /// Called when the alarm receiver has received data from the main contact ID handler
        /// </summary>
        /// <param name="data">Byte array containing the DTMF tones</param>
        public void DataReceived(byte[] data)
        {
            // Incoming audio reaches the detector in every state, and the detector reports a chain
            // only after it has been started.
            _dtmfDetector.ReceiveData(data);
        }

        #endregion
    }
}
