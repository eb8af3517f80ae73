/*
 * Holds the two calls of a session, its ring time and a lock object created per instance, all
 * fixed at construction.
 */
namespace Ozeki.VoIP
{
    public class SessionVariables
    {
        public ISessionCall Caller { get; private set; }
        public ISessionCall Callee { get; private set; }
        public object Sync { get; private set; }
        public int RingTime { get; private set; }

        public SessionVariables(ISessionCall caller, ISessionCall callee, int ringTime)
        {
            Caller = caller;
            Callee = callee;
            RingTime = ringTime;
            Sync = new object();
        }
    }
}
