/*
 * Event data carrying the CodecDescription of a payload type change, fixed at construction.
 */
using System;

namespace Ozeki.Media
{
    public class PayloadTypeChangedEventArgs : EventArgs
    {
        public CodecDescription CodecDescription { get; private set; }

        public PayloadTypeChangedEventArgs(CodecDescription desc)
        {
            this.CodecDescription = desc;
        }
    }
}
