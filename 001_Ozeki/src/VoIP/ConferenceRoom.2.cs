using System;
using Ozeki.Common;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Use this class if you want to add conference function to your application. Conferences can be used to produce 
	/// a merged audio stream from different calls or different media streams (for example file playing, tone playing
	/// other calls or PhoneCallMediaConnectors). You can add multiple calls or other participants to the same 
	/// conference and send or receive their audio stream. After the conference has started, every participant will 
	/// receive the other participants' streams merged so everyone will hear and be heard by the others. To 
	/// increase the quality of the recorded file and to prevent lost of information, put the file in a mixer on 
	/// the output channel.
	/// </summary>
	public class ConferenceRoom
	{
		/// <summary>
		/// Keyed by call; holds the receiver/sender pair that links that call's audio into the
		/// room's mixers.
		/// </summary>
		private readonly ConcurrentDictionary<ICall, AudioConferenceHandlers> _phoneCalls;
		private readonly MediaConnector _connector;
		/// <summary>
		/// One mixer per output target: each call's sender, and each receiver connected with
		/// ConnectReceiver. Guarded by _sync only where callers hold it.
		/// </summary>
		private Dictionary<Object, AudioMixerMediaHandler> _conferenceMixers;
		private readonly List<IAudioSender> _externalSenders = new List<IAudioSender>();
		private readonly List<IAudioReceiver> _externalReceivers = new List<IAudioReceiver>();
		private Object _sync;
		private ILog _logger;

        /// <summary>
        /// Conference room constructor
        /// </summary>
		public ConferenceRoom()
		{
			_phoneCalls = new ConcurrentDictionary<ICall, AudioConferenceHandlers>();
			_conferenceMixers = new Dictionary<Object, AudioMixerMediaHandler>();
			_connector = new MediaConnector();
			_sync = new Object();
			ParticipantCount = 0;

			ID = UniqueIdGenerator.GenerateId();
			_logger = LogManager.GetLogger("Media.ConferenceRoom." + ID);
		}

        /// <summary>
        /// This property contains a unique ID for the conference room.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// This property contains the number of participants in the conference.
        /// </summary>
		public int ParticipantCount { get; private set; }

        /// <summary>
        /// This event occurs when a call is successfully added to the conference.
        /// </summary>
		public event EventHandler<VoIPEventArgs<ICall>> CallConnected;

        /// <summary>
        /// This event occurs when a call is removed from the conference.
        /// </summary>
		public event EventHandler<VoIPEventArgs<ICall>> CallDisconnected;

        /// <summary>
        /// The AddToConference method can simply add calls to the conference when they are connected.
        /// </summary>
        /// <param name="call">The call to be added to the conference.</param>
		public void AddToConference(ICall call)
		{
			lock (_sync)
			{
				// A duplicate add is logged and ignored, so ParticipantCount and the event
				// subscriptions stay one per call.
				if (_phoneCalls.ContainsKey(call)) {
					LogManager.LogWithCode(_logger, 55503, call.CallID);
					return;
				}
                // Add the call
				var phoneCallHandler = new AudioConferenceHandlers();

				// call was already added
				if (_phoneCalls.ContainsKey(call))
					return;

				// Connects the new call's handlers before the call is in _phoneCalls, so the loop
				// inside never wires the call to itself.
				AttachToOtherParties(phoneCallHandler.PhoneCallAudioReceiver, phoneCallHandler.PhoneCallAudioSender);
				if (_phoneCalls.TryAdd(call, phoneCallHandler))
				{
				    ParticipantCount++;
					foreach (var externalSender in _externalSenders)
						AttachToOtherParties(externalSender, null);
					foreach (var externalReceiver in _externalReceivers)
						AttachToOtherParties(null, externalReceiver);

					//Subscribe to call related events.
					call.CallStateChanged += CallStateChanged;
                    // Runs the handler once by hand so a call that is already InCall gets its
                    // audio attached now, not only on its next state change.
                    CallStateChanged(call, call.CallState);

                    OnCallConnected(call);
				}
			}
		}

        /// <summary>
        /// The RemoveFromConference method can remove calls from the conference if necessary.
        /// </summary>
        /// <param name="call">The call to be removed from the conference.</param>
		public void RemoveFromConference(ICall call)
		{
			lock (_sync)
			{
				AudioConferenceHandlers phoneCallHandler;
				// TryRemove makes a second remove, or a remove of a call never added, a no-op. It
				// does not touch ParticipantCount or raise an event.
				if (_phoneCalls.TryRemove(call, out phoneCallHandler))
				{
				    ParticipantCount--;
                    // Remove the call from the conference.
					phoneCallHandler.PhoneCallAudioReceiver.Detach();
					phoneCallHandler.PhoneCallAudioSender.Detach();
					DetachFromOtherParties(phoneCallHandler.PhoneCallAudioReceiver, phoneCallHandler.PhoneCallAudioSender);

					//Unsubscribe from call related events.
					call.CallStateChanged -= CallStateChanged;
					// The handler pair cannot be reused after this; a later add of the same call
					// builds a fresh pair.
					phoneCallHandler.Dispose();

                    OnCallDisconnected(call);
				}
			}
		}

        /// <summary>
        /// This method starts the conference by setting the calls to InConference state.
        /// </summary>
		public void StartConferencing()
		{
			lock (_sync)
			{
				// Calls are only started here. Audio is attached later, when each call reports
				// InCall through CallStateChanged.
				foreach (var phoneCallHandlerKeyValuePair in _phoneCalls)
				{
					var call = phoneCallHandlerKeyValuePair.Key;
					if (call != null) {
						call.Start();
					}
				}
			}
            LogManager.LogWithCode(_logger, 55504);
		}

        /// <summary>
        /// This method ends the conference.
        /// </summary>
		public void StopConferencing()
		{
			lock (_sync)
			{
                foreach (var phoneCallHandlerKeyValuePair in _phoneCalls)
                {
                    // Unsubscribes right after the hang-up, so later state events from the call no
                    // longer reach this room.
                    phoneCallHandlerKeyValuePair.Key.HangUp();
                    phoneCallHandlerKeyValuePair.Key.CallStateChanged -= CallStateChanged;
					phoneCallHandlerKeyValuePair.Value.PhoneCallAudioReceiver.Detach();
					phoneCallHandlerKeyValuePair.Value.PhoneCallAudioSender.Detach();
				}

				// The connector and mixers are disposed here but the fields are not replaced, so
				// the room is not meant to be reused after StopConferencing.
				_connector.Dispose();
				foreach (var mixer in _conferenceMixers)
				{
					mixer.Value.Dispose();
				}
				_conferenceMixers.Clear();
                foreach (var phoneCallHandlerKeyValuePair in _phoneCalls)
                {
                    phoneCallHandlerKeyValuePair.Value.Dispose();
                }
				// ParticipantCount is not reset here, so it keeps its old value after the
				// conference stops.
				_phoneCalls.Clear();
			}
			LogManager.LogWithCode(_logger, 55505);
		}

        /// <summary>
        /// This method makes it possible to connect an audio sender (for example a media connector) to the conference, so
        /// the AudioSender object can provide audio to all the participants of a conference.
        /// </summary>
        /// <param name="sender">The object to connect to the conference.</param>
		public void ConnectSender(Ozeki.Media.IAudioSender sender)
		{
			// This runs without taking _sync, unlike the add and remove paths that also touch the
			// mixer map.
			lock (_sync) { if (!_externalSenders.Contains(sender)) _externalSenders.Add(sender); }
			AttachToOtherParties(sender, null);
		}

        /// <summary>
        /// This method can be used to disconnect an audio sender from the conference.
        /// </summary>
        /// <param name="sender">The object to disconnect from the conference.</param>
		public void DisconnectSender(Ozeki.Media.IAudioSender sender)
		{
			lock (_sync) { _externalSenders.Remove(sender); }
			DetachFromOtherParties(sender, null);
		}

        /// <summary>
        /// This method makes it possible to connect an audio receiver (for example a media connector) to the conference, so
        /// the AudioReceiver can receive audio of all the participants of a conference.
        /// </summary>
        /// <param name="receiver">The object to connect to the conference.</param>
		public void ConnectReceiver(Ozeki.Media.IAudioReceiver receiver)
		{
			lock (_sync) { if (!_externalReceivers.Contains(receiver)) _externalReceivers.Add(receiver); }
			AttachToOtherParties(null, receiver);
		}

        /// <summary>
        /// This method can be used to disconnect an audio receiver from the conference.
        /// </summary>
        /// <param name="receiver">The object to disconnect from the conference.</param>
		public void DisconnectReceiver(Ozeki.Media.IAudioReceiver receiver)
		{
			lock (_sync) { _externalReceivers.Remove(receiver); }
			DetachFromOtherParties(null, receiver);
		}

		/// <summary>
		/// Event entry point; events whose sender is not an ICall are ignored.
		/// </summary>
		private void CallStateChanged(Object sender, CallStateChangedArgs e)
		{
			var call = sender as ICall;
			if (call == null) {
				return;
			}
			CallStateChanged(call, e.State);
		}

		private void CallStateChanged(ICall call, CallState state)
		{
			// _sync is re-entrant (a Monitor lock), so calling RemoveFromConference from inside
			// this lock does not deadlock.
			lock (_sync)
			{
				// Remove call from conference
				if (state.IsCallEnded()) {
					RemoveFromConference(call);
				}
				else {
					AudioConferenceHandlers audioConferenceHandlers;
					// State events for a call no longer in the room are dropped.
					if (!_phoneCalls.TryGetValue(call, out audioConferenceHandlers)) {
						return;
					}

					// If the call is active attach the handlers, else detach them
					if (state == CallState.InCall) {
						audioConferenceHandlers.PhoneCallAudioReceiver.AttachToCall(call);
						audioConferenceHandlers.PhoneCallAudioSender.AttachToCall(call);
					} else {
						audioConferenceHandlers.PhoneCallAudioReceiver.Detach();
						audioConferenceHandlers.PhoneCallAudioSender.Detach();
					}
				}
			}
		}

		/// <summary>
		/// With a receiver, every call's incoming audio goes into the receiver's own mixer. With a
		/// sender, that source goes into every call's outgoing mixer. With no calls in the room,
		/// nothing is connected.
		/// </summary>
		private void AttachToOtherParties(IAudioSender audioSender = null, IAudioReceiver audioReceiver = null)
		{
			foreach (var keyValuePair in _phoneCalls)
			{
				if (audioReceiver != null) {
					var keyAudioReceiver = audioReceiver;
					var mixer = FindOrAddMixer(keyAudioReceiver);

					// IsConnected checks make repeated attaches idempotent, so a source is never
					// fed into the same mixer twice.
					if (!_connector.IsConnected(keyValuePair.Value.PhoneCallAudioReceiver, mixer))
						_connector.Connect(keyValuePair.Value.PhoneCallAudioReceiver, mixer);
					if (!_connector.IsConnected(mixer, keyAudioReceiver))
						_connector.Connect(mixer, keyAudioReceiver);
				}

				if (audioSender != null) {
					var sender = keyValuePair.Value.PhoneCallAudioSender;
					var mixer = FindOrAddMixer( sender);
	
					if (!_connector.IsConnected(audioSender, mixer))
						_connector.Connect(audioSender, mixer);
					if (!_connector.IsConnected(mixer, sender))
						_connector.Connect(mixer, sender);
				}
			}
		}

		/// <summary>
		/// Returns null when no mixer exists yet for this key.
		/// </summary>
		private AudioMixerMediaHandler FindMixer(object key)
		{
			AudioMixerMediaHandler mixer = null;
			if (_conferenceMixers.ContainsKey(key)) {
				mixer = _conferenceMixers[key];
			}
			return mixer;
		}

		/// <summary>
		/// The key is the output object itself, so every source aimed at the same output shares one
		/// mixer. For example, with three calls each call's sender mixer has the other two calls'
		/// receivers as inputs.
		/// </summary>
		private AudioMixerMediaHandler FindOrAddMixer(object key) 
		{
			AudioMixerMediaHandler mixer = FindMixer(key);
			if (mixer != null) {
				return mixer;
			}

			mixer = new AudioMixerMediaHandler();
			_conferenceMixers.Add(key, mixer);
			return mixer;
		}

		/// <summary>
		/// Only removes links. Mixers stay in _conferenceMixers until StopConferencing.
		/// </summary>
		private void DetachFromOtherParties(IAudioSender audioSender = null, IAudioReceiver audioReceiver = null)
		{
			foreach (var keyValuePair in _phoneCalls)
			{
                if (audioReceiver != null)
                {
                    var keyAudioReceiver = audioReceiver;
                    var mixer = FindMixer(keyAudioReceiver);

                    if (mixer != null)
                    {
                        _connector.Disconnect(keyValuePair.Value.PhoneCallAudioReceiver, mixer);
                        _connector.Disconnect(mixer, keyAudioReceiver);
                    }
                }

                if (audioSender != null)
                {
                    var sender = keyValuePair.Value.PhoneCallAudioSender;
                    var mixer = FindMixer(sender);

                    if (mixer != null)
                    {
                        // Only the source-to-mixer link is removed. The mixer stays connected to
                        // the call's sender so other sources keep flowing.
                        _connector.Disconnect(audioSender, mixer);
                    }
                }
			}
		}

		private void OnCallConnected(ICall call)
		{
            var handlers = CallConnected;
            if (handlers != null)
                handlers(this, new VoIPEventArgs<ICall>(call));
		}

		private void OnCallDisconnected(ICall call)
		{
            var handlers = CallDisconnected;
            if (handlers != null)
                handlers(this, new VoIPEventArgs<ICall>(call));
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Both the finalizer and Dispose run StopConferencing, which hangs up calls whether or not
        /// disposing is true.
        /// </summary>
        private void Dispose(bool disposing)
        {
			StopConferencing();
        }

        ~ConferenceRoom()
        {
            Dispose(false);
        }
	}
}
