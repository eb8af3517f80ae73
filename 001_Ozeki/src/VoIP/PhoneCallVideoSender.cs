/*
 * Takes the video frames it receives as a VideoReceiver and sends them through the media of one
 * attached phone call. While attached, it subscribes to the call's state, channel-config,
 * media-description and sent-quality events. Each of these recomputes the accepted video formats
 * from the call's channel config and the FMTP parameters of its video codecs. AttachToCall
 * replaces any earlier call, and Detach or an ended call state releases it. Frames are dropped
 * whenever no call is attached or the call is not in a media-communication state.
 */
using Ozeki.Media;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ozeki.VoIP;

public class PhoneCallVideoSender : VideoReceiver, IPhoneCallAttachable
{
    private Common.ILog _logger;

    /// <summary>
    /// The attached call, or null; replaced only under Sync.
    /// </summary>
    protected IOzPhoneCall? Call { get; private set; }

    /// <summary>
    /// Lock shared by attach, detach, format updates from the config and description events, and
    /// frame sending.
    /// </summary>
    protected object Sync { get; private set; }

    public PhoneCallVideoSender()
    {
        Sync = new object();
        _logger = Common.LogManager.GetLogger($"Media.PhoneCallVideoSender.{ID}");
        Common.LogManager.LogWithCode(_logger, 56000);
    }

    protected override void Dispose(bool disposing)
    {
        // Unsubscribing before base disposal stops call events from reaching a disposed object.
        Detach();
        Common.LogManager.LogWithCode(_logger, 56002);
        base.Dispose(disposing);
    }

    public void AttachToCall(IOzPhoneCall call)
    {
        if (call == null)
        {
            return;
        }

        lock (Sync)
        {
            // Releases any earlier call first so that only one call's events drive this sender;
            // the nested lock inside Detach is reentrant.
            Detach();
            Call = call;
            SubscribeToCallEvents(call);
            Common.LogManager.LogWithCode(_logger, 56008, call.CallID);
            UpdateSupportedVideoTypes();
            // A call that has already ended is detached at once, since no later state event would
            // do it.
            CheckCallState(call.CallState);
        }
    }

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
            // With no call attached, the accepted formats are reset through the parameterless
            // SetReceiveFormats.
            SetReceiveFormats();
            Common.LogManager.LogWithCode(_logger, 56009);
        }
    }

    private void SubscribeToCallEvents(IOzPhoneCall call)
    {
        if (call == null)
        {
            return;
        }

        // Each subscription here has a matching removal in UnsubscribeFromCallEvents; the two
        // lists must stay in step, or a detached sender keeps reacting to the call.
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

    private void Call_ChannelConfigChanged(object? sender, MediaChannelConfig e)
    {
        lock (Sync)
        {
            if (Call == null)
            {
                return;
            }

            // Uses the config carried by the event rather than reading it back from the call.
            UpdateSupportedVideoTypes(e);
        }
    }

    private void Call_CallStateChanged(object? sender, CallStateChangedArgs e)
    {
        CheckCallState(e.State);
    }

    private void Call_MediaDescriptionChanged(object? sender, MediaDescriptionChangeEventArgs e)
    {
        lock (Sync)
        {
            UpdateSupportedVideoTypes();
        }
    }

    private void Call_SentVideoQualityChanged(object? sender, VoIPEventArgs<VideoQuality> e)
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

        // A missing video config falls back to a default MediaChannelConfig, which then goes
        // through the same mode checks.
        var config = Call.Media.GetChannelConfig(CodecMediaType.Video);
        if (config == null)
        {
            config = new MediaChannelConfig();
        }

        UpdateSupportedVideoTypes(config);
    }

    private void UpdateSupportedVideoTypes(MediaChannelConfig e)
    {
        var codecInfos = Call.Media.GetSupportedCodecs().Where(item => item.MediaType == MediaType.Video).ToArray();
        var formats = new List<VideoFormat>();
        // Fixed mode with a set resolution gives one I420 format per video codec at that
        // resolution; Fixed mode without a resolution falls through to the FMTP path below.
        if (e.SentVideoResolutionMode == SentVideoResolutionMode.Fixed && e.SentVideoResolution != null)
        {
            foreach (var codecInfo in codecInfos)
            {
                formats.Add(new VideoFormat(codecInfo.CodecType.ToVideoType(), e.SentVideoResolution, OzPixelFormat.I420));
            }

            SetReceiveFormats(formats.ToArray());
            return;
        }

        // SourceBased gives one format per video codec, with no resolution or pixel format.
        if (e.SentVideoResolutionMode == SentVideoResolutionMode.SourceBased)
        {
            foreach (var codecInfo in codecInfos)
            {
                formats.Add(new VideoFormat(codecInfo.CodecType.ToVideoType()));
            }

            SetReceiveFormats(formats.ToArray());
            return;
        }

        // H.263 FMTP parameters are split on spaces and H.264 parameters on semicolons; a codec
        // the call does not offer yields null and adds no formats.
        var h263Params = GetFmtpParams(codecInfos, CodecPayloadType.H263, " ");
        FillH263Formats(h263Params, VideoType.H263, formats);

        var h263PlusParams = GetFmtpParams(codecInfos, CodecPayloadType.H263_plus, " ");
        FillH263Formats(h263PlusParams, VideoType.H263_PLUS, formats);

        var h264Params = GetFmtpParams(codecInfos, CodecPayloadType.H264, ";");
        FillH264Formats(h264Params, formats);

        SetReceiveFormats(formats.ToArray());
    }

    private void FillH263Formats(Dictionary<string, string> h263Params, VideoType videoType, List<VideoFormat> formats)
    {
        if (h263Params == null)
        {
            return;
        }

        // Only parameter names matter and values are ignored: FMTP "CIF=1 QCIF=2" adds 352x288 and
        // 176x144 I420 formats, and names outside this table are skipped.
        int found = 0;
        Dictionary<string, OzResolution> resolutions = new Dictionary<string, OzResolution>
            {
                { "SQCIF", new OzResolution(128, 96) },
                { "QCIF", new OzResolution(176, 144) },
                { "CIF", new OzResolution(352, 288) },
                { "CIF4", new OzResolution(704, 576) },
                { "CIF16", new OzResolution(1408, 1152) }
            };
        foreach (var codeInfo in h263Params)
        {
            if (resolutions.TryGetValue(codeInfo.Key, out OzResolution? resolution))
            {
                formats.Add(new VideoFormat(videoType, resolution, OzPixelFormat.I420));
                found++;
            }
        }

        // If no name matched, one format without a resolution is added so the codec is still
        // accepted.
        if (found == 0)
        {
            formats.Add(new VideoFormat(videoType));
        }
    }

    /// <summary>
    /// PROFILE-LEVEL-ID must be exactly six hex characters. The first two select the profile, the
    /// middle two are skipped, and the last two are the level. For example, "42e01f" gives profile
    /// "42" and level 0x1f = 31. Any other length keeps Baseline with level 0. MAX-BR is multiplied
    /// by 1000, so 2000 becomes 2000000. A non-numeric MAX-BR, MAX-FR or MAX-MBPS value is read as
    /// 0; non-hex profile or level digits make Convert.ToInt32 throw FormatException.
    /// </summary>
    private void FillH264Formats(Dictionary<string, string> h264Params, List<VideoFormat> formats)
    {
        if (h264Params == null)
        {
            return;
        }

        H264Profile profile = H264Profile.Baseline;
        int level = 0;
        int maxBr = 0;
        int maxFr = 0;
        int maxMbps = 0;
        if (h264Params.ContainsKey("PROFILE-LEVEL-ID"))
        {
            if (h264Params["PROFILE-LEVEL-ID"].Length == 6)
            {
                profile = H264ProfileEx.FromHexProfileId(h264Params["PROFILE-LEVEL-ID"].Substring(0, 2));
                level = Convert.ToInt32(h264Params["PROFILE-LEVEL-ID"].Substring(4, 2), 16);
            }
        }

        if (h264Params.ContainsKey("MAX-BR"))
        {
            int.TryParse(h264Params["MAX-BR"], out maxBr);
        }

        if(h264Params.ContainsKey("MAX-FR"))
        {
            int.TryParse(h264Params["MAX-FR"], out maxFr);
        }

        if(h264Params.ContainsKey("MAX-MBPS"))
        {
            int.TryParse(h264Params["MAX-MBPS"], out maxMbps);
        }

        formats.AddRange(H264VideoFormat.GetSupportedVideoFormats(profile, level, maxBr * 1000, maxFr, maxMbps, Call.Media.SentVideoQuality));
    }

    private Dictionary<string, string>? GetFmtpParams(IEnumerable<CodecDescription> codecInfos, CodecPayloadType codec, string separator)
    {
        // Only the first codec of the requested type is parsed. Names are trimmed and upper-cased,
        // and values are trimmed. A piece without exactly one '=' is skipped, and the first value
        // for a repeated name wins. Splitting "profile-level-id=42e01f; max-br=2000" on ';' gives
        // PROFILE-LEVEL-ID=42e01f and MAX-BR=2000.
        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (var item in codecInfos)
        {
            if (item.CodecType == codec)
            {
                string[] parameters = item.FMTP.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var param in parameters)
                {
                    string[] nameValue = param.Split('=');
                    if (nameValue.Length == 2)
                    {
                        string key = nameValue[0].Trim().ToUpper();
                        string value = nameValue[1].Trim();
                        if (result.ContainsKey(key) == false)
                        {
                            result.Add(key, value);
                        }
                    }
                }

                return result;
            }
        }

        // Null, not an empty dictionary, tells the Fill methods that the codec is absent.
        return null;
    }

    protected override void OnDataReceived(object? sender, VideoData? data)
    {
        if (data.Data == null)
        {
            return;
        }

        // The checks and the send share one lock, so Detach cannot clear the call between them.
        lock (Sync)
        {
            if (Call == null)
            {
                return;
            }

            // Frames arriving before media is flowing or after it stops are dropped rather than
            // queued.
            if (Call.CallState.IsMediaCommunication() == false)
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
