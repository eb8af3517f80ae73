/*
 * Mutable holder for a media description comparison: network and protocol compatibility flags plus
 * nested lists of codec descriptions.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    public class MediaDescriptionCompareResult
    {
        public Boolean IsNetworkCompatible { get; set; }

        public Boolean IsMediaProtocolCompatible { get; set; }

        public List<List<CodecDescription>> SupportedCodecs { get; set; }
    }
}
