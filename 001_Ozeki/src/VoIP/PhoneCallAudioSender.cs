using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	///<summary>The {cref:PhoneCallAudioSender) receives audio data from the audio capture device 
	///or any other audio sender and sends it over a VoIP phone call.</summary>
	public class PhoneCallAudioSender : AudioReceiver, IPhoneCallAttachable
	{
		/// <summary>
		/// Audio types this sender accepts; only read when the format list is logged.
		/// </summary>
		private List<AudioType> _receiveAudioTypes;
		private ILog _logger;

		protected IOzPhoneCall Call { get; private set; }
		protected object Sync { get; private set; }

		///<summary>Creates a new isntance of the PhoneCallAudioSender class.</summary>
		public PhoneCallAudioSender()
		{
			Sync = new object();
			_receiveAudioTypes = new List<AudioType>();
			_logger = LogManager.GetLogger(String.Format("Media.PhoneCallAudioSender.{0}", ID));
			LogManager.LogWithCode(_logger, VoIPLogCode.ClassCreated);
			SetReceiveFormats();
		}

		/// <summary>
		/// Audio reaches the call only while a call is attached and its state allows media
		/// communication; otherwise it is dropped.
		/// </summary>
		protected override void OnDataReceived(object sender, AudioData data)
		{
			if (data.Data == null)
			{
				return;
			}

			// Holding Sync keeps Detach from clearing Call between the checks and the send.
			lock (Sync)
			{
				if (Call == null)
				{
					return;
				}
				if (!Call.CallState.IsMediaCommunication())
				{
					return;
				}
				// The override hook runs inside the lock, so a slow override delays Detach and
				// attach.
				data = AudioDataReceived(data);
				if (Call.Media != null) Call.Media.SendMediaData(data);
			}
		}


		///<summary>This method is called when a new audio data has arrived from the audio sender.
		///The base class implementation does nothing, so you should override it if you want to
		///process the audio data before it is sent out to the caller.</summary>
		///<param name="data">The received audio data.</param>
		public virtual AudioData AudioDataReceived(AudioData data)
		{
			return data;
		}

		protected override void Dispose(bool disposing)
		{
			Detach();
			LogManager.LogWithCode(_logger, VoIPLogCode.ClassDisposed);
			base.Dispose(disposing);
		}

		///<summary>Attaches the PhoneCallAudioSender to the active phone caLL.</summary>
		///<param name="call">The active phone call.</param>
		public void AttachToCall(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			lock (Sync)
			{
				// Detaching first drops the handlers of any earlier call, so one sender never
				// listens to two calls.
				Detach();
				Call = call;
				SubscribeToCallEvents(call); ;
				LogManager.LogWithCode(_logger, VoIPLogCode.AttachedToCall, call.CallID);
				// The receive formats are set before the state check, so a call that has already
				// ended detaches at once.
				UpdateAudioFormat();
				CheckCallState(call.CallState);
			}
		}

		///<summary>Detaches the PhoneCallAudioSender from the current phone call.</summary>
		public void Detach()
		{
			lock (Sync)
			{
				if (Call == null)
				{
					return;
				}

				UnsubscribeFromCallEvents(Call);
				Call = null;
				LogManager.LogWithCode(_logger, VoIPLogCode.Detached);
			}
		}

		private void SubscribeToCallEvents(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			call.CallStateChanged += Call_CallStateChanged;
			call.Media.ChannelConfigChanged += Call_ChannelConfigChanged;
			call.Media.MediaDescriptionChanged += Call_MediaDescriptionChanged;
		}

		private void UnsubscribeFromCallEvents(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			call.CallStateChanged -= Call_CallStateChanged;
			call.Media.ChannelConfigChanged -= Call_ChannelConfigChanged;
			call.Media.MediaDescriptionChanged -= Call_MediaDescriptionChanged;
		}

		private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
		{
			CheckCallState(e.State);
		}

		private void Call_ChannelConfigChanged(object sender, MediaChannelConfig e)
		{
			lock (Sync)
			{
				if (Call == null)
				{
					return;
				}
				UpdateAudioFormat();
			}
		}

		private void Call_MediaDescriptionChanged(object sender, MediaDescriptionChangeEventArgs e)
		{
			lock (Sync)
			{
				UpdateAudioFormat();
			}
		}

		private void CheckCallState(CallState state)
		{
			if (state.IsCallEnded())
			{
				Detach();
			}
		}

		private void UpdateAudioFormat()
		{
			// Every supported audio codec becomes a 16-bit format with the codec's own rate,
			// channels and packet time.
			var codecs = Call.Media.GetSupportedCodecs().Where(item => item.MediaType == MediaType.Audio);
			var audioFormats = new List<AudioFormat>();

			foreach (var codec in codecs)
			{
				AudioType audioType = codec.Name.FromCodecName(codec.SampleRate);
				audioFormats.Add(new AudioFormat(codec.SampleRate, codec.Channels, 16, codec.PacketizationTime, audioType));
			}

			audioFormats = PayloadTypeSort(audioFormats);

			SetReceiveFormats(audioFormats.ToArray());
		}

		/// <summary>
		/// Moves formats whose codec type is in the channel's preferred payload list to the front,
		/// in preference order.
		/// </summary>
		private List<AudioFormat> PayloadTypeSort(List<AudioFormat> audioFormats)
		{
			var channelConfig = Call.Media.GetChannelConfig(CodecMediaType.Audio);
			if (channelConfig == null)
			{
				return audioFormats;
			}

			var codecPayloadTypes = channelConfig.PreferredPayloadTypes;
			var preferredAudioTypes = new List<AudioType>();

			foreach (var preferredPayloadTypes in codecPayloadTypes)
			{
				preferredAudioTypes.Add(preferredPayloadTypes.ToAudioType());
			}

			// Walking the preferences from last to first and inserting each match at index 0
			// leaves the first preference at the head. For preferences [A, B] and formats [C, B,
			// A], the result is [A, B, C].
			for (int j = preferredAudioTypes.Count - 1; j >= 0; j--)
			{
				// Iterating a copy lets the loop remove from and insert into the list itself.
				foreach (var audioFormat in audioFormats.ToList())
				{
					if (preferredAudioTypes[j] == audioFormat.AudioCodecType)
					{
						audioFormats.Remove(audioFormat);
						audioFormats.Insert(0, audioFormat);
					}
				}
			}
			return audioFormats;
		}

		private void LogFormatsChanged()
		{
			var formatString = String.Join(",", _receiveAudioTypes.Select(s => s.ToString()).ToArray());
			LogManager.LogWithCode(_logger, VoIPLogCode.MediaReceiverFormatsChanged, formatString);
		}
	}
}
