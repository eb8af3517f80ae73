/*
 * Parses SDP text with one SDP4566Parser per thread, first making sure the text ends with CRLF.
 */
using System;
using System.Threading;

namespace Ozeki.Media
{
    public class SDPParserEx : ISDPParser
    {
        private ThreadLocal<ISDPParser> threadLocal;

        public SDPParserEx()
        {
            // Each thread gets its own parser, created on its first Value access, so parser
            // instances are never shared between threads.
            threadLocal = new ThreadLocal<ISDPParser>(() => { return new SDP4566Parser(); });
        }

        public SDPMessage Parse(string message)
        {
            // Appends CRLF when it is missing, so an unterminated last line still reaches the
            // parser as a full line; a null message throws here.
            if (!message.EndsWith("\r\n"))
            {
                message = message + "\r\n";
            }

            return threadLocal.Value.Parse(message);
        }
    }
}
