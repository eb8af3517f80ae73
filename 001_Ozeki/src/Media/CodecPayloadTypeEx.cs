/*
 * Converts between codec names, CodecPayloadType, AudioType and VideoType. Name lookup ignores
 * case and falls back to Dynamic. The audio conversions keep the numeric value whenever the target
 * enum defines it, and only otherwise fall back to explicit cases.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media
{
    public static class CodecPayloadTypeEx
    {
        /// <summary>
        /// Only the four video types return false, so Dynamic, telephone_event and any other value
        /// count as audio.
        /// </summary>
        public static bool IsAudioCodec(this CodecPayloadType payloadType)
        {
            switch (payloadType)
            {
                case CodecPayloadType.H263:
                case CodecPayloadType.MPEG4:
                case CodecPayloadType.H264:
                case CodecPayloadType.H263_plus:
                    return false;
                default:
                    return true;
            }
        }
        
        public static CodecPayloadType FromCodecName(string codecName, int sampleRate)
        {
            // Upper-casing makes "pcmu" and "PCMU" equivalent; a null name throws here.
            switch (codecName.ToUpper())
            {
                case "PCMU":
                    return CodecPayloadType.PCMU;
                case "PCMA":
                    return CodecPayloadType.PCMA;
                case "G722":
                    return CodecPayloadType.G722;
                case "G723":
                    return CodecPayloadType.G723;
                case "G726-16":
                    return CodecPayloadType.G726_16;
                case "G726-24":
                    return CodecPayloadType.G726_24;
                case "G726-32":
                    return CodecPayloadType.G726_32;
                case "G726-40":
                    return CodecPayloadType.G726_40;
                case "G728":
                    return CodecPayloadType.G728;
                case "G729":
                    return CodecPayloadType.G729;
                case "ILBC":
                    return CodecPayloadType.iLBC;
                case "L16":
                    return CodecPayloadType.L16;
                case "SPEEX":
                    // Speex depends on the rate: 8000 gives narrowband, 16000 gives wideband, and
                    // any other rate, such as 32000, breaks out and returns Dynamic.
                    if(sampleRate == 8000)
                        return CodecPayloadType.Speex_Narrowband;
                    else if(sampleRate == 16000)
                        return CodecPayloadType.Speex_Wideband;
                    else
                        break;
                case "GSM":
                    return CodecPayloadType.GSM;
                case "OPUS":
                    return CodecPayloadType.OPUS;
                case "TELEPHONE-EVENT":
                    return CodecPayloadType.telephone_event;
                case "H263":
                    return CodecPayloadType.H263;
                case "H263-1998":
                    return CodecPayloadType.H263_plus;
                case "H264":
                    return CodecPayloadType.H264;
                // The audio names and MP4V-ES all map to the same MPEG4 value, which IsAudioCodec
                // treats as video.
                case "MPEG4-GENERIC":
                case "MPEG4-AAC":
                    return CodecPayloadType.MPEG4;
                case "MP4V-ES":
                    return CodecPayloadType.MPEG4;
            }

            // Reached for unlisted names and for Speex at unlisted rates.
            return CodecPayloadType.Dynamic;
        }

        public static VideoType ToVideoType(this CodecPayloadType type)
        {
            switch (type)
            {
                case CodecPayloadType.H264:
                    return VideoType.H264;
                case CodecPayloadType.H263:
                    return VideoType.H263;
                case CodecPayloadType.H263_plus:
                    return VideoType.H263_Plus;
                case CodecPayloadType.MPEG4:
                    return VideoType.MPEG4;
                default:
                    return VideoType.Invalid;
            }
        }

        public static AudioType ToAudioType(this CodecPayloadType type)
        {
            // When the integer value of type is also a defined AudioType, the number is kept as it
            // is.
            if (Enum.IsDefined(typeof(AudioType), (int) type))
                return (AudioType) type;
            else
            {
                switch (type)
                {
                    // These cases are reached only when the number is not an AudioType member:
                    // L16_44_2 becomes L16_LE_multi and L16_44_1 becomes L16_LE_mono.
                    case CodecPayloadType.L16_44_2:
                        return AudioType.L16_LE_multi;
                    case CodecPayloadType.L16_44_1:
                        return AudioType.L16_LE_mono;
                    default:
                        return AudioType.Invalid;
                }
            }
        }

        /// <summary>
        /// The inverse of ToVideoType for the four video types; Invalid and any other value give
        /// Dynamic.
        /// </summary>
        public static CodecPayloadType ToCodecPayloadType(this VideoType videoType)
        {
            switch (videoType)
            {
                case VideoType.H263:
                    return CodecPayloadType.H263;
                case VideoType.H263_Plus:
                    return CodecPayloadType.H263_plus;
                case VideoType.H264:
                    return CodecPayloadType.H264;
                case VideoType.MPEG4:
                    return CodecPayloadType.MPEG4;
                default:
                    return CodecPayloadType.Dynamic;
            }
        }

        public static CodecPayloadType ToCodecPayloadType(this AudioType audioType)
        {
            // Uses the same numeric rule as ToAudioType but has no special cases, so converting to
            // AudioType and back need not return an L16_44 value.
            if (Enum.IsDefined(typeof (CodecPayloadType), (int) audioType))
                return (CodecPayloadType) audioType;
            else
                return CodecPayloadType.Dynamic;
        }
    }
}
