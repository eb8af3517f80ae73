using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	///<summary>This class is responsible for playing wav audio in any state. This encompasses multiple types of call.</summary>
	public sealed class PhoneCallStateWavePlayer : WaveStreamPlayback, IPhoneCallAttachable
	{
		/// <summary>
		/// The call whose state picks the file that is played; null when detached.
		/// </summary>
		private IOzPhoneCall call;
		private Dictionary<CallState, WaveFileReader> outgoingCallStateStreams;
		private Dictionary<CallState, WaveFileReader> incomingCallStateStreams;
		private readonly object lockObj;

		///<summary>Gets or sets the actual call that the PhoneCallStateWavePlayer is playing tones to.</summary>
		///<value>The phone call that is currently active.</value>
		public IOzPhoneCall Call
		{
			get { return call; }
			set
			{
				// Playback of the old call stops and its handler is removed before the field
				// changes, so no stale state event restarts a sound.
				if (call != null)
				{
					Stop();
					RemoveHandlersFromActiveCall();
				}

				call = value;
				if (value == null)
				{
					return;
				}

				AttachHandlersToActiveCall();
				// The sound for the call's current state starts at once, without waiting for the
				// next state change.
				CallStateStreamChanger(value.IsIncoming ? incomingCallStateStreams : outgoingCallStateStreams, value, value.CallState);
			}
		}

		///<summary>Returns true if there is an actual call that the PhoneCallStateWavePlayer is playing tones to.</summary>
		///<value>Returns true if call is not null.</value>
		public bool HasActualCall { get { return call != null; } }

		///<summary>Creates a new instance of PhoneCallStateWavePlayer.</summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in the Dispose method if Disposing.")]
		public PhoneCallStateWavePlayer()
			: this(new WaveFormat())
		{
		}

		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.ToString(System.String)")]
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in the Dispose method if Disposing.")]
		internal PhoneCallStateWavePlayer(WaveFormat waveFormat)
			: base(waveFormat, 20)
		{
			// Every frame is 20 ms long, matching the base playback's interval.
			MediaFormat = WaveFormatEx.AsVoIPMediaFormat(waveFormat, 20);
			Stream = new MemoryStream();
			// The stream starts with a single byte written into it.
			Stream.WriteByte(0x03);
			// must initialize the internal members
			outgoingCallStateStreams = new Dictionary<CallState, WaveFileReader>();
			incomingCallStateStreams = new Dictionary<CallState, WaveFileReader>();
			lockObj = new object();
		}

		///<summary>Creates a new instance of PhoneCallStateWavePlayer.</summary>
		///
		///<param name="waveFormat">The format that the wave files were encoded with. E.G. 8000Hz 16Bit Mono.</param>
		///<param name="outgoingCallStateMap">A Dictionary containing the CallState to .wav path mapping for an outgoing call.</param>
		///<param name="incomingCallStateMap">A Dictionary containing the CallState to .wav path mapping for an incomgin call.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.ToString(System.String)")]
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in the Dispose method if Disposing.")]
		public PhoneCallStateWavePlayer(WaveFormat waveFormat, Dictionary<CallState, string> outgoingCallStateMap, Dictionary<CallState, string> incomingCallStateMap)
			: base(waveFormat, 20)
		{
			// The wave format is the one the sound files are encoded in, so the files must all
			// share it.
			MediaFormat = waveFormat.AsVoIPMediaFormat(20);
			Stream = new MemoryStream();
			Stream.WriteByte(0x03);
			outgoingCallStateStreams = CreateCallStateStreams(outgoingCallStateMap);
			incomingCallStateStreams = CreateCallStateStreams(incomingCallStateMap);
			lockObj = new object();
		}

		///<summary>Creates a new instance of PhoneCallStateWavePlayer.</summary>
		///
		///<param name="call">The Call that this player should attach to by default.</param>
		///<param name="waveFormat">The format that the wave files were encoded with. E.G. 8000Hz 16Bit Mono.</param>
		///<param name="outgoingCallStateMap">A Dictionary containing the CallState to .wav path mapping for an outgoing call.</param>
		///<param name="incomingCallStateMap">A Dictionary containing the CallState to .wav path mapping for an incomgin call.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.ToString(System.String)")]
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in the Dispose method if Disposing.")]
		public PhoneCallStateWavePlayer(ICall call, WaveFormat waveFormat, Dictionary<CallState, string> outgoingCallStateMap, Dictionary<CallState, string> incomingCallStateMap)
			: this(waveFormat, outgoingCallStateMap, incomingCallStateMap)
		{
			// The Call setter subscribes to the call's state changes.
			Call = call;
		}

		///<summary>Creates a new instance of PhoneCallStateWavePlayer.</summary>
		///
		///<param name="waveFormat">The format that the wave files were encoded with. E.G. 8000Hz 16Bit Mono.</param>
		///<param name="outgoingCallStateMap">A Dictionary containing the CallState to Stream mapping for an outgoing call.</param>
		///<param name="incomingCallStateMap">A Dictionary containing the CallState to Stream mapping for an incomgin call.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.ToString(System.String)")]
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in the Dispose method if Disposing.")]
		public PhoneCallStateWavePlayer(WaveFormat waveFormat, Dictionary<CallState, Stream> outgoingCallStateMap, Dictionary<CallState, Stream> incomingCallStateMap)
			: base(waveFormat, 20)
		{
			MediaFormat = waveFormat.AsVoIPMediaFormat(20);
			Stream = new MemoryStream();
			Stream.WriteByte(0x03);
			outgoingCallStateStreams = CreateCallStateStreams(outgoingCallStateMap);
			incomingCallStateStreams = CreateCallStateStreams(incomingCallStateMap);
			lockObj = new object();
		}

		///<summary>Creates a new instance of PhoneCallStateWavePlayer.</summary>
		///
		///<param name="call">The Call that this player should attach to by default.</param>
		///<param name="waveFormat">The format that the wave files were encoded with. E.G. 8000Hz 16Bit Mono.</param>
		///<param name="outgoingCallStateMap">A Dictionary containing the CallState to Stream mapping for an outgoing call.</param>
		///<param name="incomingCallStateMap">A Dictionary containing the CallState to Stream mapping for an incomgin call.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.ToString(System.String)")]
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in the Dispose method if Disposing.")]
		public PhoneCallStateWavePlayer(ICall call, WaveFormat waveFormat, Dictionary<CallState, Stream> outgoingCallStateMap, Dictionary<CallState, Stream> incomingCallStateMap)
			: this(waveFormat, outgoingCallStateMap, incomingCallStateMap)
		{
			// The Call setter subscribes to the call's state changes.
			Call = call;
		}

		///<summary>Sets the outgoing and incoming Dictionaries containing the mapping of Call-states to .wav files</summary>
		///
		///<param name="outgoingCallFileNames">The outgoing call file names.</param>
		///<param name="incomingCallFileNames">The incoming call file names.</param>
		public void SetStateStreams(Dictionary<CallState, string> outgoingCallFileNames, Dictionary<CallState, string> incomingCallFileNames)
		{
			// The new maps replace the old ones at once; readers in the old maps are not closed
			// here.
			outgoingCallStateStreams = CreateCallStateStreams(outgoingCallFileNames);
			incomingCallStateStreams = CreateCallStateStreams(incomingCallFileNames);
		}

		///<summary>Updates the incoming streams with the new state and .wav stream.</summary>
		///
		///<param name="state">The state.</param>
		///<param name="filepath">The filepath.</param>
		public void UpdateIncomingStateStream(CallState state, string filepath)
		{
			UpdateStateStream(incomingCallStateStreams, state, filepath);
		}

		///<summary>Updates the outgoing streams with the new state and .wav stream.</summary>
		///
		///<param name="state">The call state.</param>
		///<param name="filepath">The filepath.</param>
		public void UpdateOutgoingStateStream(CallState state, string filepath)
		{
			UpdateStateStream(outgoingCallStateStreams, state, filepath);
		}

		/// <summary>
		/// A path that does not exist leaves the map as it is; otherwise the state's reader is set
		/// or replaced.
		/// </summary>
		private static void UpdateStateStream(IDictionary<CallState, WaveFileReader> tones, CallState state, string filepath)
		{
			if (!File.Exists(filepath))
			{
				return;
			}
			var stateStream = new WaveFileReader(filepath);
			tones[state] = stateStream;
		}

		private static Dictionary<CallState, WaveFileReader> CreateCallStateStreams(Dictionary<CallState, Stream> callStateMap)
		{
			var resultDictionary = new Dictionary<CallState, WaveFileReader>();
			foreach (var keyValuePair in callStateMap)
			{
				// Null streams are skipped, so that state plays nothing.
				if (keyValuePair.Value != null)
				{
					// An existing WaveFileReader is used as given; any other stream gets wrapped
					// in a new reader.
					var pair = keyValuePair.Value as WaveFileReader;
					if (pair != null)
					{
						resultDictionary.Add(keyValuePair.Key, pair);
					}
					else
					{
						resultDictionary.Add(keyValuePair.Key, new WaveFileReader(keyValuePair.Value));
					}
				}
			}
			return resultDictionary;
		}

		private static Dictionary<CallState, WaveFileReader> CreateCallStateStreams(Dictionary<CallState, string> callStateMap)
		{
			var resultDictionary = new Dictionary<CallState, WaveFileReader>();
			foreach (var keyValuePair in callStateMap)
			{
				// Paths that do not exist are skipped, and that state plays nothing.
				if (File.Exists(keyValuePair.Value))
				{
					var stream = new WaveFileReader(keyValuePair.Value);
					resultDictionary.Add(keyValuePair.Key, stream);
				}
			}
			return resultDictionary;
		}

		private void RemoveHandlersFromActiveCall()
		{
			if (call == null)
			{
				return;
			}
			call.CallStateChanged -= Call_CallStateChanged;
		}

		private void AttachHandlersToActiveCall()
		{
			if (call == null)
			{
				return;
			}
			call.CallStateChanged += Call_CallStateChanged;
		}

		private void CallStateStreamChanger(IDictionary<CallState, WaveFileReader> tones, IOzPhoneCall call, CallState state)
		{
			// A state with no sound keeps playback stopped, since callers stop it first.
			if (!tones.ContainsKey(state))
			{
				return;
			}
			var localStream = tones[state];
			SetPlaybackWaveStream(localStream);
			// looping state until state changes
			Loop = true;
			Start();
		}

		/// <summary>
		/// Playback always stops first, so a state without a mapped sound is silent.
		/// </summary>
		private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
		{
			lock (lockObj)
			{
				Stop();
				// Once the call ends, the handler is removed but the call field stays set.
				if (e.State.IsCallEnded())
				{
					RemoveHandlersFromActiveCall();
					return;
				}
				// Incoming and outgoing calls use separate maps, chosen by the call's direction.
				CallStateStreamChanger(call.IsIncoming ? incomingCallStateStreams : outgoingCallStateStreams, call, e.State);
			}
		}

		///<summary>Dispose the current instance.</summary>
		protected override void Dispose(bool disposing)
		{
			Stop();
			RemoveHandlersFromActiveCall();
			base.Dispose(disposing);
		}

		//Inherited from the IPhoneCallAttachable interface
		///<summary>Attaches the PhoneCallStateWavePlayer to the active phone caLL.</summary>
		///<param name="call">The active phone call.</param>
		public void AttachToCall(IOzPhoneCall call)
		{
			lock (lockObj)
			{
				Call = call;
			}
		}

		///<summary>Detaches the PhoneCallStateWavePlayer from the current phone call.</summary>
		public void Detach()
		{
			lock (lockObj)
			{
				Call = null;
			}
		}
	}
}
