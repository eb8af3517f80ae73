using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	///<summary>Receives video data from an IP phone call and sends the video data to the device that is connected to the lping (you can use 
	///PhoneCallVideoSender to sedn video to the phone call and a VideoChannel to receive th video data and display it for example).</summary>
	public class PhoneCallVideoReceiver : VideoSender, IPhoneCallAttachable
	{
		/// <summary>
		/// The call whose video is forwarded; null while detached.
		/// </summary>
		private IOzPhoneCall _call;
		private readonly object _lockObj;
		/// <summary>
		/// Video types the call supports; only written and logged here.
		/// </summary>
		private List<VideoType> _supportedVideoTypes;
		private ILog _logger;

		///<summary>Creates a new instance of the PhoneCallVideoReceiver class.</summary>
		///
		public PhoneCallVideoReceiver()
		{
			_lockObj = new object();
			_supportedVideoTypes = new List<VideoType>();
			_logger = LogManager.GetLogger(String.Format("Media.PhoneCallVideoReceiver.{0}", ID));
			LogManager.LogWithCode(_logger, VoIPLogCode.ClassCreated);
		}

		protected override void Dispose(bool disposing)
		{
			Detach();
			LogManager.LogWithCode(_logger, VoIPLogCode.ClassDisposed);
			base.Dispose(disposing);
		}

		///<summary>Attaches the PhoneCallVideoReceiver to the active phone caLL.</summary>
		///<param name="call">The active phone call.</param>
		public void AttachToCall(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			lock (_lockObj)
			{
				// Detaching first drops any earlier call's handlers, so video from two calls is
				// never mixed.
				Detach();
				_call = call;
				SubscribeToCallEvents(call);
				LogManager.LogWithCode(_logger, VoIPLogCode.AttachedToCall, call.CallID);
				UpdateSupportedVideoTypes();
				// A call that has already ended detaches at once.
				CheckCallState(call.CallState);
			}
		}

		///<summary>Detaches the PhoneCallVideoReceiver from the current phone call.</summary>
		public void Detach()
		{
			lock (_lockObj)
			{
				if (_call == null)
				{
					return;
				}

				UnsubscribeFromCallEvents(_call);
				_call = null;
				LogManager.LogWithCode(_logger, VoIPLogCode.Detached);
			}
		}

		private void SubscribeToCallEvents(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			call.Media.ChannelConfigChanged += Media_ChannelConfigChanged;
			call.CallStateChanged += Call_CallStateChanged;
			// Received media from the call arrives through this event and is filtered down to
			// video.
			call.Media.MediaDataReceived += Call_MediaDataReceived;
			call.Media.MediaDescriptionChanged += Call_MediaDescriptionChanged;
		}

		private void Media_ChannelConfigChanged(object sender, MediaChannelConfig e)
		{
			UpdateSupportedVideoTypes();
		}

		private void UnsubscribeFromCallEvents(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			call.Media.ChannelConfigChanged -= Media_ChannelConfigChanged;
			call.CallStateChanged -= Call_CallStateChanged;
			call.Media.MediaDataReceived -= Call_MediaDataReceived;
			call.Media.MediaDescriptionChanged -= Call_MediaDescriptionChanged;
		}

		private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
		{
			CheckCallState(e.State);
		}

		private void Call_MediaDataReceived(object sender, MediaData e)
		{
			DataReceivedFromCall(e);
		}

		private void Call_MediaDescriptionChanged(object sender, MediaDescriptionChangeEventArgs e)
		{
			lock (_lockObj)
			{
				UpdateSupportedVideoTypes();
			}
		}

		private void CheckCallState(CallState state)
		{
			if (state.IsCallEnded())
			{
				Detach();
			}
		}

		/// <summary>
		/// Only video data is passed on to connected receivers; other media types are ignored.
		/// </summary>
		private void DataReceivedFromCall(MediaData mediaData)
		{
			if (mediaData.MediaType != MediaType.Video)
			{
				return;
			}

			// A media item can be marked as video and still not be VideoData; such an item is
			// dropped.
			var data = mediaData as VideoData;

			if (data == null)
			{
				return;
			}

			SendMediaData(data);
		}

		private void UpdateSupportedVideoTypes()
		{
			if (_call == null)
			{
				return;
			}
			var codecInfos = _call.Media.GetSupportedCodecs();
			_supportedVideoTypes = MediaTypeHelper.GetSupportedVideoTypes(codecInfos);
			var formatString = String.Join(",", _supportedVideoTypes.Select(s => s.ToString()).ToArray());
			LogManager.LogWithCode(_logger, VoIPLogCode.MediaReceiverFormatsChanged, formatString);
		}
	}
}
