/*
 * Contact "q" parameter that keeps its text value plus two numbers, the second optional, in Q.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class CpqParam : ContactParams, ISIPMessagePart
    {
        public OzTuple<int, int?> Q { get; private set; }

        public CpqParam(string val, int q0, int? q1) : base("q", val)
        {
            Q = new OzTuple<int, int?>(q0, q1);
        }
    }
}
