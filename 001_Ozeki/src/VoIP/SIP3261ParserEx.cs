/*
 * Gives each thread its own SIP3261Parser and replays every extension factory registered so far
 * into a thread's parser when that thread first parses or registers; registering afterwards
 * updates only the calling thread's parser and the shared factory set.
 */
using System.Collections.Generic;
using System.Threading;

namespace Ozeki.VoIP
{
    public class SIP3261ParserEx : ISIPParser
    {
        private readonly ThreadLocal<SIP3261Parser> parser;
        private Dictionary<int, AbstractExtensionFactory> Factories = new Dictionary<int, AbstractExtensionFactory>();

        public SIP3261ParserEx()
        {
            // CreateParser runs once per thread, on that thread's first access to Value.
            parser = new ThreadLocal<SIP3261Parser>(CreateParser);
        }

        private SIP3261Parser CreateParser()
        {
            var newParser = new SIP3261Parser();
            lock (Factories)
            {
                if (Factories.Count != 0)
                {
                    foreach (var factory in Factories.Values)
                        newParser.RegisterParserExtension(factory);
                }
            }
            return newParser;
        }

        public SIPMessage Parse(string message)
        {
            return parser.Value.Parse(message);
        }

        public IEnumerable<SIPMessage> ParseMany(string messages)
        {

            return parser.Value.ParseMany(messages);
        }

        public SIPParserExtension RegisterParserExtension(AbstractExtensionFactory factory)
        {
            var threadParser = parser.Value;
            lock (Factories)
            {
                // Duplicates are judged by hash code, so a factory whose hash matches a stored one
                // is skipped for later threads but still registered on this thread's parser.
                if(!Factories.ContainsKey(factory.GetHashCode()))
                    Factories.Add(factory.GetHashCode(), factory);
            }
            return threadParser.RegisterParserExtension(factory);
        }
    }
}
