/*
 * Splits a string into consecutive pieces of random length, 10 to 34 characters, with the last
 * piece holding whatever remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Common
{
    internal class MessageFragmenter
    {
        public static List<string> FragmentMessage(string message)
        {
            Random random = new Random();
            int done = 0;
            int from = 0;
            var fragments = new List<string>();
            while (done != message.Length)
            {
                int packetLength = random.Next(10, 35);
                // Example: for 50 characters, lengths 20 then 34 give pieces of 20 and 30
                // characters, since the second length reaches past the end. An empty message
                // returns an empty list.
                if(message.Length < from + packetLength || message.Length == from + packetLength)
                {
                    fragments.Add(message.Substring(from, message.Length - from));
                    done = message.Length;
                }
                else if (message.Length > from + packetLength)
                {
                    fragments.Add(message.Substring(from, packetLength));
                    done += packetLength;
                    from += packetLength;
                }
            }
            return fragments;
        }
    }
}
