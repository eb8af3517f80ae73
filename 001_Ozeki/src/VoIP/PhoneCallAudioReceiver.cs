/*
 * Forwards the audio received on one attached phone call to whatever this AudioSender is connected
 * to. AttachToCall swaps in a new call, subscribes to its state and media events, and works out
 * the PCM format from the call's negotiated codec. Detach unsubscribes, and it runs again when the
 * call ends or the object is disposed. Audio packets flow from the call's MediaDataReceived event
 * through DataReceivedFromCall into SendMediaData.
 */
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	public class PhoneCallAudioReceiver : AudioSender, IPhoneCallAttachable
	{
		private IOzPhoneCall _call;
		private readonly object _lockObj;
		private ILog _logger;
		private AudioFormat _format;

		/// <summary>
		/// Reaches the underlying LocalCall through at most two wrappers, ProtectedPhoneCall and
		/// then LocalCallWrapper. It builds a 16-bit signed PCM format from the selected codec's
		/// rate, channels and packetization time. If any link is missing or anything throws, it
		/// returns the default AudioFormat.
		/// </summary>
		private AudioFormat CheckSenderFormat()
		{
			try {
				LocalCall call = null;

				if (_call == null) {
					return new AudioFormat();
				}

				if (_call is LocalCall) {
					call = _call as LocalCall;
				} else if (_call is ProtectedPhoneCall && _call != null) {
					var innerCall = ((ProtectedPhoneCall) _call).InnerCall;
					if (innerCall is LocalCall) {
						call = innerCall as LocalCall;
					} else if (innerCall is LocalCallWrapper && innerCall != null) {
						call = ((LocalCallWrapper) innerCall).InnerCall as LocalCall;
					}
				}

				if (call != null)
				{
					var session = call.MediaSession as MediaSession;
					if (session != null && session.AudioChannel != null && session.AudioChannel != null && session.AudioChannel.CodecConfig != null && session.AudioChannel.CodecConfig.SelectedCodec != null) {
						var selectedCodec = session.AudioChannel.CodecConfig.SelectedCodec;

						var sampleRateHz = selectedCodec.SampleRate;
                        // G722 is given 16000 Hz whatever rate the codec reports, so a G722 call
                        // always yields a 16 kHz format.
                        if (selectedCodec.CodecType == CodecPayloadType.G722) {
                            sampleRateHz = 16000;
                        }
        				return new AudioFormat(sampleRateHz, selectedCodec.Channels, 16, selectedCodec.PacketizationTime, AudioType.PCM_Signed);
					}
				}
			} catch {
			}

			return new AudioFormat();
		}

		public PhoneCallAudioReceiver()
		{
			_lockObj = new object();
            _logger = LogManager.GetLogger(string.Format("Media.PhoneCallAudioReceiver.{0}", ID));
			LogManager.LogWithCode(_logger, 56000);
		}

		protected override void Dispose(bool disposing) {
			Detach();
            LogManager.LogWithCode(_logger, 56002);
			base.Dispose(disposing);
		}


		public void AttachToCall(IOzPhoneCall call)
		{
			lock (_lockObj)
			{
				if (call == null) {
					return;
				}
				lock (_lockObj) {
					// Releases any previous call first, so only one call's events feed this
					// receiver. _call must be set before CheckSenderFormat runs, because that
					// method reads it.
					Detach();
					_call = call;
					SubscribeToCallEvents(call);
					LogManager.LogWithCode(_logger, 56008, call.CallID);
					_format = CheckSenderFormat();
					// This check comes after subscribing, so a call that has already ended is
					// detached again at once.
					CheckCallState(call.CallState);
				}
			}
		}

		public void Detach() {
			lock (_lockObj) {
				if (_call == null)
					return;

				UnsubscribeFromCallEvents(_call);
				// _format is not cleared here, so GetAudioFormat keeps reporting the last call's
				// format after detaching.
				_call = null;

				LogManager.LogWithCode(_logger, 56009);
			}
		}

		private void SubscribeToCallEvents(IOzPhoneCall call) {
			if (call == null) {
				return;
			}
			call.CallStateChanged += Call_CallStateChanged;
			call.Media.MediaDataReceived += Call_MediaDataReceived;
		}

		private void UnsubscribeFromCallEvents(IOzPhoneCall call) {
			if (call == null) {
				return;
			}
			call.CallStateChanged -= Call_CallStateChanged;
			call.Media.MediaDataReceived -= Call_MediaDataReceived;
		}

		private void Call_CallStateChanged(object sender, CallStateChangedArgs e) {
			CheckCallState(e.State);
		}

		private void Call_MediaDataReceived(object sender, MediaData e) {
			DataReceivedFromCall(e);
		}

		private void CheckCallState(CallState state) {
			if (state.IsCallEnded()) {
				Detach();
			}
		}

		/// <summary>
		/// Media that is not audio, or is not an AudioData instance, is dropped silently.
		/// Subclasses can override this to change what gets forwarded.
		/// </summary>
		public virtual void DataReceivedFromCall(MediaData mediaData) {
			if (mediaData.MediaType != MediaType.Audio) {
				return;
			}
			var audioData = mediaData as AudioData;
			if (audioData == null) {
				return;
			}
			SendMediaData(audioData);
		}

		public override AudioFormat GetAudioFormat()
		{
			lock (_lockObj) {
				// Before the first attach, _format is null and a default AudioFormat is returned.
				return _format ?? new AudioFormat();
			}
		}

	}
}
