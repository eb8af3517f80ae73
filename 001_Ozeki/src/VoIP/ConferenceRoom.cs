/*
 * Mixes audio among a set of calls so that each participant hears every other participant but not
 * itself. Each call gets a receiver and sender handler pair. For every outgoing target, a mixer
 * collects the received audio of all other participants, and one shared media connector holds all
 * the links. Adding or removing calls, call state changes, and external senders or receivers all
 * rewire these links under one lock. Handlers are bound to their call only while it is InCall, and
 * an ended call is removed automatically.
 */
using Ozeki.Media;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP;

public class ConferenceRoom
{
    /// <summary>
    /// Maps each participant call to its own handler pair; an entry exists from AddToConference
    /// until removal or StopConferencing.
    /// </summary>
    private readonly ConcurrentDictionary<ICall, AudioConferenceHandlers> _phoneCalls;
    private readonly MediaConnector _connector;

    /// <summary>
    /// Mixers keyed by the object they feed: a participant's PhoneCallAudioSender or an external
    /// receiver given to ConnectReceiver. Entries are created on demand and only cleared by
    /// StopConferencing.
    /// </summary>
    private Dictionary<object, AudioMixerMediaHandler> _conferenceMixers;

    /// <summary>
    /// Guards every public operation; Monitor locks are reentrant, so CallStateChanged can call
    /// RemoveFromConference while already holding it.
    /// </summary>
    private object _sync;
    private Common.ILog _logger;

    public event EventHandler<VoIPEventArgs<ICall>>? CallConnected;

    public event EventHandler<VoIPEventArgs<ICall>>? CallDisconnected;

    public string ID { get; private set; }

    public int ParticipantCount { get; private set; }

    public ConferenceRoom()
    {
        _phoneCalls = new ConcurrentDictionary<ICall, AudioConferenceHandlers>();
        _conferenceMixers = new Dictionary<object, AudioMixerMediaHandler>();
        _connector = new MediaConnector();
        _sync = new object();
        this.ParticipantCount = 0;
        ID = UniqueIdGenerator.GenerateId();
        _logger = Common.LogManager.GetLogger($"Media.ConferenceRoom.{ID}");
    }

    public void AddToConference(ICall call)
    {
        lock (_sync)
        {
            if (_phoneCalls.ContainsKey(call))
            {
                Common.LogManager.LogWithCode(_logger, 55503, call.CallID);
                return;
            }

            AudioConferenceHandlers handler = new AudioConferenceHandlers();
            if (_phoneCalls.ContainsKey(call))
            {
                return;
            }

            // Runs before the call is stored, so the loop sees only existing participants and the
            // new call is never wired to itself. The new call's PhoneCallAudioReceiver goes in as
            // the sender and feeds each existing participant's mixer. Its PhoneCallAudioSender
            // goes in as the receiver and gets a mixer fed by every existing participant. With A
            // and B present, adding C feeds C into the mixers of A and B, and builds C's mixer
            // from A and B.
            AttachToOtherParties(handler.PhoneCallAudioReceiver, handler.PhoneCallAudioSender);
            if (!_phoneCalls.TryAdd(call, handler))
            {
                return;
            }

            // The current state is applied right away because no event fires for the state the
            // call is already in: an InCall call is bound at once, and an ended call is removed
            // immediately.
            ++ParticipantCount;
            call.CallStateChanged += CallStateChanged;
            CallStateChanged(call, call.CallState);
            OnCallConnected(call);
        }
    }

    public void RemoveFromConference(ICall call)
    {
        lock (_sync)
        {
            // Removing first means DetachFromOtherParties walks only the remaining participants; a
            // call not present is ignored, so repeated removal from state events does nothing.
            if (!_phoneCalls.TryRemove(call, out AudioConferenceHandlers handlers))
            {
                return;
            }

            --ParticipantCount;
            handlers.PhoneCallAudioReceiver.Detach();
            handlers.PhoneCallAudioSender.Detach();

            // Unwires the removed call's receiver from each remaining mixer and each remaining
            // receiver from the removed call's mixer; that mixer stays in the dictionary until
            // StopConferencing.
            DetachFromOtherParties(handlers.PhoneCallAudioReceiver, handlers.PhoneCallAudioSender);
            call.CallStateChanged -= CallStateChanged;
            handlers.Dispose();
            OnCallDisconnected(call);
        }
    }

    public void StartConferencing()
    {
        lock (_sync)
        {
            foreach (KeyValuePair<ICall, AudioConferenceHandlers> pair in _phoneCalls)
            {
                ICall key = pair.Key;
                if (key == null)
                {
                    continue;
                }

                // Starts every current participant call; the log entry is written after the lock
                // is released.
                key.Start();
            }
        }
        Common.LogManager.LogWithCode(_logger, 55504);
    }

    public void StopConferencing()
    {
        lock (_sync)
        {
            // Each call is hung up, unsubscribed and unbound before the shared connector and
            // mixers are disposed; handlers are disposed in a second pass after the mixers.
            foreach (KeyValuePair<ICall, AudioConferenceHandlers> pair in _phoneCalls)
            {
                pair.Key.HangUp();
                pair.Key.CallStateChanged -= CallStateChanged;
                pair.Value.PhoneCallAudioReceiver.Detach();
                pair.Value.PhoneCallAudioSender.Detach();
            }

            // The connector is disposed and not recreated, so no further wiring goes through it
            // after this.
            _connector.Dispose();
            foreach (KeyValuePair<object, AudioMixerMediaHandler> mixer in _conferenceMixers)
            {
                mixer.Value.Dispose();
            }

            _conferenceMixers.Clear();
            foreach (KeyValuePair<ICall, AudioConferenceHandlers> pair in _phoneCalls)
            {
                pair.Value.Dispose();
            }

            _phoneCalls.Clear();
        }
        Common.LogManager.LogWithCode(_logger, 55505);
    }


    public void ConnectSender(IAudioSender sender)
    {
        lock (_sync)
        {
            // The external source is fed into each current participant's mixer so every
            // participant hears it; only participants present now are wired.
            AttachToOtherParties(sender);
        }
    }

    public void DisconnectSender(IAudioSender sender)
    {
        lock (_sync)
        {
            DetachFromOtherParties(sender);
        }
    }

    public void ConnectReceiver(IAudioReceiver receiver)
    {
        lock (_sync)
        {
            // One mixer keyed by the receiver collects audio from each current participant; calls
            // added later are not routed to it.
            AttachToOtherParties(null, receiver);
        }
    }

    public void DisconnectReceiver(IAudioReceiver receiver)
    {
        lock (_sync)
        {
            DetachFromOtherParties(null, receiver);
        }
    }

    private void CallStateChanged(object? sender, CallStateChangedArgs e)
    {
        var call = sender as ICall;
        if (call == null)
        {
            return;
        }
        
        CallStateChanged(call, e.State);
    }

    private void CallStateChanged(ICall call, CallState state)
    {
        lock (_sync)
        {
            // An ended call is removed and unsubscribed here, so the lookup below would miss it
            // anyway.
            if (state.IsCallEnded())
            {
                this.RemoveFromConference(call);
                return;
            }

            AudioConferenceHandlers handlers;
            if (!_phoneCalls.TryGetValue(call, out handlers))
            {
                return;
            }

            // Media flows only in InCall; any other live state unbinds the handlers but keeps the
            // call in the conference and its mixer links intact.
            if (state == CallState.InCall)
            {
                handlers.PhoneCallAudioReceiver.AttachToCall(call);
                handlers.PhoneCallAudioSender.AttachToCall(call);
                return;
            }

            handlers.PhoneCallAudioReceiver.Detach();
            handlers.PhoneCallAudioSender.Detach();
        }

    }

    private void AttachToOtherParties(IAudioSender? audioSender = null, IAudioReceiver? audioReceiver = null)
    {
        foreach (var call in _phoneCalls)
        {
            var handlers = call.Value;

            if (audioReceiver != null)
            {
                IAudioReceiver receiver = audioReceiver;
                // The same mixer is found on every iteration, so the receiver gets a single mixer
                // fed by all participants; the IsConnected checks keep repeated calls from adding
                // duplicate links.
                AudioMixerMediaHandler mixer = FindOrAddMixer(receiver);
                if (!_connector.IsConnected(handlers.PhoneCallAudioReceiver, mixer))
                {
                    _connector.Connect(handlers.PhoneCallAudioReceiver, mixer);
                }

                if (!_connector.IsConnected(mixer, receiver))
                {
                    _connector.Connect(mixer, receiver);
                }
            }

            if (audioSender != null)
            {
                var participantSender = handlers.PhoneCallAudioSender;
                // Each participant has its own mixer keyed by its PhoneCallAudioSender, created
                // here the first time it is needed.
                var participantHandler = FindOrAddMixer(participantSender);
                if (!_connector.IsConnected(audioSender, participantHandler))
                {
                    _connector.Connect(audioSender, participantHandler);
                }
                if (!_connector.IsConnected(participantHandler, participantSender))
                {
                    _connector.Connect(participantHandler, participantSender);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the key has no mixer, which callers use to skip objects that were never
    /// wired.
    /// </summary>
    private AudioMixerMediaHandler FindMixer(object key)
    {
        AudioMixerMediaHandler conferenceMixer = null;
        if (_conferenceMixers.ContainsKey(key))
        {
            conferenceMixer = _conferenceMixers[key];
        }

        return conferenceMixer;
    }

    private AudioMixerMediaHandler FindOrAddMixer(object key)
    {
        AudioMixerMediaHandler mixer = FindMixer(key);
        if (mixer != null)
        {
            return mixer;
        }

        mixer = new AudioMixerMediaHandler();
        _conferenceMixers.Add(key, mixer);
        return mixer;
    }

    private void DetachFromOtherParties(IAudioSender? audioSender = null, IAudioReceiver? audioReceiver = null)
    {
        foreach(KeyValuePair<ICall, AudioConferenceHandlers> call in _phoneCalls)
        {
            if (audioReceiver != null)
            {
                IAudioReceiver receiver = audioReceiver;
                // Lookup only: a receiver without a mixer was never connected, so nothing is done
                // for it.
                AudioMixerMediaHandler mixer = FindMixer(receiver);
                if (mixer != null)
                {
                    _connector.Disconnect(call.Value.PhoneCallAudioReceiver, mixer);
                    _connector.Disconnect(mixer, receiver);
                }
            }

            if (audioSender != null)
            {
                AudioMixerMediaHandler participantHandler = FindMixer(call.Value.PhoneCallAudioSender);
                if (participantHandler != null)
                {
                    // Only the link from this sender is cut; the mixer's link to the participant
                    // stays for the other senders.
                    _connector.Disconnect(audioSender, participantHandler);
                }
            }
        }
    }

    private void OnCallConnected(ICall call)
    {
        // The delegate is copied before the null check, and handlers run while the room's lock is
        // held.
        var handler = CallConnected;
        if (handler != null) 
        {
            handler(this, new VoIPEventArgs<ICall>(call));
        }
    }

    private void OnCallDisconnected(ICall call)
    {
        var handler = CallDisconnected;
        if (handler != null) 
        {
            handler(this, new VoIPEventArgs<ICall>(call));
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only explicit disposal stops the conference; the finalizer path does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopConferencing();
        }
    }

    ~ConferenceRoom()
    {
        Dispose(false);
    }
}
