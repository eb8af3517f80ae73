/*
 * Acts as a Contact ID alarm receiver on a call. It plays a tone handshake, collects a 16-digit
 * DTMF message, checks and parses that message, plays a kissoff tone and raises
 * ReceivedNotification. GetAudioData is polled for outgoing 320-byte frames and DataReceived is
 * fed incoming audio. _state decides what GetAudioData sends; it is changed by two one-shot
 * System.Timers timers, by the pull path itself and by the DtmfChainDetector callback. Start must
 * be called after construction to build both tone buffers and arm the first delay. After each
 * kissoff the receiver listens again, so one call can carry several messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ozeki.Media;
using System.IO;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.VoIP
{
  internal class AlarmReceiver : IDisposable
  {
    private AudioFormat _format;
    private FrequencyGenerator _frequencyGenerator1400;
    private FrequencyGenerator _frequencyGenerator2300;
    /// <summary>
    /// The 0 Hz generator supplies the gap between the 1400 Hz and 2300 Hz handshake tones.
    /// </summary>
    private FrequencyGenerator _frequencyGenerator0;

    /// <summary>
    /// Pre-rendered tone audio, read 320 bytes per frame and rewound before each send phase starts.
    /// </summary>
    private MemoryStream _handshakeBuffer;
    private MemoryStream _kissoffBuffer;

    /// <summary>
    /// Each receiver owns its own two timer fields.
    /// </summary>
    private Timer _timerBeforeHandshake;
    private Timer _timerBeforeKissoff;

    private DtmfChainDetector _dtmfDetector;

    /// <summary>
    /// Read by GetAudioData on the media path and written from timer callbacks, the detector
    /// callback and the send methods.
    /// </summary>
    private ReceiverStates _state;

    /// <summary>
    /// Only the two Sending states produce tone; every other state makes GetAudioData return
    /// silence.
    /// </summary>
    private enum ReceiverStates
    {
      BeforeHandshake = 0,
      HandshakeSending = 1,
      WaitForDtmf = 2,
      ReceivedDtmf = 3,
      KissoffSending = 4
    }

    ILog _logger = LogManager.GetLogger("Media.AlarmReceiver");

    public event EventHandler<ContactIdNotificationEventArg> ReceivedNotification;

    /// <summary>
    /// Only the generators and the detector are built here; the buffers and timers exist only after
    /// Start.
    /// </summary>
    public AlarmReceiver()
    {
      _format = new AudioFormat();
      _frequencyGenerator1400 = new FrequencyGenerator(1400);
      _frequencyGenerator2300 = new FrequencyGenerator(2300);
      _frequencyGenerator0 = new FrequencyGenerator(0);
      createDtmfChainDetector();
    }

    public void Start()
    {
      // The detector reports every finished chain, whether a timeout or an error, through this
      // handler; Stop detaches it again.
      _dtmfDetector.DtmfChainDetected += dtmfDetector_DtmfChainDetected;

      ChangeState(ReceiverStates.BeforeHandshake);

      setupHandshakeBuffer();
      setupKissoffBuffer();

      waitASecBeforeHandshake();
    }

    private void waitASecBeforeHandshake()
    {
      // A new 1000 ms timer is created on each call; its handler stops it, so it fires once and
      // then switches to sending the handshake from the beginning.
      _timerBeforeHandshake = new Timer(1000);
      _timerBeforeHandshake.Elapsed += timerBeforeHandshake_Elapsed;
      _timerBeforeHandshake.Start();
    }

    private void timerBeforeHandshake_Elapsed(object sender, ElapsedEventArgs e)
    {
      _timerBeforeHandshake.Stop();
      _handshakeBuffer.Position = 0;

      ChangeState(ReceiverStates.HandshakeSending);
    }

    /// <summary>
    /// Called for every outgoing frame, and the timestamp is passed through unchanged. Outside the
    /// two Sending states it returns 320 zero bytes.
    /// </summary>
    public AudioData GetAudioData(uint timeStamp)
    {
      if (_state == ReceiverStates.HandshakeSending)
      {
        return SendHandshake(timeStamp);
      }
      else if (_state == ReceiverStates.KissoffSending)
      {
        return SendKissoff(timeStamp);
      }
      else
      {
        return new AudioData(_format, new byte[320], timeStamp);
      }
    }

    private void setupHandshakeBuffer()
    {
      _handshakeBuffer = GenerateHandshake();
    }

    private AudioData SendHandshake(uint timeStamp)
    {
      byte[] bytes = new byte[320];
      // Read returns 0 only after the whole handshake has been played; a final short read leaves
      // the rest of the fresh array at zero.
      if (_handshakeBuffer.Read(bytes, 0, bytes.Length) != 0)
      {
        return new AudioData(_format, bytes, timeStamp);
      }
      // Rewinding lets a later resend replay the full handshake; listening starts only after the
      // last tone frame has gone out.
      _handshakeBuffer.Seek(0, SeekOrigin.Begin);
      WaitForDtmfs();

      return new AudioData(_format, new byte[320], timeStamp);
    }

    private void WaitForDtmfs()
    {
      // Waits up to 3000 for the first digit, allows 160 between digits, and expects 16 digits per
      // message; each call re-arms the detector with an empty list.
      _dtmfDetector.Start(3000, 160, 16);
      ChangeState(ReceiverStates.WaitForDtmf);
    }

    private void wait250msBeforeKissOff()
    {
      // A 250 ms pause between accepting a message and sending the kissoff; it fires once because
      // its handler stops it.
      _timerBeforeKissoff = new Timer(250);
      _timerBeforeKissoff.Elapsed += timerBeforeKissoff_Elapsed;
      _timerBeforeKissoff.Start();
    }

    private void timerBeforeKissoff_Elapsed(object sender, ElapsedEventArgs e)
    {
      _timerBeforeKissoff.Stop();
      _kissoffBuffer.Position = 0;

      ChangeState(ReceiverStates.KissoffSending);
    }

    private void setupKissoffBuffer()
    {
      _kissoffBuffer = GenerateKissoff();
    }

    private MemoryStream GenerateKissoff()
    {
      // The tone bytes are copied out with ToArray, so the returned stream does not depend on the
      // disposed builder.
      using (MemoryStream memStream = new MemoryStream())
      {
        byte[] bytes;

        bytes = Common.Converters.ToByteArray(_frequencyGenerator1400.Generate(800, 50));
        memStream.Write(bytes, 0, bytes.Length);

        return new MemoryStream(memStream.ToArray());
      }
    }

    private AudioData SendKissoff(uint timeStamp)
    {
      byte[] bytes = new byte[320];
      if (_kissoffBuffer.Read(bytes, 0, bytes.Length) != 0)
      {
        return new AudioData(_format, bytes, timeStamp);
      }
      _kissoffBuffer.Seek(0, SeekOrigin.Begin);

      // Once the kissoff has played, the receiver listens again, ready for a further message on
      // the same call.
      WaitForDtmfs();

      return new AudioData(_format, new byte[320], timeStamp);
    }

    /// <summary>
    /// Detaches and halts the detector and both timers but leaves _state and the buffers as they
    /// are; Dispose releases those.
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
      }
      if (_timerBeforeHandshake != null)
      {
        _timerBeforeHandshake.Elapsed -= timerBeforeHandshake_Elapsed;
        _timerBeforeHandshake.Stop();
      }
    }

    /// <summary>
    /// Incoming audio goes straight to the detector, which ignores it unless WaitForDtmfs has armed
    /// it.
    /// </summary>
    public void DataReceived(byte[] data)
    {
      _dtmfDetector.ReceiveData(data);
    }

    /// <summary>
    /// The handshake is a 1400 Hz block, a block from the 0 Hz generator, then a 2300 Hz block, all
    /// made with the same Generate arguments.
    /// </summary>
    private MemoryStream GenerateHandshake()
    {
      using (MemoryStream memStream = new MemoryStream())
      {
        byte[] bytes = Common.Converters.ToByteArray(_frequencyGenerator1400.Generate(100, 50));
        memStream.Write(bytes, 0, bytes.Length);

        byte[] bytes0 = Common.Converters.ToByteArray(_frequencyGenerator0.Generate(100, 50));
        memStream.Write(bytes0, 0, bytes0.Length);

        byte[] bytes1 = Common.Converters.ToByteArray(_frequencyGenerator2300.Generate(100, 50));
        memStream.Write(bytes1, 0, bytes1.Length);

        return new MemoryStream(memStream.ToArray());
      }
    }

    private void ChangeState(ReceiverStates changeState)
    {
      _state = changeState;
      LogManager.LogWithCode(_logger, 50508, "-- " + _state.ToString() + " --");
    }

    /// <summary>
    /// The message is valid when the mapped digit values add up to a multiple of 15. For example, a
    /// sum of 30 or 45 passes and 31 fails; an empty list sums to 0 and passes.
    /// </summary>
    private static bool CheckChecksum(List<DtmfNamedEvents> dtmfList)
    {
      int sum = 0;

      foreach (DtmfNamedEvents dtmf in dtmfList)
      {
        AdemcoContactID_DTMF ademco = AdemcoContactIDDigitConverter.MapFromDTMF(dtmf);
        int intValue = (int)ademco;
        sum += intValue;
      }
      if (sum % 15 == 0)
      {
        // success
        return true;
      }
      else
      {
        // error
        return false;
      }
    }

    public void Dispose()
    {
      Stop();

      disposeDtmfChainDetector();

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

    private void createDtmfChainDetector()
    {
      _dtmfDetector = new DtmfChainDetector();
    }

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
    /// Runs inside the detector's lock, from either a frame or its timer. A timeout after at least
    /// one digit, or a tone error, leads to listening again; a timeout with no digit at all resends
    /// the handshake from the start.
    /// </summary>
    private void dtmfDetector_DtmfChainDetected(object sender, DtmfDetectionEventArgs e)
    {
      if (e.Error)
      {
        if (e.Timeout)
        {
          if (e.StartedDtmf)
          {
            LogManager.LogWithCode(_logger, 50508, "DTMF received timeout");
            WaitForDtmfs();
            return;
          }
          _handshakeBuffer.Position = 0;
          LogManager.LogWithCode(_logger, 50508, "Not received any DTMF signal");
          ChangeState(ReceiverStates.HandshakeSending);
        }
        else
        {
          LogManager.LogWithCode(_logger, 50508, "DTMF received error");
          WaitForDtmfs();
        }
      }
      else if (!e.Error)
      {
        ChangeState(ReceiverStates.ReceivedDtmf);

        if (CheckChecksum(e.DtmfEvents))
        {
          LogManager.LogWithCode(_logger, 50508, "DTMF received successful");

          ContactIdNotificationEventArg arg = ParseContactIdNotification(e.DtmfEvents);
          if (arg == null)
          {
            WaitForDtmfs();
            return;
          }
          // The kissoff delay is armed before the event is raised, so the exchange with the panel
          // completes even when nobody subscribes.
          wait250msBeforeKissOff();

          // Copying to a local stops a concurrent unsubscribe from nulling the field between the
          // check and the call.
          EventHandler<ContactIdNotificationEventArg> handler = ReceivedNotification;

          if (handler == null)
          {
            return;
          }
          handler(this, arg);
        }
        else
        {
          LogManager.LogWithCode(_logger, 50508, "Invalid checksum received!");
          WaitForDtmfs();
        }
      }
    }

    /// <summary>
    /// Each event is mapped to its Contact ID digit and the digits are joined. Positions 0-3 are
    /// the account, 4-5 the message type, 6 the qualifier, 7-9 the event code, 10-11 the partition
    /// and 12-14 the zone; the sixteenth digit is not split out. For example, 1234 18 1 131 01 015
    /// gives account 1234, type 18, event 131 and zone 015.
    /// </summary>
    private ContactIdNotificationEventArg ParseContactIdNotification(List<DtmfNamedEvents> dtmfEvents)
    {
      StringBuilder resultBuilder = new StringBuilder();

      List<AdemcoContactID_DTMF> dtmfList = new List<AdemcoContactID_DTMF>();

      foreach (DtmfNamedEvents item in dtmfEvents)
      {
        AdemcoContactID_DTMF ademcoCode = AdemcoContactIDDigitConverter.MapFromDTMF(item);
        resultBuilder.Append(AdemcoContactIDDigitConverter.ToDigitString(ademcoCode));
        dtmfList.Add(ademcoCode);
      }

      // A string shorter than 15 characters makes Substring throw, and a non-numeric type or
      // qualifier makes int.Parse throw. Either case is logged and returns null, so the caller
      // listens again instead of sending the kissoff. The event args take the original strings,
      // not the parsed numbers.
      try
      {
        string accountNumber = resultBuilder.ToString().Substring(0, 4);
        string messageType = resultBuilder.ToString().Substring(4, 2);
        int msgTypeValue = int.Parse(messageType);

        string eventQualifier = resultBuilder.ToString().Substring(6, 1);
        int eventQualValue = int.Parse(eventQualifier);

        string eventCode = resultBuilder.ToString().Substring(7, 3);
        string eventName = ContactIdEventNames.GetEventName(eventCode);

        string partitionNumber = resultBuilder.ToString().Substring(10, 2);
        string zoneNumber = resultBuilder.ToString().Substring(12, 3);

        return new ContactIdNotificationEventArg(accountNumber, messageType, eventQualifier, eventCode, eventName, partitionNumber, zoneNumber, dtmfList);
      }
      catch (Exception)
      {
        LogManager.LogWithCode(_logger, 50508, "Wrong DTMF received in Contact ID message!");
      }

      return null;
    }
  }
}
