/*
 * Forwards video frames from any video source into an attached phone call, and keeps the set of
 * frame formats it accepts in line with what the call's media negotiation allows. AttachToCall
 * drops any earlier call, subscribes to the new call's state, channel-config, media-description
 * and sent-quality events, then rebuilds the accepted formats. The three media events rebuild the
 * formats through UpdateSupportedVideoTypes, which picks fixed-resolution, source-based or
 * fmtp-derived formats from the video channel config, while a state change that ends the call
 * detaches. OnDataReceived passes frames on only while a call is attached and exchanging media,
 * and Sync guards the Call reference across these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
	///<summary>The PhoneCrllVideoSender receves video data and sends it over the phone call. The PhoneCallVideoSender can receive video data 
	///from video recording devices, or also from the PhoneCallVideoReceiver.</summary>
	public class PhoneCallVideoSender : VideoReceiver, IPhoneCallAttachable
	{
		private ILog _logger;

		/// <summary>
		/// Set only in AttachToCall and cleared only in Detach, both under Sync; while it is null,
		/// incoming frames are dropped.
		/// </summary>
		protected IOzPhoneCall Call { get; private set; }
		protected object Sync { get; private set; }

		///<summary>Creates a new instance of the PhoneCallVideoSender class.</summary>
		///
		public PhoneCallVideoSender()
		{
			Sync = new object();
			_logger = LogManager.GetLogger(String.Format("Media.PhoneCallVideoSender.{0}", ID));
			LogManager.LogWithCode(_logger, VoIPLogCode.ClassCreated);
		}

		protected override void Dispose(bool disposing)
		{
			Detach();
			LogManager.LogWithCode(_logger, VoIPLogCode.ClassDisposed);
			base.Dispose(disposing);
		}

		///<summary>Attaches the PhoneCallVideoSender to the active phone caLL.</summary>
		///<param name="call">The active phone call.</param>
		public void AttachToCall(IOzPhoneCall call)
		{
			if (call == null)
			{
				return;
			}

			lock (Sync)
			{
				// Detaching first removes the handlers of any previously attached call before the
				// new call's handlers are added; C# locks are re-entrant, so the nested lock on
				// Sync inside Detach does not deadlock.
				Detach();
				Call = call;
				SubscribeToCallEvents(call);
				LogManager.LogWithCode(_logger, VoIPLogCode.AttachedToCall, call.CallID);
				UpdateSupportedVideoTypes();
				// If the call has already ended when it is attached, the sender detaches again at
				// once.
				CheckCallState(call.CallState);
			}
		}

		///<summary>Detaches the PhoneCallVideoSender from the current phone call.</summary>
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
				SetReceiveFormats();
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
			call.Media.SentVideoQualityChanged += Call_SentVideoQualityChanged;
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
			call.Media.SentVideoQualityChanged -= Call_SentVideoQualityChanged;
		}

		private void Call_ChannelConfigChanged(object sender, MediaChannelConfig e)
		{
			// Unlike the other media handlers, this one uses the config carried by the event
			// instead of reading it back from the call.
			UpdateSupportedVideoTypes(e);
		}

		private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
		{
			CheckCallState(e.State);
		}

		private void Call_MediaDescriptionChanged(object sender, MediaDescriptionChangeEventArgs e)
		{
			lock (Sync)
			{
				UpdateSupportedVideoTypes();
			}
		}

		private void Call_SentVideoQualityChanged(object sender, VoIPEventArgs<VideoQuality> e)
		{
			UpdateSupportedVideoTypes();
		}

		private void CheckCallState(CallState callState)
		{
			if (callState.IsCallEnded())
			{
				Detach();
			}
		}

		private void UpdateSupportedVideoTypes()
		{
			if (Call == null)
			{
				return;
			}

			var channelConfig = Call.Media.GetChannelConfig(CodecMediaType.Video);

			// A call with no video channel config is treated as having a default config, so the
			// branch choice below still runs.
			if (channelConfig == null)
			{
				channelConfig = new MediaChannelConfig();
			}

			UpdateSupportedVideoTypes(channelConfig);
		}

		private void UpdateSupportedVideoTypes(MediaChannelConfig e)
		{
			var codecs = Call.Media.GetSupportedCodecs().Where(item => item.MediaType == MediaType.Video).ToArray();
			var videoFormats = new List<VideoFormat>();

			// A Fixed mode whose resolution is null matches neither of the first two branches and
			// falls through to the fmtp-derived formats.
			if (e.SentVideoResolutionMode == SentVideoResolutionMode.Fixed && e.SentVideoResolution != null)
			{
				foreach (var codec in codecs)
				{
					videoFormats.Add(new VideoFormat(codec.CodecType.ToVideoType(), e.SentVideoResolution, OzPixelFormat.RGB_24));
				}
			}
			else if (e.SentVideoResolutionMode == SentVideoResolutionMode.SourceBased)
			{
				foreach (var codec in codecs)
				{
					videoFormats.Add(new VideoFormat(codec.CodecType.ToVideoType()));
				}
			}
			else
			{
				// H.263 fmtp parameters are split on spaces and H.264 parameters on semicolons; a
				// codec type the call does not offer yields null and adds nothing.
				FillH263Formats(GetFmtpParams(codecs, CodecPayloadType.H263, " "), VideoType.H263_2000, videoFormats);
				FillH263Formats(GetFmtpParams(codecs, CodecPayloadType.H263_plus, " "), VideoType.H263_plus, videoFormats);
				FillH264Formats(GetFmtpParams(codecs, CodecPayloadType.H264, ";"), videoFormats);
			}
			SetReceiveFormats(videoFormats.ToArray());
		}

		private void FillH263Formats(Dictionary<string, string> h263Params, VideoType videoType, List<VideoFormat> formats)
		{
			if (h263Params == null)
			{
				return;
			}

			// Each fmtp key naming a known picture size adds an RGB24 format at that size, so
			// "QCIF=2 CIF=1" gives 176x144 and 352x288; if no key matches, one format without a
			// resolution is added.
			int validResolutionNum = 0;

			var resolutions = new Dictionary<string, OzResolution>(){
				{ "SQCIF", new OzResolution(128,96) },
				{ "QCIF", new OzResolution(176,144) },
				{ "CIF", new OzResolution(352,288) },
				{ "CIF4", new OzResolution(704,576) },
				{ "CIF16", new OzResolution(1408,1152) }
			};

			foreach (var param in h263Params)
			{
				OzResolution resolution = null;
				if (resolutions.TryGetValue(param.Key, out resolution))
				{
					formats.Add(new VideoFormat(videoType, resolution, OzPixelFormat.RGB_24));
					validResolutionNum++;
				}
			}

			if (validResolutionNum == 0)
			{
				formats.Add(new VideoFormat(videoType));
			}
		}

		private void FillH264Formats(Dictionary<string, string> h264Params, List<VideoFormat> formats)
		{
			if (h264Params == null)
			{
				return;
			}

			var profile = H264Profile.BaseProfile;
			int level = 0;
			int maxBitrate = 0;
			int maxFrameRate = 0;
			int maxMacroblocks = 0;

			// The value must be exactly six hex digits: the first two give the profile and the
			// last two the level, so "42e01f" gives level 0x1f, which is 31; any other length
			// keeps the base profile and level 0.
			if (h264Params.ContainsKey("PROFILE-LEVEL-ID") && h264Params["PROFILE-LEVEL-ID"].Length == 6)
			{
				profile = h264Params["PROFILE-LEVEL-ID"].Substring(0, 2).FromHexProfileId();
				level = Convert.ToInt32(h264Params["PROFILE-LEVEL-ID"].Substring(4, 2), 16);
			}

			if (h264Params.ContainsKey("MAX-BR"))
			{
				// MAX-BR is taken to be in kbit/s and is multiplied by 1000 below. A non-numeric
				// value leaves it at zero.
				int.TryParse(h264Params["MAX-BR"], out maxBitrate);
			}

			if (h264Params.ContainsKey("MAX-FR"))
			{
				int.TryParse(h264Params["MAX-FR"], out maxFrameRate);
			}

			if (h264Params.ContainsKey("MAX-MBPS"))
			{
				int.TryParse(h264Params["MAX-MBPS"], out maxMacroblocks);
			}

			formats.AddRange(H264VideoFormat.GetSupportedVideoFormats(profile, level, maxBitrate * 1000, maxFrameRate, maxMacroblocks, Call.Media.SentVideoQuality));
		}

		private Dictionary<string, string> GetFmtpParams(IEnumerable<CodecDescription> codecInfos, CodecPayloadType codec, string separator)
		{
			var fmtpParams = new Dictionary<string, string>();

			foreach (var codecInfo in codecInfos)
			{
				if (codecInfo.CodecType == codec)
				{
					// Only the first codec with the matching payload type is read before
					// returning. Keys are trimmed and upper-cased, a repeated key keeps its first
					// value, and a piece that does not split into exactly two parts on '=', such
					// as "a=b=c", is skipped.
					foreach (var param in codecInfo.FMTP.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries))
					{
						var paramInfo = param.Split(new char[] { '=' });

						if (paramInfo.Length == 2)
						{
							var key = paramInfo[0].Trim().ToUpper();
							var value = paramInfo[1].Trim();

							if (!fmtpParams.ContainsKey(key))
							{
								fmtpParams.Add(key, value);
							}
						}
					}

					return fmtpParams;
				}
			}
			return null;
		}

		protected override void OnDataReceived(object sender, VideoData data)
		{
			if (data.Data == null)
			{
				return;
			}

			// Frames are dropped silently when no call is attached or the call is not in a
			// media-communication state.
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
				if (Call.Media != null)
				{
					Call.Media.SendMediaData(data);
				}
			}
		}
	}
}
