/*
 * Value produced by a header mapping. The value constructor sets Modified to true, and the empty
 * one leaves it false.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class CallHeaderMappingResult
    {
        public string Value { get; set; }
        public bool Modified { get; set; }

        public CallHeaderMappingResult()
        {

        }

        public CallHeaderMappingResult(string value)
        {
            this.Value = value;
            this.Modified = true;
        }
    }
}
