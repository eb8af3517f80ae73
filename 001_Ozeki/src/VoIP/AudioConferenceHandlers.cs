/*
 * Holds the audio handler pair for one conference participant, a PhoneCallAudioSender and a
 * PhoneCallAudioReceiver, created together in the constructor and disposed together.
 */
using System;

namespace Ozeki.VoIP;

public class AudioConferenceHandlers : IDisposable
{
    private readonly PhoneCallAudioSender _sender;
    private readonly PhoneCallAudioReceiver _receiver;

    public PhoneCallAudioSender PhoneCallAudioSender => _sender;

    public PhoneCallAudioReceiver PhoneCallAudioReceiver => _receiver;

    public AudioConferenceHandlers()
    {
        this._sender = new PhoneCallAudioSender();
        this._receiver = new PhoneCallAudioReceiver();
    }

    public void Dispose()
    {
        _sender.Dispose();
        _receiver.Dispose();
    }
}
