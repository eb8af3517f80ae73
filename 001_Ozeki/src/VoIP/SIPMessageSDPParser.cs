/*
 * Finds an SDP description in a SIP message body and stores the parsed result on the message. The
 * body is parsed directly when Content-Type is application/sdp. For multipart bodies, the boundary
 * parameter splits the body and the first part labelled application/sdp is parsed. Any failure
 * leaves the message's SDP untouched.
 */
using System;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class SIPMessageSDPParser
    {
        private List<string> contentTypeHeaders;
        private ApplicationSDPParser _sdpParser;

        public SIPMessageSDPParser(Ozeki.Common.DependencyContainer container)
        {
            // Lowercase header prefixes checked inside multipart parts: the full Content-Type name
            // and its compact form.
            contentTypeHeaders = new List<string>() { "content-type:", "c:" };
            _sdpParser = new ApplicationSDPParser(container);
        }

        public void ParseSDP(SIPMessage msg)
        {
            try
            {
                // SetSDP ignores a null result and any parsing exception is swallowed, so
                // malformed SDP never reaches the caller.
                var sdp = GetSDP(msg);
                msg.SetSDP(sdp);
            }
            catch (Exception)
            {
            }
        }

        private SDPMessage GetSDP(SIPMessage msg)
        {
            if (msg.Body == null || msg.Body == "")
                return null;

            var ct = msg.GetHeader<ContentType>();
            if (ct == null)
                return null;

            if (ct.MediaType.MTypeToken == "application" && ct.MediaType.MSubType == "sdp")
                return ParseSDP(msg.Body);
            if (ct.MediaType.MTypeToken == "multipart")
                return ParseMultipart(msg, ct);

            return null;
        }

        private SDPMessage ParseSDP(string body)
        {
            return _sdpParser.Parse(body);
        }

        private SDPMessage ParseMultipart(SIPMessage msg, ContentType contentType)
        {
            string boundary = GetBoundaryString(contentType);
            if (boundary == null)
                return null;

            string sdpBody = GetSDPBodyFromMultipart(msg.Body, boundary);
            if (string.IsNullOrEmpty(sdpBody))
                return null;

            return ParseSDP(sdpBody);
        }

        private string GetBoundaryString(ContentType contentType)
        {
            foreach (var param in contentType.MediaType.Parameters)
            {
                // The parameter name is compared case-insensitively; the value is returned as
                // stored.
                if (param.Name.ToLower() == "boundary")
                    return param.Value;
            }
            return null;
        }

        private string GetSDPBodyFromMultipart(string multipartBody, string boundary)
        {
            var separatorBoundary = "--" + boundary;

            // Splitting on "--" plus the boundary yields the pieces between delimiters. A piece
            // without a blank line, such as the trailing "--" of the closing delimiter, is skipped
            // below.
            var bodyParts = multipartBody.Split(new string[] { separatorBoundary }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in bodyParts)
            {
                // At most two pieces: the part headers before the first blank line, and the part
                // body after it, which keeps any line break preceding the next delimiter.
                var headerBodySplit = part.Split(new string[] { "\r\n\r\n" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (headerBodySplit.Length > 1)
                {
                    var body = headerBodySplit[1];
                    var bodyHeaders = headerBodySplit[0];

                    var headers = bodyHeaders.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var h in headers)
                    {
                        var lowerHeader = h.ToLower();
                        foreach (var cth in contentTypeHeaders)
                        {
                            if (lowerHeader.StartsWith(cth))
                            {
                                // The value must be exactly application/sdp after trimming. Once a
                                // prefix matches, the other prefix is not tried for that header
                                // line.
                                if (lowerHeader.Substring(cth.Length).Trim() == "application/sdp")
                                    return body;
                                break;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
