/*
 * Turns a parsed attribute name and value into an SDPAttribute. Known names get a specialised
 * subclass, and any other name gets a plain Extension attribute. CreateSDPAttribute dispatches on
 * the lowercased name to the Create methods, which parse the value and throw SemanticalException
 * when they cannot accept it. ICE names are handed to SDPICEAttributeFactory. The Create methods
 * also serve direct callers, such as CreateCommunicationMode for the four direction flags.
 */
namespace Ozeki.Media
{
    using System;
    using Ozeki.Common;

    internal static class SDPAttributeFactory
    {
        public static SDPAttribute CreateSDPAttribute(string name, string val)
        {
            // Names are matched case-insensitively, and a null name throws here. The value is
            // passed on as given, and the flag attributes ignore it.
            name = name.ToLower();
            if (name.Equals("cat"))
            {
                return CreateCategory(val);
            }
            else if (name.Equals("keywds"))
            {
                return CreateKeywords(val);
            }
            else if (name.Equals("tool"))
            {
                return CreateTool(val);
            }
            else if (name.Equals("ptime"))
            {
                return CreatePTime(val);
            }
            else if (name.Equals("maxptime"))
            {
                return CreateMaxPTime(val);
            }
            else if (name.Equals("rtpmap"))
            {
                return CreateRtpmap(val);
            }
            else if (name.Equals("recvonly"))
            {
                return CreateRecvOnly();
            }
            else if (name.Equals("sendrecv"))
            {
                return CreateSendRecv();
            }
            else if (name.Equals("sendonly"))
            {
                return CreateSendOnly();
            }
            else if (name.Equals("inactive"))
            {
                return CreateInactive();
            }
            else if (name.Equals("orient"))
            {
                return CreateOrient(val);
            }
            else if (name.Equals("type"))
            {
                return CreateType(val);
            }
            else if (name.Equals("charset"))
            {
                return CreateCharset(val);
            }
            else if (name.Equals("sdplang"))
            {
                return CreateSDPLang(val);
            }
            else if (name.Equals("lang"))
            {
                return CreateLang(val);
            }
            else if (name.Equals("framerate"))
            {
                return CreateFrameRate(val);
            }
            else if (name.Equals("quality"))
            {
                return CreateQuality(val);
            }
            else if (name.Equals("fmtp"))
            {
                return CreateFmtp(val);
            }
            else if (name.Equals("crypto"))
            {
                return CreateCrypto(val);
            }
            else if (name.Equals("candidate"))
            {
                return SDPICEAttributeFactory.CreateCandidate(val);
            }
            else if (name.Equals("remote-candidates"))
            {
                return SDPICEAttributeFactory.CreateRemoteCandidates(val);
            }
            else if (name.Equals("ice-lite"))
            {
                return SDPICEAttributeFactory.CreateIceLite();
            }
            else if (name.Equals("ice-mismatch"))
            {
                return SDPICEAttributeFactory.CreateIceMismatch();
            }
            else if (name.Equals("ice-pwd"))
            {
                return SDPICEAttributeFactory.CreateIcePwd(val);
            }
            else if (name.Equals("ice-ufrag"))
            {
                return SDPICEAttributeFactory.CreateIceUfrag(val);
            }
            else if (name.Equals("ice-options"))
            {
                return SDPICEAttributeFactory.CreateIceOptions(val);
            }
            else
            {
                // An unmatched name such as "X-Custom" is kept as an Extension attribute under its
                // lowercased name "x-custom", with the value unchanged.
                return new SDPAttribute(SDPAttributeType.Extension, name, val);
            }
        }

        public static SDPAttribute CreateCategory(string value)
        {
            return new SDPAttribute(SDPAttributeType.Category, "cat", value);
        }

        public static SDPAttribute CreateKeywords(string value)
        {
            return new SDPAttribute(SDPAttributeType.Keywords, "keywds", value);
        }

        public static SDPAttribute CreateTool(string value)
        {
            return new SDPAttribute(SDPAttributeType.Tool, "tool", value);
        }

        public static PacketTimeAttribute CreatePTime(string value)
        {
            UInt64 time;
            // Text that does not parse as an unsigned integer, including null or "20.5", becomes
            // UInt64.MaxValue instead of throwing.
            return new PacketTimeAttribute(UInt64.TryParse(value, out time) ? time : UInt64.MaxValue);
        }

        public static MaxPacketTimeAttribute CreateMaxPTime(string value)
        {
            UInt64 maxtime;
            // Same fallback as CreatePTime: unparsable text gives UInt64.MaxValue.
            return new MaxPacketTimeAttribute(UInt64.TryParse(value, out maxtime) ? maxtime : UInt64.MaxValue);
        }

        public static RtpmapAttribute CreateRtpmap(string val)
        {
            // Splits on both spaces and slashes. "0 PCMU/8000" gives three parts, and "111
            // opus/48000/2" gives four, the last one becoming the encoding parameters. Empty
            // entries are dropped, so repeated separators do not shift the fields.
            string[] values = val.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Only 3 or 4 parts are accepted; any other count throws SemanticalException.
            if (values.Length > 4 || values.Length < 3)
            {
                throw new SemanticalException("Invalid rtpmap attribute!");
            }

            // A non-numeric or out-of-range payload type or clock rate throws FormatException or
            // OverflowException from Parse, not SemanticalException.
            UInt32 payloadType = UInt32.Parse(values[0]);
            string encodingName = values[1];
            Int32 clockRate = Int32.Parse(values[2]);
            string encodingParameters = null;
            if(values.Length > 3)
            {
                encodingParameters = values[3];
            }

            return new RtpmapAttribute(payloadType, encodingName, clockRate, encodingParameters);
        }

        public static SDPAttribute CreateRecvOnly()
        {
            return new SDPAttribute(SDPAttributeType.ReceiveOnly, "recvonly");
        }

        public static SDPAttribute CreateSendRecv()
        {
            return new SDPAttribute(SDPAttributeType.SendRecv, "sendrecv");
        }

        public static SDPAttribute CreateSendOnly()
        {
            return new SDPAttribute(SDPAttributeType.SendOnly, "sendonly");
        }

        public static SDPAttribute CreateInactive()
        {
            return new SDPAttribute(SDPAttributeType.Inactive, "inactive");
        }

        public static OrientAttribute CreateOrient(string val)
        {
            // Never fails: unknown or null text yields an attribute with Unknown orientation.
            return new OrientAttribute(MediaOrientationEx.FromString(val));
        }

        public static ConferenceTypeAttribute CreateType(string val)
        {
            MediaConferenceType? type = MediaConferenceTypeEx.FromString(val);
            // Unlike orientation, an unknown or empty conference type is rejected, and the
            // exception message includes the text.
            if (!type.HasValue)
            {
                throw new SemanticalException("Invalid media conference type (" + val + ")!");
            }

            return new ConferenceTypeAttribute(type.Value);
        }

        public static SDPAttribute CreateCharset(string val)
        {
            return new SDPAttribute(SDPAttributeType.Charset, "charset", val);
        }

        public static SDPAttribute CreateSDPLang(string val)
        {
            return new SDPAttribute(SDPAttributeType.SdpLang, "sdplang", val);
        }

        public static SDPAttribute CreateLang(string val)
        {
            return new SDPAttribute(SDPAttributeType.Lang, "lang", val);
        }

        public static FrameRateAttribute CreateFrameRate(string val)
        {
            // Stays 0 when the value has no fractional part, e.g. "30".
            UInt32 fraction = 0;

            try
            {
                // Traced: "29.97" splits into "29" and "97", giving integer 29 and fraction 97.
                // Any parts after a second dot are ignored.
                var components = val.Split(new char[] { '.' });

                UInt32 integer;
                // A failed TryParse leaves integer at 0 without an error, so "x.5" yields integer
                // 0 and fraction 5.
                UInt32.TryParse(components[0], out integer);

                if(components.Length > 1)
                {
                    // The fraction uses Parse, so a bad fraction throws and is wrapped below. A
                    // null val also ends in the catch, because Split runs inside the try.
                    fraction = UInt32.Parse(components[1]);
                }

                return new FrameRateAttribute(integer, fraction);
            }
            catch(Exception e)
            {
                throw new SemanticalException("Invalid framerate attribute!", e);
            }
        }

        public static QualityAttribute CreateQuality(string val)
        {
            try
            {
                // Parse failures, overflow and null are caught below and reported as
                // SemanticalException, without the inner exception.
                Int32 quality = Int32.Parse(val);
                // The parsed value is passed to MathHelper.Clamp with bounds 0 and 10.
                quality = MathHelper.Clamp(quality, 0, 10);

                return new QualityAttribute(quality);
            }
            catch (Exception)
            {
                throw new SemanticalException("Invalid quality argument (" + val + ")!");
            }
        }

        public static FmtpAttribute CreateFmtp(string val)
        {
            // Splits on the first space only, so the parameters keep their inner spaces: "101 0-15
            // 16" gives format "101" and parameters "0-15 16". A value with no space leaves
            // parameters empty.
            var components = val.Split(new char[] { ' ' }, 2);
            string format = components[0];
            string parameters = string.Empty;
            if (components.Length > 1)
            {
                parameters = components[1];
            }

            return new FmtpAttribute(format, parameters);
        }

        /// <summary>
        /// Creates and returns an encryption definition.
        /// </summary>
        /// <param name="val">The field values of the attriubte.</param>
        /// <returns>Created attribute instance.</returns>
        public static CryptoAttribute CreateCrypto(string val)
        {
            // Expects a tag, a suite, the key params and at most one session-parameter token. For
            // example, "1 AES_CM_128_HMAC_SHA1_80 inline:..." has three parts, and a fifth token
            // makes the count invalid.
            var components = val.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (components.Length < 3 || components.Length > 4)
            {
                throw new SemanticalException("Invalid crypto attribute! (" + val + ")");
            }

            UInt32 tag;
            // The tag must parse as an unsigned 32-bit integer; otherwise the SemanticalException
            // names the bad token.
            if (!UInt32.TryParse(components[0], out tag))
            {
                throw new SemanticalException("Invalid tag argument (" + components[0] + ")");
            }

            string cryptoSuite = components[1];
            string keyParams = components[2];
            string sessionParams = string.Empty;
            if (components.Length > 3)
            {
                sessionParams = components[3];
            }

            return new CryptoAttribute(tag, cryptoSuite, keyParams, sessionParams);
        }

        public static SDPAttribute CreateCommunicationMode(CommunicationMode communicationMode)
        {
            // Maps each of the four modes to its flag attribute; any other value throws
            // ArgumentException.
            switch (communicationMode)
            {
                case CommunicationMode.SendOnly:
                    return CreateSendOnly();
                case CommunicationMode.ReceiveOnly:
                    return CreateRecvOnly();
                case CommunicationMode.SendReceive:
                    return CreateSendRecv();
                case CommunicationMode.Inactive:
                    return CreateInactive();
                default:
                    throw new ArgumentException("Unknown communication mode!");
            }
        }
    }
}
