/*
 * Turns Session Description Protocol text into an SDPMessage by recursive descent over one shared
 * cursor (Idx) into the input. Parse makes sure the text ends in CRLF and then defers to the base
 * parser. ParseFunction, which it overrides, walks a table of session-level field methods in SDP
 * line order. The m= entry repeats a second table once per media description. Each P* method
 * matches one grammar rule at the cursor: it returns null when its line prefix or optional part is
 * absent, and it calls ParseFailed or throws when a line it has started is malformed. When a field
 * method throws, the cursor is rewound to _prevIdx and the registered extensions are tried in
 * order as fallback parsers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Line-level SDP parser. Every P* method reads from and advances the cursor inherited from
    /// LLParser, so methods must be called in grammar order and a failed attempt must rewind Idx
    /// before another one starts.
    /// </summary>
    public class SDP4566Parser : LLParser<SDPMessage>, ISDPParser
    {
        /// <summary>
        /// Fallback parsers, tried in the order they were registered, whenever a field method
        /// fails. The first one that returns a non-null field wins.
        /// </summary>
        private readonly List<AbstractSDPFieldParserExtension> _parserExtensions;
        /// <summary>
        /// Session-level field methods keyed by the names used in SDPMessage.SDPFields.
        /// ParseFunction enumerates this dictionary, so the order of the Add calls is the order in
        /// which lines are expected.
        /// </summary>
        private readonly Dictionary<string, SDPFieldDelegate> _sdpFieldParserFunctions;
        /// <summary>
        /// Per-media-description field methods, walked by PMediaDescription for each m= block in
        /// the same way the session table is walked.
        /// </summary>
        private readonly Dictionary<string, SDPFieldDelegate> _mediaDescriptionFields;
        /// <summary>
        /// Takes no arguments because all input and position state lives on the parser itself.
        /// </summary>
        private delegate SDPField SDPFieldDelegate();

        /// <summary>
        /// Cursor position saved before a field or line is attempted, so ParseFunction,
        /// PMediaDescription and ManyWithExtensions can rewind to it before each extension try. It
        /// is shared, and nested calls such as PBandwidthFields overwrite it.
        /// </summary>
        private int _prevIdx;

        /// <summary>
        /// The tables must be filled before the extensions are registered. Each extension is given
        /// this parser instance.
        /// </summary>
        public SDP4566Parser()
        {
            _parserExtensions = new List<AbstractSDPFieldParserExtension>();
            _sdpFieldParserFunctions = new Dictionary<string, SDPFieldDelegate>();
            _mediaDescriptionFields = new Dictionary<string, SDPFieldDelegate>();

            InitializeSDPFieldParserFunctions();

            RegisterCommonParserExtension(new EmptyFmtParserExtension(this));
            RegisterCommonParserExtension(new BandwidthTypeParserExtension(this));
            RegisterCommonParserExtension(new InvalidOriginUsernameParserExtension(this));
        }

        /// <summary>
        /// The Add order mirrors the SDP line order v, o, s, i, u, e, p, c, b, t, k, a, m.
        /// Reordering these calls changes which lines a field method sees at the cursor.
        /// </summary>
        private void InitializeSDPFieldParserFunctions()
        {
            _sdpFieldParserFunctions.Add("Version", PProtoVersion);
            _sdpFieldParserFunctions.Add("Origin", POriginField);
            _sdpFieldParserFunctions.Add("SessionName", PSessionNameField);
            _sdpFieldParserFunctions.Add("Information", PInformationField);
            _sdpFieldParserFunctions.Add("Uri", PUriField);
            _sdpFieldParserFunctions.Add("Emails", PEmailFieldCollection);
            _sdpFieldParserFunctions.Add("Phones", PPhoneFieldCollection);
            _sdpFieldParserFunctions.Add("Connection", PConnectionField);
            _sdpFieldParserFunctions.Add("Bandwidths", PBandwidthFieldCollection);
            _sdpFieldParserFunctions.Add("Times", PTimeFields);
            _sdpFieldParserFunctions.Add("Key", PKeyField);
            _sdpFieldParserFunctions.Add("Attributes", PAttributeFieldCollection);
            _sdpFieldParserFunctions.Add("MediaDescriptions", PMediaDescriptionCollection);

            // Media-level order is m, i, c*, b*, k, a*. Media comes first because
            // PMediaDescription uses a null Media entry to decide that no further m= block exists.
            _mediaDescriptionFields.Add("Media", PMediaField);
            _mediaDescriptionFields.Add("Information", PInformationField);
            _mediaDescriptionFields.Add("Connections", PConnectionCollection);
            _mediaDescriptionFields.Add("Bandwidths", PBandwidthFieldCollection);
            _mediaDescriptionFields.Add("Key", PKeyField);
            _mediaDescriptionFields.Add("Attributes", PAttributeFieldCollection);
        }

        /// <summary>
        /// Extensions are tried in the order they are added here, so registration order sets their
        /// priority.
        /// </summary>
        private void RegisterCommonParserExtension(AbstractSDPFieldParserExtension extension)
        {
            _parserExtensions.Add(extension);
        }

        /// <summary>
        /// Appends a CRLF when the text lacks one. Every line rule ends with PCrLf, so without it a
        /// final line such as "a=recvonly" with no terminator would fail. For example, "v=0"
        /// becomes "v=0\r\n" before parsing.
        /// </summary>
        public override SDPMessage Parse(string data)
        {
            if (!data.EndsWith("\r\n"))
            {
                data += "\r\n";
            }
            return base.Parse(data);
        }

        /// <summary>
        /// Parses each registered session field at the cursor and stores it under its key. Only
        /// keys already present in the new SDPMessage's SDPFields are attempted. When a field and
        /// all extensions fail, the rest of that line is skipped so that parsing continues with the
        /// next field.
        /// </summary>
        protected override SDPMessage ParseFunction()
        {
            var sdpMessage = new SDPMessage();
            // Enumeration order matters here: each field method expects its own line type at the
            // current position.
            foreach (var parserFunction in _sdpFieldParserFunctions)
            {
                // Keys the message does not predefine are skipped without consuming any input.
                if (!sdpMessage.SDPFields.ContainsKey(parserFunction.Key))
                {
                    continue;
                }
                try
                {
                    // Saves the start of this field so a failed attempt can be undone before the
                    // extensions run.
                    _prevIdx = Idx;
                    var field = parserFunction.Value();
                    sdpMessage.SDPFields[parserFunction.Key] = field;
                }
                catch (Exception)
                {
                    // Recovery path. Each extension starts again from the saved position, because
                    // the failed method may have consumed part of the line.
                    var success = false;
                    try
                    {
                        // Any exception from an extension ends the whole loop via the outer catch,
                        // so later extensions are not tried and success stays false.
                        foreach (var parserExtension in _parserExtensions)
                        {
                            // Rewinds before every extension, because an earlier extension that
                            // returned null may still have moved the cursor.
                            Idx = _prevIdx;
                            var field = parserExtension.Parse();
                            if (field == null)
                            {
                                continue;
                            }
                            sdpMessage.SDPFields[parserFunction.Key] = field;
                            success = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Nothing could parse the field. PGetLine moves the cursor to the '\r' of the
                    // current line and PCrLf consumes the line break, dropping the line. The field
                    // is left as the message created it.
                    if (!success)
                    {
                        // PGetLine stops on the '\r' rather than after it, which is why PCrLf is
                        // needed next.
                        PGetLine();
                        PCrLf();
                    }
                }
            }
            return sdpMessage;
        }

        //Session description fields

        private int? ProtoVersion()
        {
            // Grammar "v=" 1*DIGIT CRLF. Each missing part goes to ParseFailed, and the code after
            // those checks relies on it not returning.
            if (!PString("v="))
            {
                ParseFailed();
            }

            var version = PRegex(@"\d+");

            if (version == null)
            {
                ParseFailed();
            }

            if (!PCrLf())
            {
                ParseFailed();
            }

            var parsedVersion = int.Parse(version);

            // Only version 0 is accepted. For example, "v=1\r\n" is syntactically fine but raises
            // a SemanticalException carrying the input and the cursor position.
            if (parsedVersion != 0)
            {
                throw new SemanticalException("Version field must have value 0!", Data, Idx);
            }

            return parsedVersion;
        }

        /// <summary>
        /// Wraps the checked version number in its field object.
        /// </summary>
        private SDPProtoVersion PProtoVersion()
        {
            return new SDPProtoVersion(ProtoVersion().Value);
        }

        private SDPOrigin POriginField()
        {
            // "o="
            if (!PString("o=")) ParseFailed();
            // username
            var username = PUsername();
            if (username == null) ParseFailed();
            // SP
            if (!PSpace()) ParseFailed();
            // sess-id
            var sessid = PSessId();
            if (sessid == null) ParseFailed();
            // SP
            if (!PSpace()) ParseFailed();
            // sess-version
            var sessversion = PSessVersion();
            if (sessversion == null) ParseFailed();
            // SP
            if (!PSpace()) ParseFailed();
            // nettype
            var nettype = PNetType();
            // SP
            if (!PSpace()) ParseFailed();
            // addrtype
            var addrtype = PAddrType();
            // SP
            SkipSpaces();
            // unicast-address
            string address = "";
            // The address is the rest of the line (see PUnicastAddress). If nothing follows the
            // spaces, address stays "".
            var ipData = PUnicastAddress();
            if (ipData != null) address = ipData.IpData;
            // CRLF
            if (!PCrLf()) ParseFailed();
            // Create the SDPOrigin object.
            return new SDPOrigin(username, sessid, sessversion.Value, nettype, addrtype, address);
        }

        /// <summary>
        /// The s= line is required and must carry at least one byte-string character before the
        /// CRLF.
        /// </summary>
        private SDPSessionName PSessionNameField()
        {
            // s=
            if (!PString("s=")) ParseFailed();
            // text
            var text = PText();
            if (text == null) ParseFailed();
            // CRLF
            if (!PCrLf()) ParseFailed();
            // Create the SDP Session Name object.
            return new SDPSessionName(text);
        }

        /// <summary>
        /// Shared by the session and media tables. A missing "i=" is not an error and yields null,
        /// but a started i= line must be complete.
        /// </summary>
        internal SDPInformation PInformationField()
        {
            // Check for the optional information
            if (!PString("i=")) return null;
            // text
            var text = PText();
            if (text == null) ParseFailed();
            // CRLF
            if (!PCrLf()) ParseFailed();
            // Create the SDP Information object.
            return new SDPInformation(text);
        }

        /// <summary>
        /// An optional u= line. The URI is whatever PUri's regex matches up to the line break.
        /// </summary>
        private SDPUri PUriField()
        {
            if (!PString("u=")) return null;
            var uri = PUri();
            if (uri == null) ParseFailed();
            if (!PCrLf()) ParseFailed();
            return new SDPUri(uri);
        }

        /// <summary>
        /// Zero or more e= lines. Each one goes through ManyWithExtensions, so a
        /// SemanticalException on one line gives the extensions a try instead of ending the field.
        /// </summary>
        private IEnumerable<SDPEmail> PEmailFields()
        {
            // The inner lambda returns null when the next line is not an e= line, which is how the
            // repetition ends.
            return Many(() => ManyWithExtensions(() =>
            {
                if (!PString("e=")) return null;
                var email = PEmailAddress();
                if (email == null) ParseFailed();
                if (!PCrLf()) ParseFailed();
                return email;
            })).Cast<SDPEmail>();
        }

        /// <summary>
        /// Wraps the parsed e= lines in the collection type stored under "Emails".
        /// </summary>
        private SDPFieldCollection<SDPEmail> PEmailFieldCollection()
        {
            return new SDPFieldCollection<SDPEmail>(PEmailFields());
        }

        /// <summary>
        /// The same structure as PEmailFields, for p= lines.
        /// </summary>
        private IEnumerable<SDPPhoneNumber> PPhoneFields()
        {
            return Many(() => ManyWithExtensions(() =>
            {
                if (!PString("p=")) return null;
                var phone = PPhoneNumber();
                if (phone == null) ParseFailed();
                if (!PCrLf()) ParseFailed();
                return phone;
            })).Cast<SDPPhoneNumber>();
        }

        private SDPFieldCollection<SDPPhoneNumber> PPhoneFieldCollection()
        {
            return new SDPFieldCollection<SDPPhoneNumber>(PPhoneFields());
        }

        /// <summary>
        /// Grammar "c=" nettype SP addrtype SP connection-address CRLF. Returns null without
        /// consuming input when the line is not a c= line, so it can be repeated by Many.
        /// </summary>
        internal SDPConnection PConnectionField()
        {
            if (!PString("c=")) return null;
            // nettype
            var netType = PNetType();
            // SP
            if (!PSpace()) ParseFailed();
            // addrtype
            var addrType = PAddrType();
            // SP
            if (!PSpace()) ParseFailed();
            // connection-address
            var connAddress = PConnectionAddress();
            // PConnectionAddress takes the whole rest of the line, so this fails only when the
            // address is empty.
            if (connAddress == null) ParseFailed();
            // CRLF
            if (!PCrLf()) ParseFailed();

            return new SDPConnection(netType, addrType, connAddress);
        } // PConnectionField

        /// <summary>
        /// Repeated c= lines without the extension fallback. A SemanticalException from PNetType or
        /// PAddrType propagates out of this method.
        /// </summary>
        private IEnumerable<SDPConnection> PConnectionFields() => Many(PConnectionField).Cast<SDPConnection>();

        private SDPFieldCollection<SDPConnection> PConnectionCollection()
        {
            return new SDPFieldCollection<SDPConnection>(PConnectionFields());
        }

        /// <summary>
        /// Zero or more "b=" bwtype ":" bandwidth lines, for example "b=AS:128", which gives
        /// BandwidthType.AS and 128.
        /// </summary>
        internal IEnumerable<SDPBandwidth> PBandwidthFields()
        {
            return Many(() => ManyWithExtensions(() =>
            {
                // Records the start of each b= line. When PBwType raises a SemanticalException,
                // ManyWithExtensions rewinds the extensions to this line rather than to the start
                // of the whole field group.
                _prevIdx = Idx;
                if (!PString("b=")) return null;
                var type = PBwType();
                // Colon
                if (!PChar(':')) ParseFailed();
                // Bandwidth
                var bandwidth = PBandwidth();
                if (bandwidth == null) ParseFailed();
                if (!PCrLf()) ParseFailed();

                return new SDPBandwidth(type, bandwidth.Value);
            })).Cast<SDPBandwidth>();
        } // PBandwidthField

        private SDPFieldCollection<SDPBandwidth> PBandwidthFieldCollection()
        {
            return new SDPFieldCollection<SDPBandwidth>(PBandwidthFields());
        }

        /// <summary>
        /// One or more t= blocks, each of which may be followed by r= lines, then an optional z=
        /// line. For example, "t=0 0" gives start and stop 0. Times other than 0 must be at least
        /// ten digits (see PTime).
        /// </summary>
        private SDPTimeData PTimeFields()
        {
            // The lambda returns null when the next line is not "t=", which ends the Many1
            // repetition.
            var timeFields = Many1(() =>
            {
                // "t="
                if (!PString("t=")) return null;
                // start-time
                var startTime = PStartTime();
                if (startTime == null) ParseFailed();
                // SP
                if (!PSpace()) ParseFailed();
                // stop-time
                var stopTime = PStopTime();
                if (stopTime == null) ParseFailed();
                // CRLF
                if (!PCrLf()) ParseFailed();

                // The r= lines of this t= block are consumed here, so the cursor lands on the next
                // t= or z= line.
                Many(() => ManyWithExtensions(() =>
                {
                    var repeated = PRepeatFields();
                    if (repeated == null) return null;
                    if (!PCrLf()) ParseFailed();
                    return repeated;
                })); //(repeat-fields CRLF)*

                return new SDPTime(startTime.Value, stopTime.Value);
            }).Cast<SDPTime>();

            // The z= line comes once, after all time blocks, and is optional (null when absent).
            var zoneAdjustment = PZoneAdjustments();

            return new SDPTimeData {TimeFields = timeFields, ZoneAdjustment = zoneAdjustment};
        }

        /// <summary>
        /// Grammar "r=" interval SP duration 1*(SP offset). For example, "r=604800 3600 0 90000"
        /// gives interval 604800, duration 3600, and offsets 0 and 90000, all with TimeUnit.None
        /// because no d/h/m/s suffix follows.
        /// </summary>
        private SDPRepeated PRepeatFields()
        {
            if (!PString("r=")) return null;
            var interval = PRepeatInterval();
            if (interval == null) ParseFailed();
            if (!PSpace()) ParseFailed();
            var duration = PTypedTime();
            // Each offset must be preceded by a space. The loop stops at the first position
            // without one, normally the CRLF.
            var offsets = Many1(() =>
            {
                if (!PSpace()) return null;
                var to = PTypedTime();
                if (to == null) ParseFailed();
                return to;
            }).Cast<TypedTime>();
            var repeated = new SDPRepeated(interval, duration);
            foreach (var o in offsets)
            {
                repeated.AddOffset(o);
            }
            return repeated;
        }

        /// <summary>
        /// Grammar "z=" pair *(SP pair), where each pair is a time and a signed offset. For
        /// example, "z=2882844526 -1h" gives time 2882844526 and an adjustment of -1 hour. The CRLF
        /// is not consumed here.
        /// </summary>
        public ZoneAdjustments PZoneAdjustments()
        {
            if (!PString("z=")) return null;
            var timePair = PZoneAdjustmentPair();
            if (timePair == null) ParseFailed();

            // Further pairs are read while a space follows the previous one.
            var additionalTimes = Many(() => ManyWithExtensions(() =>
            {
                if (!PSpace()) return null;
                var zap = PZoneAdjustmentPair();
                if (timePair == null) ParseFailed();
                return zap;
            }));

            return new ZoneAdjustments(timePair, additionalTimes.Cast<ZoneAdjustmentPair>());
        }

        /// <summary>
        /// Returns null when any part is missing rather than failing, so a trailing space with no
        /// pair does not abort the field.
        /// </summary>
        private ZoneAdjustmentPair PZoneAdjustmentPair()
        {
            var t = PTime();
            if (t == null) return null;
            if (!PSpace()) return null;

            // A leading '-' is consumed and turned into a multiplier of -1, which PTypedTime
            // applies to the parsed amount.
            var mult = PChar('-') ? -1 : 1;

            var adj = PTypedTime(mult);
            if (adj == null) return null;

            return new ZoneAdjustmentPair(t.Value, adj);
        }

        /// <summary>
        /// Optional "k=" method CRLF. The method and its data are parsed by PKeyType.
        /// </summary>
        internal SDPKey PKeyField()
        {
            if (!PString("k=")) return null;
            var key = PKeyType();
            if (key == null) ParseFailed();
            if (!PCrLf()) ParseFailed();

            return key;
        }

        /// <summary>
        /// att-field, optionally followed by ":" and a value. For example, "rtpmap:0 PCMU/8000"
        /// gives field "rtpmap" and value "0 PCMU/8000", while "recvonly" gives a null value. The
        /// token stops at ':' because ':' is outside PToken's character class.
        /// </summary>
        private SDPAttribute PAttribute()
        {
            var attField = PAttField();
            if (attField == null) return null;
            string attValue = null;
            // The value is a byte string, so it runs to the line break and may contain spaces and
            // colons.
            if (PChar(':')) attValue = PAttValue();

            // The factory receives the raw name and value and chooses the attribute object to
            // build.
            return SDPAttributeFactory.CreateSDPAttribute(attField, attValue);
        }

        /// <summary>
        /// Builds media descriptions directly in the fixed order m, i, c*, b*, k, a*, with no
        /// per-field recovery. A block ends when the next line is not "m=".
        /// </summary>
        private IEnumerable<SDPMediaDescription> PMediaDescriptions() => Many(
            () => ManyWithExtensions(() =>
            {
                var media = PMediaField();
                if (media == null) return null;
                var info = PInformationField();
                var connections = PConnectionFields();
                var bandwidths = PBandwidthFields();
                var key = PKeyField();
                var attributes = PAttributeFields();
                return new SDPMediaDescription
                {
                    Media = media,
                    Information = info,
                    Connections = connections,
                    Bandwidths = bandwidths,
                    Key = key,
                    Attributes = attributes.ToList()
                };
            })).Cast<SDPMediaDescription>();

        /// <summary>
        /// The m= entry of the session table. It repeats PMediaDescription until it returns null,
        /// and wraps each block in ManyWithExtensions so a SemanticalException leading out of a
        /// block gets an extension try.
        /// </summary>
        private SDPFieldCollection<SDPMediaDescription> PMediaDescriptionCollection() =>
            new SDPFieldCollection<SDPMediaDescription>(
                Many(() => ManyWithExtensions(PMediaDescription)).Cast<SDPMediaDescription>());

        /// <summary>
        /// Parses one media block by walking _mediaDescriptionFields. Unlike ParseFunction, a
        /// failed field is not skipped to the end of its line: if no extension succeeds, the entry
        /// is simply left unset and the cursor stays where the last extension left it.
        /// </summary>
        private SDPMediaDescription PMediaDescription()
        {
            var mediaDescription = new SDPMediaDescription();
            foreach (var parserFunction in _mediaDescriptionFields)
            {
                try
                {
                    // Saves the start of this field for the rewind in the catch block below.
                    _prevIdx = Idx;
                    mediaDescription.SDPFields[parserFunction.Key] = parserFunction.Value();
                }
                catch (Exception)
                {
                    // Exceptions thrown by an extension here are not caught and leave this method.
                    foreach (var parserExtension in _parserExtensions)
                    {
                        Idx = _prevIdx;
                        var field = parserExtension.Parse();
                        if(field == null) continue;
                        mediaDescription.SDPFields[parserFunction.Key] = field;
                        break;
                    }
                }
            }

            // A null Media entry means no m= line was found at this position. The caller's
            // repetition needs that null to stop.
            return mediaDescription.SDPFields["Media"] == null ? null : mediaDescription;
        }

        /// <summary>
        /// The four key methods: "prompt" with no data, "clear:" with text, "base64:" with a base64
        /// string, "uri:" with a URI. Any other text fails the field.
        /// </summary>
        private SDPKey PKeyType()
        {
            if (PString("prompt")) return new SDPKey(KeyMethod.Prompt);
            if (PString("clear:"))
            {
                var keyData = PText();
                if (keyData == null) ParseFailed();
                return new SDPKey(KeyMethod.Clear, keyData);
            }
            if (PString("base64:"))
            {
                var keyData = PBase64();
                return new SDPKey(KeyMethod.Base64, keyData);
            }
            if (PString("uri:"))
            {
                var keyData = PUri();
                if (keyData == null) ParseFailed();
                return new SDPKey(KeyMethod.Uri, keyData);
            }
            ParseFailed();
            throw new NotSupportedException("Unreachable statement!");
        }

        /// <summary>
        /// Matches base64 as whole four-character groups, optionally followed by one padded group.
        /// For example, "abcdef==" gives "abcd" from the first regex and "ef==" from the second,
        /// joined as "abcdef==".
        /// </summary>
        public string PBase64()
        {
            // Greedy match of full groups. It stops at the first '=' or at a character outside the
            // alphabet.
            var regResult = PRegex(@"([A-Za-z0-9\+/]{4})+");
            if (regResult != null)
            {
                // The padded tail is optional: two characters plus "==", or three plus "=".
                var trailingData = PRegex(@"(([A-Za-z0-9\+/]{2}==)|([A-Za-z0-9\+/]{3}=))");
                if (trailingData != null)
                {
                    return regResult + trailingData;
                }
                return regResult;
            }
            // Input shorter than one full group can only be a padded tail on its own. When that
            // also fails, the result is null.
            return PRegex(@"(([A-Za-z0-9\+/]{2}==)|([A-Za-z0-9\+/]{3}=))");
        }

        /// <summary>
        /// 1*("a=" attribute CRLF)
        /// </summary>
        /// <returns>The SDP attribute or null</returns>
        private IEnumerable<SDPAttribute> PAttributeFields() => Many(() => ManyWithExtensions(() =>
            {
                // The lambda returns null when the next line is not "a=", which ends the
                // repetition. A started a= line must have an attribute name and a CRLF.
                if (!PString("a=")) return null;
                var attribute = PAttribute();
                if (attribute == null) ParseFailed();
                if (!PCrLf()) ParseFailed();
                return attribute;
            })).Cast<SDPAttribute>();

        /// <summary>
        /// Wraps the a= lines in the collection stored under "Attributes" at both session and media
        /// level.
        /// </summary>
        internal SDPFieldCollection<SDPAttribute> PAttributeFieldCollection() =>
            new SDPFieldCollection<SDPAttribute>(PAttributeFields());

        /// <summary>
        /// "m=" media SP port ["/" integer] SP proto 1*(SP fmt) CRLF
        /// </summary>
        /// <returns>The SDP field that represents the media field or null</returns>
        internal SDPMedia PMediaField()
        {
            // For example, "m=audio 49170 RTP/AVP 0 8 97" gives media "audio", port 49170, port
            // count 0, proto "RTP/AVP" and formats "0", "8" and "97".
            if (!PString("m=")) return null;
            var media = PToken();
            if (media == null) ParseFailed();
            if (!PSpace()) ParseFailed();
            var port = PPort();
            if (port == null) ParseFailed();
            // A count of 0 means no "/count" followed the port. PInteger cannot yield 0 because
            // its regex requires a nonzero first digit.
            uint portNumInt = 0;
            if (PChar('/'))
            {
                var numPorts = PInteger();
                if (numPorts == null) ParseFailed();
                portNumInt = numPorts.Value;
            }
            if (!PSpace()) ParseFailed();
            var proto = PProto();
            // At least one format is expected. Each one is a token preceded by a space, and the
            // list stops at the CRLF.
            var fmts = Many1(() =>
            {
                if (!PSpace()) return null;
                var fmt = PFmt();
                if (fmt == null) ParseFailed();
                return fmt;
            }).Cast<string>();
            if (!PCrLf()) ParseFailed();
            // Formats are added in the order they appear on the line.
            var sdpMedia = new SDPMedia(media, proto, port.Value, portNumInt);
            foreach (var f in fmts)
            {
                sdpMedia.AddFmt(f);
            }
            return sdpMedia;
        }

        /// <summary>
        /// nonws-string
        /// </summary>
        /// <returns>The username or null</returns>
        private string PUsername() => PNonWsString();

        /// <summary>
        /// The session id is kept as a digit string, so any length is accepted without numeric
        /// overflow.
        /// </summary>
        private string PSessId() => PRegex(@"\d+");

        /// <summary>
        /// The version number is a 64 bit integer
        /// </summary>
        /// <returns>An unsigned long number or null</returns>
        private ulong? PSessVersion()
        {
            // The session version is parsed as a 64-bit unsigned value.
            var version = PRegex(@"\d+");
            if (version == null) return null;
            return ulong.Parse(version);
        }

        internal string PMedia() => PToken();

        internal string PFmt() => PToken();

        /// <summary>
        /// Joins a token and any "/"-separated sub-tokens back into one string, so "RTP/AVP" is
        /// read as "RTP" plus "AVP" and returned as "RTP/AVP". '/' is outside PToken's class, which
        /// is why it needs its own step.
        /// </summary>
        internal string PProto()
        {
            var token = PToken();
            if (token == null) ParseFailed();
            var subProto = Many(() => ManyWithExtensions(() =>
            {
                if (!PChar('/')) return null;
                var st = PToken();
                if (st == null) ParseFailed();
                return st;
            })).Cast<string>();
            // Materialises the sub-tokens once so that Any and the loop below do not enumerate
            // twice.
            var tokenList = subProto as IList<string> ?? subProto.ToList();
            if (!tokenList.Any()) return token;
            var proto = token;
            foreach (var t in tokenList)
            {
                proto = proto + "/" + t;
            }
            return proto;
        }

        /// <summary>
        /// The port is a digit string parsed as uint.
        /// </summary>
        internal uint? PPort()
        {
            var port = PRegex(@"\d+");
            if (port == null) return null;
            return uint.Parse(port);
        }

        private string PAttField() => PToken();

        private string PAttValue()
        {
            var val = PByteString();
            if (val == null) ParseFailed();
            return val;
        }

        private SDPConnectionAddress PConnectionAddress()
        {
            var str = PRegex(@"[^\r\n]+");
            if (str != null) return new SDPConnectionAddress(str);
            return null;
        }

        /// <summary>
        /// Tries, in order, an IPv4 multicast form, an IPv6 hex form, a host name of four or more
        /// characters, and finally any non-whitespace string.
        /// </summary>
        private SDPConnectionAddress PMulticastAddress()
        {
            // If "IP4" is given as the address type, there are two 
            // possible ways to represent a multicast address: the 
            // alternatives "m4" and "m6" below.
            var m4 = PIP4Multicast();
            if (m4 != null) return new SDPConnectionAddress(m4);
            var m6 = PIP6Multicast();
            if (m6 != null) return new SDPConnectionAddress(m6);
            var fqdn = PFqdn();
            if (fqdn != null) return new SDPConnectionAddress(fqdn);
            return new SDPConnectionAddress(PExtnAddr());
        }

        /// <summary>
        /// Grammar: first octet from PM1, three decimal octets joined by '.', then "/" ttl with an
        /// optional "/" count. Returns null only when the first octet does not match.
        /// </summary>
        private string PIP4Multicast()
        {
            var m1 = PM1();
            if (m1 == null) return null;
            if (!PChar('.')) ParseFailed();
            if (PDecimalUchar() == null) ParseFailed();
            if (!PChar('.')) ParseFailed();
            if (PDecimalUchar() == null) ParseFailed();
            if (!PChar('.')) ParseFailed();
            if (PDecimalUchar() == null) ParseFailed();
            if (!PChar('/')) ParseFailed();
            var ttl = PTtl();
            if (ttl == null) ParseFailed();
            if (PChar('/'))
            {
                var numAddresses = PInteger();
                if (numAddresses == null) ParseFailed();
            }
            return "TODO!!!";
        }

        /// <summary>
        /// Matches first octets 224 through 239: "22" plus 4–9, or "23" plus any digit.
        /// </summary>
        private string PM1() => PRegex(@"(22[4-9])|(23\d)");

        /// <summary>
        /// A hex part with an optional "/count". The count is checked but not included in the
        /// result.
        /// </summary>
        private string PIP6Multicast()
        {
            var hexPart = PHexPart();
            if (hexPart == null) return null;
            if (PChar('/'))
            {
                var numAdresses = PInteger();
                if (numAdresses == null) ParseFailed();
                return hexPart;
            }
            return hexPart;
        }

        /// <summary>
        /// A positive integer without leading zeros. Values too large for uint are clamped, for
        /// example "99999999999" yields 4294967295.
        /// </summary>
        public uint? PInteger()
        {
            var intVal = PRegex(@"[1-9]\d*");
            if (intVal == null) return null;
            uint ret;
            return uint.TryParse(intVal, out ret) ? ret : uint.MaxValue;
        }

        /// <summary>
        /// A TTL is "0" or one to three digits with no leading zero.
        /// </summary>
        private string PTtl() => PRegex(@"([1-9]\d{0,2})|0");

        /// <summary>
        /// "0" is checked first because PTime requires ten or more digits starting with 1–9 and
        /// cannot match a single zero.
        /// </summary>
        private ulong? PStartTime()
        {
            if (PChar('0')) return 0;
            var startTime = PTime();
            if (startTime == null) ParseFailed();
            return startTime;
        }

        private ulong? PStopTime()
        {
            if (PChar('0')) return 0;
            var stopTime = PTime();
            if (stopTime == null) ParseFailed();
            return stopTime;
        }

        /// <summary>
        /// An SDP time value: at least ten digits with a nonzero first digit, for example
        /// 2882844526, parsed as ulong.
        /// </summary>
        private ulong? PTime()
        {
            var t = PRegex(@"[1-9]\d{9,}");
            if (t == null) return null;
            return ulong.Parse(t);
        }

        /// <summary>
        /// A repeat interval: a positive number with no leading zero, then an optional unit letter.
        /// Numbers too large for long become long.MaxValue.
        /// </summary>
        private TypedTime PRepeatInterval()
        {
            var num = PRegex(@"[1-9]\d*");
            if (num == null) return null;
            var unit = PFixedLenTimeUnit();
            long durateMult;
            if (!long.TryParse(num, out durateMult))
            {
                durateMult = long.MaxValue;
            }
            return new TypedTime(durateMult, unit);
        }

        /// <summary>
        /// A number with an optional d/h/m/s suffix, for example "7d" gives (7, Day) and "3600"
        /// gives (3600, None). An overflowing number is clamped to long.MaxValue before the sign
        /// multiplier is applied.
        /// </summary>
        private TypedTime PTypedTime(long mult = 1)
        {
            var num = PRegex(@"\d+");
            if (num == null) return null;
            var unit = PFixedLenTimeUnit();
            long time;
            if (!long.TryParse(num, out time))
            {
                time = long.MaxValue;
            }
            // mult is -1 only when the zone-adjustment caller has consumed a '-'. For example,
            // "-1h" becomes -1 hour.
            time *= mult;
            return new TypedTime(time, unit);
        }

        /// <summary>
        /// Reads one unit letter if present. Without one the value is unitless (TimeUnit.None) and
        /// the number is taken as written.
        /// </summary>
        private TimeUnit PFixedLenTimeUnit()
        {
            if (PChar('d')) return TimeUnit.Day;
            if (PChar('h')) return TimeUnit.Hour;
            if (PChar('m')) return TimeUnit.Minute;
            if (PChar('s')) return TimeUnit.Second;
            return TimeUnit.None;
        }

        /// <summary>
        /// bwtype = token
        /// </summary>
        /// <returns></returns>
        private BandwidthType PBwType()
        {
            // A missing token raises ParseException, which ManyWithExtensions does not catch.
            var token = PToken();
            if (token == null) throw new ParseException("Bandwidth type is not present!", Data, Idx);

            if (token.Equals("CT")) return BandwidthType.CT;
            if (token.Equals("AS")) return BandwidthType.AS;
            if (token.Equals("RR")) return BandwidthType.RR;
            if (token.Equals("RS")) return BandwidthType.RS;
            if (token.Equals("TIAS")) return BandwidthType.TIAS;
            // An unknown but well-formed type, such as "X-YZ", raises SemanticalException, which
            // ManyWithExtensions catches to give the extensions a try on this b= line.
            throw new SemanticalException("Bandwidth type(" + token + ") is invalid!", Data, Idx);
        }

        /// <summary>
        /// The bandwidth is a run of digits parsed as int.
        /// </summary>
        internal int? PBandwidth()
        {
            var bandwidth = PDigitPlus();
            if (bandwidth == null) return null;

            return int.Parse(bandwidth);
        }

        /// <summary>
        /// Tries the "address (comment)" form first, then "display name &lt;address&gt;".
        /// </summary>
        private SDPEmail PEmailAddress()
        {
            var addrSpec = PAddressAndComment();
            if (addrSpec != null) return addrSpec;
            return PDisplayNameAndAddress();
        }

        /// <summary>
        /// Address then an optional comment: after one or more spaces the comment must be in
        /// parentheses. Without a space the address stands alone.
        /// </summary>
        private SDPEmail PAddressAndComment()
        {
            var addrSpec = PAddrSpec();
            if (addrSpec == null) return null;
            if (PSpace())
            {
                SkipSpaces();
                if (!PChar('(')) ParseFailed();
                var emailSafe = PEmailSafePlus();
                if (emailSafe == null) ParseFailed();
                if (!PChar(')')) ParseFailed();
                return new SDPEmail(addrSpec, emailSafe);
            }
            return new SDPEmail(addrSpec);
        }

        /// <summary>
        /// Display name then the address in angle brackets. The name stops at '&lt;' because
        /// PEmailSafePlus excludes it.
        /// </summary>
        private SDPEmail PDisplayNameAndAddress()
        {
            var displayName = PEmailSafePlus();
            if (displayName == null) return null;
            SkipSpaces();
            if (!PChar('<')) ParseFailed();
            var addrSpec = PAddrSpec();
            if (!PChar('>')) ParseFailed();
            return new SDPEmail(addrSpec, displayName);
        }

        /// <summary>
        /// Only letters, digits and dots are accepted on each side of '@'.
        /// </summary>
        public string PAddrSpec() => PRegex(@"[A-Za-z0-9\.]+@[A-Za-z0-9\.]+");

        /// <summary>
        /// Matches the general URI shape (scheme, authority, path, query, fragment) but stops at CR
        /// or LF so it never crosses the line end.
        /// </summary>
        private string PUri()
            =>
                PRegex(
                    @"^(([^:/?#\r\n]+):)?(//([^/?#\r\n]*))?([^?#\r\n]*)(\?([^#\r\n]*))?(#(.*))?");

        /// <summary>
        /// The text stops at '(' or '&lt;', which PEmailSafePlus excludes. "(...)" after it is a
        /// comment. For "&lt;...&gt;" the bracketed text is passed as the first constructor
        /// argument and the outer text as the second.
        /// </summary>
        private SDPPhoneNumber PPhoneNumber()
        {
            var phone = PEmailSafePlus();
            if (phone == null) return null;
            if (PChar('('))
            {
                var comment = PEmailSafePlus();
                if (comment == null) ParseFailed();
                if (!PChar(')')) ParseFailed();
                return new SDPPhoneNumber(phone, comment);
            }
            if (PChar('<'))
            {
                var comment = PEmailSafePlus();
                if (comment == null) ParseFailed();
                if (!PChar('>')) ParseFailed();
                return new SDPPhoneNumber(comment, phone);
            }
            return new SDPPhoneNumber(phone);
        }

        /// <summary>
        /// phone = DIGIT (*DIGIT | (*(SP|"-") ("<"DIGIT">"|"("DIGIT")")))
        /// </summary>
        /// <returns></returns>
        private string PPhone()
        {
            PChar('+');
            string firstDigit;
            if ((firstDigit = PDigitChar()) == null) return null;

            var phone = Many1(() =>
            {
                if (PSpace()) return "";
                if (PChar('-')) return "";
                var digit = PDigitChar();
                return digit;
            }).Cast<string>().Where(str => str.Length > 0);

            var phoneString = phone as IList<string> ?? phone.ToList();
            if (phone != null && phoneString.Count > 0)
            {
                var p = firstDigit + phoneString.Aggregate((s1, s2) => s1 + s2);
            }
            return firstDigit;
        }

        /// <summary>
        /// Only "IN" is accepted. Any other token raises SemanticalException.
        /// </summary>
        private NetType PNetType()
        {
            var nettype = PToken();
            if (nettype == null) ParseFailed();
            if (nettype.Equals("IN")) return NetType.Internet;
            throw new SemanticalException("The given networktype (" + nettype + ") is invalid!", Data, Idx);
        }

        /// <summary>
        /// ATM IP4 and IP6 is accepted only.
        /// </summary>
        /// <returns></returns>
        private AddressType PAddrType()
        {
            // Any token other than "IP4" or "IP6" raises SemanticalException.
            var addrType = PToken();
            if (addrType == null) ParseFailed();
            if (addrType.Equals("IP4")) return AddressType.IP4;
            if (addrType.Equals("IP6")) return AddressType.IP6;
            throw new SemanticalException("THe given address type (" + addrType + ")is invalid!", Data, Idx);
        }

        /// <summary>
        /// A host name of four or more characters first, otherwise the rest of the line as a
        /// unicast address. Failing both ends in ParseFailed.
        /// </summary>
        private string PAddr()
        {
            var addr = PFqdn();
            if (addr != null) return addr;

            var unicastAddr = PUnicastAddress();
            if (unicastAddr != null) return unicastAddr.ToString();
            ParseFailed();
            throw new NotSupportedException("Unreachable statement!");
        }

        /// <summary>
        /// Letters, digits, '-' and '.', at least four characters.
        /// </summary>
        private string PFqdn() => PRegex(@"[0-9A-Za-z\-\.]{4,}");

        /// <summary>
        /// Takes everything up to the line break as the address, so the o= line accepts IPv4, IPv6
        /// or a host name without checking which.
        /// </summary>
        private SDPIpData PUnicastAddress()
        {
            var addr = PRegex(@"[^\r\n]+");
            if (addr != null) return new SDPIpData(addr);
            return null;
        }

        /// <summary>
        /// Four dotted decimal octets, each limited to 0–255 by PDecimalUchar.
        /// </summary>
        private SDPIpData PIP4Address()
        {
            var b1 = PB1();
            if (b1 == null) return null;
            if (!PChar('.')) ParseFailed();
            var secondByte = PDecimalUchar();
            if (secondByte == null) ParseFailed();
            if (!PChar('.')) ParseFailed();
            var digit = PDecimalUchar();
            if (digit == null) ParseFailed();
            if (!PChar('.')) ParseFailed();
            var byteDigit = PDecimalUchar();
            if (byteDigit == null) ParseFailed();
            return new SDPIpData(b1 + "." + secondByte + "." + digit + "." + byteDigit);
        }

        private string PB1() => PDecimalUchar();

        /// <summary>
        /// A hex part, optionally followed by ':' and an IPv4 address for the mixed IPv6 form.
        /// </summary>
        private SDPIpData PIP6Address()
        {
            var hexPart = PHexPart();
            if (hexPart == null) return null;
            if (PChar(':'))
            {
                var ip4 = PIP4Address();
                if (ip4 == null) ParseFailed();
                return new SDPIpData(hexPart + ":" + ip4);
            }
            return new SDPIpData(hexPart);
        }

        /// <summary>
        /// Hex groups with at most one "::". For example, "fe80::1" gives "fe80" + "::" + "1", and
        /// "fe80::" gives "fe80::" because concatenating a null second part adds nothing.
        /// </summary>
        private string PHexPart()
        {
            string hexSeq;
            if ((hexSeq = PHexSeq()) != null)
            {
                if (PString("::"))
                {
                    var hexSeq2 = PHexSeq();
                    return hexSeq + "::" + hexSeq2;
                }
                return hexSeq;
            }
            // A bare "::" with no groups after it is returned as "::".
            if (PString("::"))
            {
                var h = PHexSeq();
                return h ?? "::";
            }
            return null;
        }

        /// <summary>
        /// One to four hex digits per group, with groups separated by single colons.
        /// </summary>
        private string PHexSeq() => PRegex(@"[0-9A-Fa-f]{1,4}(\:[0-9A-Fa-f]{1,4})*");

        private string PExtnAddr() => PNonWsString();

        /// <summary>
        /// SDP text fields are byte strings, so they run to the end of the line.
        /// </summary>
        private string PText() => PByteString();

        private string PByteString() => PRegex("[\u0001-\u0009\u000B\u000C\u000E-\u00FF]+");

        private string PNonWsString() => PRegex(@"[!-~\u0080-\u00FF]+");

        /// <summary>
        /// Token characters: visible ASCII without space, '"', '(', ')', ',', '/', ':' through '@',
        /// '[', '\' and ']'.
        /// </summary>
        internal string PToken() => PRegex(@"[!#-'*-+\--.0-9A-Z^-~]+");

        /// <summary>
        /// Alternatives are tried in order, so "255" matches 25[0-5]. For "256", the first three
        /// fail and [1-9]\d matches "25", leaving "6" for the next rule.
        /// </summary>
        private string PDecimalUchar() => PRegex(@"(((25[0-5])|(2[0-4]\d)|(1\d{2})|([1-9]\d)|\d))");

        /// <summary>
        /// Like the byte string but also excluding '(', ')', '&lt;' and '&gt;', which PEmailAddress
        /// and PPhoneNumber use as delimiters.
        /// </summary>
        private string PEmailSafePlus() => PRegex("[\u0001-\u0009\u000B-\u000C\u000E-\'*-;=?-\u00FF]+");

        /// <summary>
        /// A single alphanumeric run, or one punctuation character from the listed set.
        /// </summary>
        private string PSafe()
        {
            var alphaNumeric = PAlphaNumeric();
            if (alphaNumeric != null) return alphaNumeric;
            return PRegex("['\\-\\./:\\?\"#$&*;=@\\[\\]\\^_`\\{\\}\\+~]");
        }

        private string PPosDigit() => PRegex(@"[1-9]");

        /// <summary>
        /// Runs one repetition step. On SemanticalException only, it tries each extension from
        /// _prevIdx and returns the first non-null field. Returning null ends the caller's
        /// repetition. Other exception types propagate.
        /// </summary>
        private object ManyWithExtensions(Func<object> f)
        {
            try
            {
                return f();
            }
            catch (SemanticalException)
            {
                // Each extension starts from the same saved position, regardless of how far the
                // previous one read.
                foreach (var ext in _parserExtensions)
                {
                    Idx = _prevIdx;
                    var field = ext.Parse();
                    if (field != null) return field;
                }
                // No extension applied, so the repetition stops at this line.
                return null;
            }
        }

        /// <summary>
        /// Returns the text from the cursor up to the next CRLF and leaves Idx on the '\r'. For
        /// example, with "abc\r\n" at Idx 0 it returns "abc" and sets Idx to 3. Returns null at the
        /// end of the data.
        /// </summary>
        internal string PGetLine()
        {
            if (Idx >= Length) return null;
            var i = Idx;
            // The scan only moves the index. It stops where Data[i] and Data[i + 1] form "\r\n",
            // or one character before the end.
            for (; i + 1 < Length && (Data[i] != '\r' || Data[i + 1] != '\n'); i++)
            {
            }
            var t = i - Idx;
            // When the scan ran out of data without finding CRLF, the rest of the input is
            // returned.
            if (i + 2 > Length) t = Length - Idx;
            var str = Data.Substring(Idx, t);
            // The cursor stays on '\r', so the caller must consume the CRLF itself.
            Idx = i;
            return str;
        }
    }
}
