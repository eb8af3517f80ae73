/*
 * Splits a parsed SIP message into text parts that can be edited: first line, header list and
 * body. ToString joins them back into message text. ToSIPMessageInfo fills these parts from a
 * Request or a Response.
 */
using Ozeki.Network;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
	public class SIPMessageInfo
	{
		public bool IsRequest { get; set; }

		public string FirstLine { get; set; }

		public List<SIPHeader> Headers { get; set; }

		public string Body { get; set; }

		public SIPMessageInfo()
		{
			Headers = new List<SIPHeader>();
		}

		public SIPMessageInfo(bool isRequest)
			: this()
		{
			this.IsRequest = isRequest;
		}

		public SIPHeader GetHeader(string headerName)
		{
			// The lookup ignores case and returns the first header with that name, or null.
			var loweredName = headerName.ToLower();
			foreach (var header in Headers)
			{
				if (header.HeaderName.ToLower() == loweredName) return header;
			}
			return null;
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append(FirstLine);
			foreach (var header in Headers)
			{
				// Each header ends with CRLF. A body that is not empty is preceded by one more
				// CRLF, which forms the blank separator line.
				builder.Append(string.Format("{0}: {1}\r\n", header.HeaderName, header.Value));
			}

			if (!string.IsNullOrEmpty(Body))
            {
                builder.Append("\r\n" + Body);
			}

			return builder.ToString();
		}
	}

	public static class SIPMessageInfoEx
	{
		public static SIPMessageInfo ToSIPMessageInfo(this SIPMessage message)
		{
			bool isRequest = message is Request;
			var headers = message.GetAPIHeaders();
			string firstLine;
			// Any message that is not a Request is cast to Response to read its status line.
			if (isRequest)
			{
				firstLine = ((Request)message).RequestLine.SIPStringPart();
			}
			else
			{
				firstLine = ((Response)message).StatusLine.SIPStringPart();
			}

			return new SIPMessageInfo()
			{
                IsRequest = isRequest,
                FirstLine = firstLine,
                Headers = headers,
                Body = message.Body
			};
		}
	}
}
