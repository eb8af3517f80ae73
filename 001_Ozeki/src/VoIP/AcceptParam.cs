/*
 * Wraps a CpqParam as a generic "q" parameter carrying its value.
 */
namespace Ozeki.VoIP
{
    internal class AcceptParam : GenericParam
    {
        public CpqParam Q { get; private set; }

        public AcceptParam(CpqParam q) : base("q", q.Value)
        {
            Q = q;
        }
    }
}
