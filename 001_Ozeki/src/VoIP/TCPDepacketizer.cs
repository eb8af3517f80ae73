using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An implementation of the <see cref="ISIPDepacketizer"/> interface for parsing <see cref="TCPTransport"/> received raw messages.
    /// </summary>
    internal class TCPDepacketizer : ISIPDepacketizer
    {
        private ISIPParser parser;
        private string buffer;
        /// <summary>
        /// Holds at most one unfinished tail of stream data, waiting to be joined with the next
        /// read.
        /// </summary>
        private List<String> _msgBuffer; //! buffer for messages
        private object sync;

        /// <summary>
        /// Instantiates a new <see cref="TCPDepacketizer"/> class.
        /// </summary>
        /// <param name="sipParser"></param>
        public TCPDepacketizer(ISIPParser sipParser)
	    {
            parser = sipParser;
            _msgBuffer = new List<String>();
            sync = new object();
	    }

        /// <summary>
        /// Parses a raw message to an array of <see cref="SIPMessage"/> objects.
        /// </summary>
        /// <param name="input">The raw SIP message.</param>
        /// <returns>A (generic) collection of <see cref="SIPMessage"/> received by the <see cref="TCPTransport"/>.</returns>
        public IEnumerable<SIPMessage> ReceivePacket(string input)
        {
            List<SIPMessage> messages = new List<SIPMessage>();
            List<string> messageTexts = ReceiveMessageTexts(input);

            if (messageTexts == null)
            {
                return messages;
            }

            foreach (String str in messageTexts)
            {
                SIPMessage sipMessage = parser.Parse(str);
                if (sipMessage != null)
                    messages.Add(sipMessage);
            }

            return messages;
        }

        /// <summary>
        /// Parses a raw message to an array of strings.
        /// </summary>
        /// <param name="input">The raw SIP message.</param>
        /// <returns>A (generic) list of messages received by the <see cref="TCPTransport"/>.</returns>
        private List<string> ReceiveMessageTexts(string input)
        {
            // The lock keeps the read of the pending tail and the store of the new one atomic when
            // reads arrive on several threads.
            lock (sync)
            {
                DepacketizerResult result;
                // Input starting with three upper-case letters is taken as the start of a new
                // message (a method name or the SIP version token), so any pending tail is
                // skipped. Otherwise the tail is prepended, e.g. a stored "INVITE
                // ...Content-Length: 10\r\n\r\nabc" plus "defghij" gives one complete message.
                if (input.Length >= 3 && Char.IsUpper(input[0]) && Char.IsUpper(input[1]) && Char.IsUpper(input[2]) || _msgBuffer.Count == 0)
                {
                    _msgBuffer.Clear();
                    result = SplitMessages(input);
                }
                else
                {
                    String newStr = _msgBuffer[0] + input;
                    result = SplitMessages(newStr);
                    // The tail is dropped after it has been merged; the skip branch drops it
                    // without merging.
                    _msgBuffer.RemoveAt(0);
                }
                // Only a non-empty leftover is kept, so a read that ends exactly on a message
                // boundary leaves nothing pending.
                if (!String.IsNullOrEmpty(result.Remaining))
                {
                    _msgBuffer.Add(result.Remaining);
                }
                return result.Messages;
            }
        }

        /// <summary>
        /// Parses a raw message to an array of strings and returns a class that also contains the remaining bytes.
        /// </summary>
        /// <param name="input">The raw SIP message.</param>
        /// <returns>A wrapper class which contains the parsed string messages and the remaining bytes.</returns>
        private DepacketizerResult SplitMessages(string input)
        {
            DepacketizerResult result = new DepacketizerResult();

            int currIndex = 0;
            // Messages are cut one after another from the same read; a message that is not yet
            // complete stops the loop and the rest of the text becomes the leftover.
            while (currIndex < input.Length)
            {
                string str = input.Substring(currIndex, input.Length - currIndex);
                string msg = Parse(str);

                if (String.IsNullOrEmpty(msg))
                {
                    result.Remaining += str;
                    return result;
                }
                else
                {
                    result.Messages.Add(msg);
                }
                // Parse returns the exact text it consumed, so advancing by its length lands on
                // the next message.
                currIndex += msg.Length;
            }

            return result;
        }

        /// <summary>
        /// Parses one SIP message from a String. If it is not a complete message returns a null reference.
        /// </summary>
        /// <param name="msg">The string to be parsed.</param>
        /// <returns>Null reference in case of error (message out of reach) and an sipmessage in other case.</returns>
        private string Parse(string msg)
        {
            if (msg == String.Empty)
            {
                return null;    //! recvd message has zero length
            }
            // The search key is "\n\r\n", the end of the blank line after the headers, so a header
            // block without it is still incomplete.
            int headerend = msg.IndexOf("\n\r\n"); //! end of the message header
            if (headerend < 0)
            {
                return null; //! a complete message header must be there for us to parse and wait for the  rest of the body upon more receives
            }

            if (headerend > 0 || headerend == 0)
            {
                //! there is at least one SIP message

                string header = msg.Split(new string[] { "\n\r\n" }, StringSplitOptions.None)[0]; //! separate the L7 info of the packet from the L8 info (the body)

                {
                    var headerString = header.ToLower();
                    // need to add the end marker back, because split removes it
                    header += "\n\r\n";

                    // The check is made on the lower-cased copy, so header names match in any
                    // case; with no Content-Length the message is taken to be headers only.
                    if (!Regex.IsMatch(headerString, @"(?:^|\n)(?:content-length|l)[ \t]*:"))
                    {
                        // the message doesn't contain a body, return it.
                        return header;
                    }

                    int contentlength = GetContentLength(headerString);

                    if (contentlength == 0)
                    {
                        return header;
                    }

                    var body = String.Empty;
                    // the message contains a body, let's extract it.
                    if (msg.Length < header.Length + contentlength)
                    {
                        // the length is smaller than expected, wait for the rest to arrive
                        return null;
                    }

                    // Only contentlength characters are taken; any text after them belongs to the
                    // next message.
                    body = msg.Substring(header.Length, contentlength);

                    return header + body;
                }
            }

            return null;
        }

        private int GetContentLength(string token)
        {
            //! Extract the content-length from the SIP message
            var clstring = "content-length:";
            int clindex = Regex.Match(token, @"(?:^|\n)(?:content-length|l)[ \t]*:").Index;

            // The value is read up to the next carriage return after the first Content-Length
            // header (full or compact name) in the lower-cased header.
            string contentLengthString = token.Substring(clindex, token.Length - clindex).Split(Convert.ToChar("\r"))[0];
            Match ts = Regex.Match(contentLengthString, @"\d+");
            int contentlength;
            // A missing or unreadable number leaves contentlength at 0, so the message is treated
            // as having no body.
            Int32.TryParse(ts.Value, out contentlength);

            return contentlength;
        }
    }

    /// <summary>
    /// A wrapper class to enable the depacketization result on multiple objects.
    /// Contains the messages and the remaining bytes.
    /// </summary>
    internal class DepacketizerResult
    {
        /// <summary>
        /// Parsed messages.
        /// </summary>
        public List<string> Messages { get; set; }

        /// <summary>
        /// Remaining bytes.
        /// </summary>
        public string Remaining { get; set; }

        /// <summary>
        /// Instantiates a new <see cref="DepacketizerResult"/> class.
        /// </summary>
        public DepacketizerResult()
        {
            this.Messages = new List<string>();
            this.Remaining = "";
        }
    }
}
