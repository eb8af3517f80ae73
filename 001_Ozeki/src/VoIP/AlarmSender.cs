/*
 * Sends Contact ID alarm reports as DTMF audio over a call and follows whether the far end
 * acknowledges them. SendNotification turns the report fields into digits plus a checksum, renders
 * them into an audio byte stream, and either makes it the current message or queues it. Start runs
 * a state machine fed by DataReceived: two frequencies are detected in turn, a 250 ms pause
 * follows, then GetAudioData plays the buffer in 320-byte frames, and once it runs dry a kissoff
 * frequency is awaited. Kissoff timeouts lead to repeats and new handshakes, and a 6 s timer
 * aborts a stalled state. Timer and detector callbacks can run on other threads, and the queues
 * are shared under _sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Timers;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	internal class AlarmSender : IDisposable
	{
		/// <summary>
		/// States of the receive-side state machine; FreqDetectorOnFrequencyFound dispatches on the
		/// current value, and ChangeState restarts the timeout timer only when the value actually
		/// changes.
		/// </summary>
		private enum FrequencyStates
		{
			WaitForHandshakeFirstFreq,
			WaitForHandshakeSecondFreq,
			WaitForInterTransmit,
			DtmfSending,
			DtmfSendingRequested,
			WaitForKissoff
		}

		private readonly object _sync = new object();

		private Ozeki.Common.ILog _logger;

		/// <summary>
		/// True only between the first detected handshake frequency and the next Stop; it gates
		/// both restartTimeoutTimer and the failure report in timeoutTimer_Elapsed.
		/// </summary>
		private bool _timeoutTimerStarted;

		private Timer _timeoutTimer;

		/// <summary>
		/// Set when the inter-transmit pause ends; while true, GetAudioData reads from _dtmfBuffer
		/// instead of returning silence.
		/// </summary>
		private bool DTMFSending;

		/// <summary>
		/// Set by SendNotification and popNextMessageToSend, cleared on kissoff or Stop; it must be
		/// true when the inter-transmit timer fires, or the attempt is reported as a failure.
		/// </summary>
		private bool DTMFSendRequested;

		/// <summary>
		/// Parallel to _dtmfBufferSourceQueue: entry N of each list belongs to the same message, so
		/// both are added and removed together under _sync.
		/// </summary>
		private List<MemoryStream> _dtmfBufferQueue;

		private MemoryStream _dtmfBuffer;

		private List<ContactIdAlarm> _dtmfBufferSourceQueue;

		private ContactIdAlarm _dtmfBufferSource;

		private AlarmSender.FrequencyStates _state;

		private FrequencyReceiver _freqDetector;

		private FrequencyLengthReceiver _freqLengthDetector;

		private AudioFormat _format;

		/// <summary>
		/// Counts handshake-based resends; it is passed in the event args and reset per message.
		/// </summary>
		private int _resendCounter;

		/// <summary>
		/// Counts replays without a new handshake; it is reset to 0 each time a fresh handshake
		/// round starts.
		/// </summary>
		private int _repeatCounter;

		private Timer _interTransmitTimer;

		private bool _started;

		public event EventHandler<ContactIDSendEventArgs> ContactIdSendSuccessfull;

		public event EventHandler<ContactIDSendEventArgs> ContactIdSendFailed;

		public event EventHandler<EventArgs> ContactIdSendCompleted;

		public AlarmSender()
		{
			_logger = Ozeki.Common.LogManager.GetLogger("Media.AlarmSender");
			_format = new AudioFormat();
			_freqDetector = new FrequencyReceiver();
			_freqLengthDetector = new FrequencyLengthReceiver();
			createInterTransmitTimer();
			createTimeoutTimer();
			_dtmfBufferQueue = new List<MemoryStream>();
			_dtmfBufferSourceQueue = new List<ContactIdAlarm>();
		}

		private void createTimeoutTimer()
		{
			// Fires once, 6000 ms after it was last started or restarted; each state change
			// restarts it, so every state gets the full 6 s.
			_timeoutTimer = new Timer(6000.0);
			_timeoutTimer.AutoReset = false;
			_timeoutTimer.Elapsed += timeoutTimer_Elapsed;
		}

		private void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Stop clears both flags, so an elapse that races with Stop does not report a second
			// failure.
			if (!_started || !_timeoutTimerStarted)
			{
				return;
			}
			// Failure is reported before Stop because Stop clears _dtmfBufferSource, which the
			// event args carry.
			reportContactIDSendFailure();
			Stop();
		}

		private void startTimeoutTimer()
		{
			if (_timeoutTimer != null)
			{
				_timeoutTimer.Start();
				_timeoutTimerStarted = true;
			}
		}

		private void restartTimeoutTimer()
		{
			// Until the first handshake frequency is heard, state changes must not start the
			// timeout.
			if (!_timeoutTimerStarted)
			{
				return;
			}
			if (_timeoutTimer != null)
			{
				_timeoutTimer.Stop();
				_timeoutTimer.Start();
			}
		}

		private void stopTimeoutTimer()
		{
			_timeoutTimerStarted = false;
			if (_timeoutTimer != null)
			{
				_timeoutTimer.Stop();
			}
		}

		private void disposeTimeoutTimer()
		{
			if (_timeoutTimer != null)
			{
				_timeoutTimer.Stop();
				_timeoutTimer.Elapsed -= timeoutTimer_Elapsed;
				_timeoutTimer.Dispose();
				_timeoutTimer = null;
			}
		}

		public void Dispose()
		{
			// Stop runs first so that no detector callback or timer reaches the buffers and
			// detectors while they are being released.
			Stop();
			disposeBuffer(_dtmfBuffer);
			disposeDTMFBufferQueue();
			disposeDTMFBufferSoruceQueue();
			disposeFrequencyDetector();
			disposeFrequncyLengthDetector();
			disposeInterTransmitTimer();
			disposeTimeoutTimer();
		}

		private void disposeDTMFBufferSoruceQueue()
		{
			if (_dtmfBufferSourceQueue == null)
			{
				return;
			}
			lock (_sync)
			{
				// Checked again inside the lock so that two concurrent disposals do not both clear
				// the list.
				if (_dtmfBufferSourceQueue == null)
				{
					return;
				}
				_dtmfBufferSourceQueue.Clear();
				_dtmfBufferSourceQueue = null;
			}
		}

		private void disposeDTMFBufferQueue()
		{
			if (_dtmfBufferQueue == null)
			{
				return;
			}
			lock (_sync)
			{
				if (_dtmfBufferQueue == null)
				{
					return;
				}
				foreach (MemoryStream item in _dtmfBufferQueue)
				{
					disposeBuffer(item);
				}
				_dtmfBufferQueue.Clear();
				_dtmfBufferQueue = null;
			}
		}

		private void disposeBuffer(MemoryStream buffer)
		{
			try
			{
				if (buffer != null)
				{
					buffer.Close();
					buffer.Dispose();
					buffer = null;
				}
			}
			catch
			{
			}
		}

		private void disposeFrequencyDetector()
		{
			if (_freqDetector != null)
			{
				_freqDetector.Dispose();
				_freqDetector = null;
			}
		}

		private void disposeFrequncyLengthDetector()
		{
			if (_freqLengthDetector != null)
			{
				_freqLengthDetector.Dispose();
				_freqLengthDetector = null;
			}
		}

		private void disposeInterTransmitTimer()
		{
			if (_interTransmitTimer != null)
			{
				_interTransmitTimer.Stop();
				_interTransmitTimer.Elapsed -= _interTransmitTimer_Elapsed;
				_interTransmitTimer.Dispose();
				_interTransmitTimer = null;
			}
		}

		private MemoryStream GenerateDtmfStream(List<AdemcoContactID_DTMF> dtmfIds, int dtmfDuration, int silenceDuration)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				foreach (AdemcoContactID_DTMF dtmfId in dtmfIds)
				{
					DtmfGenerator dtmfGenerator = new DtmfGenerator(AdemcoContactIDDigitConverter.MapToDTMF(dtmfId));
					byte[] array = dtmfGenerator.Generate(dtmfDuration, 20);
					memoryStream.Write(array, 0, array.Length);
					// The silence length is 16 bytes per millisecond, for example 50 ms gives
					// 1000/50 = 20 and 16000/20 = 800 zero bytes; with 0 ms the divisor becomes
					// infinity and no silence is written.
					byte[] buffer = new byte[(int)(16000.0 / (1000.0 / (double)silenceDuration))];
					memoryStream.Write(buffer, 0, buffer.Length);
				}
				// A new stream over a copy of the bytes is returned, so disposing the builder
				// stream does not affect it, and its position starts at 0 for GetAudioData.
				return new MemoryStream(memoryStream.ToArray());
			}
		}

		private static AdemcoContactID_DTMF GenerateContactIdChecksum(List<int> message)
		{
			int num = 0;

			foreach (int item in message)
			{
				num += item;
			}
			int i = 0;
			// Finds the first multiple of 15 strictly greater than the digit sum, so the result is
			// 1 to 15; for example a sum of 42 stops at 45 and gives 3, and a sum of 45 stops at
			// 60 and gives 15.
			for (; i <= num; i += 15)
			{
			}
			if (i - num == 0)
			{
				return AdemcoContactID_DTMF.DtmfF;
			}
			return (AdemcoContactID_DTMF)(i - num);
		}

		public void SendNotification(string accountNumber, ContactIdMessageType messageType, ContactIdEventQualifier eventQualifier, string eventCode, string partitionNumber, string zoneNumber)
		{
			List<AdemcoContactID_DTMF> list = new List<AdemcoContactID_DTMF>();
			List<int> list2 = new List<int>();
			// The enum fields are appended as their integer values, and every character of the
			// joined string becomes one DTMF digit.
			string text = new StringBuilder().Append(accountNumber).Append((int)messageType).Append((int)eventQualifier)
				.Append(eventCode)
				.Append(partitionNumber)
				.Append(zoneNumber)
				.ToString();

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				AdemcoContactID_DTMF aDEMCO_DTMF_from = AdemcoContactIDDigitConverter.FromString(c.ToString());
				list.Add(aDEMCO_DTMF_from);
				list2.Add((int)aDEMCO_DTMF_from);
			}
			// The checksum is appended after the data digits, so it is sent last.
			AdemcoContactID_DTMF item = GenerateContactIdChecksum(list2);
			list.Add(item);
			ContactIdAlarm value = new ContactIdAlarm
			{
				AccountNumber = accountNumber,
				MessageType = messageType,
				EventQualifier = eventQualifier,
				EventCode = eventCode,
				PartitionNumber = partitionNumber,
				ZoneNumber = zoneNumber
			};
			MemoryStream memoryStream = GenerateDtmfStream(list, 50, 50);
			// The first message becomes the current buffer directly; messages added while one is
			// pending wait in the queues until a kissoff pops them.
			if (_dtmfBuffer == null)
			{
				_dtmfBuffer = memoryStream;
				_dtmfBufferSource = value;
			}
			else
			{
				lock (_sync)
				{
					_dtmfBufferQueue.Add(memoryStream);
					_dtmfBufferSourceQueue.Add(value);
				}
			}
			DTMFSendRequested = true;
		}

		public void SendNotification(int accountNumber, ContactIdMessageType messageType, ContactIdEventQualifier eventQualifier, int eventCode, int partitionNumber, int zoneNumber)
		{
			// Fields are rendered as zero-padded uppercase hexadecimal, for example accountNumber
			// 1234 becomes "04D2" and zoneNumber 5 becomes "005".
			SendNotification(accountNumber.ToString("X4"), messageType, eventQualifier, eventCode.ToString("X3"), partitionNumber.ToString("X2"), zoneNumber.ToString("X3"));
		}

		public void SendNotification(ContactIdAlarm message)
		{
			SendNotification(message.AccountNumber, message.MessageType, message.EventQualifier, message.EventCode, message.PartitionNumber, message.ZoneNumber);
		}

		public void Stop()
		{
			// Only the current message is dropped; queued messages stay in the lists.
			_dtmfBuffer = null;
			_dtmfBufferSource = null;
			_started = false;
			DTMFSendRequested = false;
			DTMFSending = false;
			stopTimeoutTimer();
			if (_interTransmitTimer != null)
			{
				_interTransmitTimer.Stop();
			}
			unsubscribeFromFrequencyDetectorEvents();
		}

		private void subscribeForFrequencyDetectorEvents()
		{
			_freqDetector.FrequencyFound += FreqDetectorOnFrequencyFound;
			_freqDetector.FrequencyTimeOut += FreqDetectorOnFrequencyTimeOut;
			// Both detectors share the same handlers, and the current state decides what a
			// detection means.
			_freqLengthDetector.FrequencyFound += FreqDetectorOnFrequencyFound;
			_freqLengthDetector.FrequencyTimeOut += FreqDetectorOnFrequencyTimeOut;
		}

		private void unsubscribeFromFrequencyDetectorEvents()
		{
			if (_freqDetector != null)
			{
				_freqDetector.FrequencyFound -= FreqDetectorOnFrequencyFound;
				_freqDetector.FrequencyTimeOut -= FreqDetectorOnFrequencyTimeOut;
				_freqDetector.Stop();
			}
			if (_freqLengthDetector != null)
			{
				_freqLengthDetector.FrequencyFound -= FreqDetectorOnFrequencyFound;
				_freqLengthDetector.FrequencyTimeOut -= FreqDetectorOnFrequencyTimeOut;
				_freqLengthDetector.Stop();
			}
		}

		private void FreqDetectorOnFrequencyFound(object sender, EventArgs e)
		{
			switch (_state)
			{
				case FrequencyStates.WaitForHandshakeFirstFreq:
					OnFirstFreqDetected_WaitForHandhake_FirstFreq();
					break;
				case FrequencyStates.WaitForHandshakeSecondFreq:
					OnFirstFreqDetected_WaitForHandhake_SecondFreq();
					break;
				case FrequencyStates.WaitForKissoff:
					OnKissOffFrequencyDetected();
					break;
			}
		}

		private void FreqDetectorOnFrequencyTimeOut(object sender, EventArgs eventArgs)
		{
			// A timeout in any handshake state starts the handshake again from the first
			// frequency.
			if (_state == FrequencyStates.WaitForKissoff)
			{
				OnKissOffTimeout();
			}
			else
			{
				startHandshakeDetection_FirstFrequency();
			}
		}

		public void Start()
		{
			// A repeated Start is ignored until Stop has cleared _started.
			if (!_started)
			{
				_started = true;
				_repeatCounter = 0;
				_resendCounter = 0;
				subscribeForFrequencyDetectorEvents();
				startHandshakeDetection_FirstFrequency();
			}
		}

		private void startHandshakeDetection_FirstFrequency()
		{
			ChangeState(FrequencyStates.WaitForHandshakeFirstFreq);
			_freqDetector.Start(1400, 3000);
		}

		private void OnFirstFreqDetected_WaitForHandhake_FirstFreq()
		{
			ChangeState(FrequencyStates.WaitForHandshakeSecondFreq);
			_freqDetector.Start(2300, 320);
			startTimeoutTimer();
		}

		private void OnFirstFreqDetected_WaitForHandhake_SecondFreq()
		{
			// The state stays WaitForHandshakeSecondFreq during the 250 ms pause; the timer
			// callback moves it on.
			_freqDetector.Stop();
			waitForInterTransmitTime();
		}

		private void createInterTransmitTimer()
		{
			_interTransmitTimer = new Timer(250.0);
			_interTransmitTimer.AutoReset = false;
			_interTransmitTimer.Elapsed += _interTransmitTimer_Elapsed;
		}

		private void waitForInterTransmitTime()
		{
			_interTransmitTimer.Start();
		}

		private void _interTransmitTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer is not auto-resetting, so this callback runs once per pause.
			if (DTMFSendRequested)
			{
				_interTransmitTimer.Stop();
				Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "Sending DTMF data.");
				DTMFSending = true;
				ChangeState(FrequencyStates.DtmfSending);
				return;
			}
			// Without queued data the attempt fails and stops, and no completed event is raised on
			// this path.
			Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "No data to transmit? Please provide the DTMF sequence before you start the call!");
			reportContactIDSendFailure();
			Stop();
		}

		private void waitForKissOff()
		{
			DTMFSending = false;
			ChangeState(FrequencyStates.WaitForKissoff);
			// Runs on the thread calling GetAudioData, as soon as the buffer is exhausted.
			_freqLengthDetector.Start(1400, 400, 3000);
			Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "Start kissoff detection");
		}

		private void OnKissOffFrequencyDetected()
		{
			Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "Kissoff DETECTED");
			// Cleared before the success event; popNextMessageToSend sets it again if another
			// message is waiting.
			DTMFSendRequested = false;
			reportContactIDSendSuccess();
			if (!popNextMessageToSend())
			{
				Stop();
				reportContactIDSendCompleted();
			}
		}

		private void reportContactIDSendSuccess()
		{
			if (this.ContactIdSendSuccessfull != null)
			{
				this.ContactIdSendSuccessfull(this, new ContactIDSendEventArgs(_resendCounter, _dtmfBufferSource));
			}
		}

		private bool popNextMessageToSend()
		{
			lock (_sync)
			{
				if (_dtmfBufferQueue == null || _dtmfBufferQueue.Count == 0)
				{
					return false;
				}
				if (_dtmfBufferSourceQueue == null || _dtmfBufferSourceQueue.Count == 0)
				{
					return false;
				}
				_dtmfBuffer = _dtmfBufferQueue[0];
				_dtmfBufferQueue.RemoveAt(0);
				_dtmfBufferSource = _dtmfBufferSourceQueue[0];
				_dtmfBufferSourceQueue.RemoveAt(0);
			}
			DTMFSendRequested = true;
			DTMFSending = false;
			_repeatCounter = 0;
			_resendCounter = 0;
			// The next message goes out after the 250 ms pause with no new handshake, and the
			// counters restart for it.
			waitForInterTransmitTime();
			return true;
		}

		private void OnKissOffTimeout()
		{
			Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "Kissoff NOT detected, TIMEOUT");
			// Post-increment lets values 0, 1 and 2 pass, so each round gets three replays; with
			// four handshake rounds after the first, up to 20 transmissions happen before failure,
			// reported with _resendCounter at 5.
			if (_repeatCounter++ < 3)
			{
				Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "Resending without handshake detection. Try " + _repeatCounter);
				if (_dtmfBuffer != null)
				{
					// The buffer is rewound so the same message is replayed from its first byte;
					// DTMFSendRequested is still true, so the pause leads back into sending.
					_dtmfBuffer.Position = 0L;
				}
				waitForInterTransmitTime();
				return;
			}
			if (_resendCounter++ < 4)
			{
				Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "Resending with handshake detection. Try " + _resendCounter);
				if (_dtmfBuffer != null)
				{
					_dtmfBuffer.Position = 0L;
				}
				// A new handshake round gets three fresh replays.
				_repeatCounter = 0;
				startHandshakeDetection_FirstFrequency();
			}
			else
			{
				reportContactIDSendFailure();
				Stop();
				reportContactIDSendCompleted();
			}
		}

		private void reportContactIDSendFailure()
		{
			if (this.ContactIdSendFailed != null)
			{
				this.ContactIdSendFailed(this, new ContactIDSendEventArgs(_resendCounter, _dtmfBufferSource));
			}
		}

		private void reportContactIDSendCompleted()
		{
			if (this.ContactIdSendCompleted != null)
			{
				this.ContactIdSendCompleted(this, new EventArgs());
			}
		}

		private void ChangeState(FrequencyStates changeState)
		{
			// Restarting only on a real change keeps a repeated handshake restart from stretching
			// the 6 s limit indefinitely.
			if (_state != changeState)
			{
				restartTimeoutTimer();
			}
			_state = changeState;
			Ozeki.Common.LogManager.LogWithCode(_logger, 50508, "-- " + _state + " --");
		}

		public void DataReceived(byte[] data)
		{
			_freqDetector.ReceiveData(data);
			_freqLengthDetector.ReceiveData(data);
		}

		public AudioData GetAudioData(uint timeStamp)
		{			
			if (!DTMFSending || _dtmfBuffer == null)
			{
				// Silence is returned outside the sending state, so the caller can keep polling at
				// a fixed frame size.
				return new AudioData(_format, new byte[320], timeStamp);
			}

			byte[] array = new byte[320];
			
			// A short final read leaves the rest of the fresh array as zeros; the read that
			// returns 0 switches to kissoff detection and sends a silent frame.
			if (_dtmfBuffer.Read(array, 0, array.Length) == 0 && DTMFSending)
			{
				waitForKissOff();
			}
			return new AudioData(_format, array, timeStamp);
		}
	}
}
