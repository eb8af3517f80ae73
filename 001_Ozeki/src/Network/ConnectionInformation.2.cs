/*
 * Carries an old and a new IP endpoint as a pair, plus a settable Result flag that starts out true
 * when the pair is built and can be cleared by whoever handles it.
 */
using System.Net;

#pragma warning disable 1591
#pragma warning disable 67
#pragma warning disable 1573

namespace Ozeki.Network
{
    internal class ConnectionInformation
    {
        public ConnectionInformation(IPEndPoint oldEndPoint, IPEndPoint newEndPoint)
        {
            this.OldEndPoint = oldEndPoint;
            this.NewEndPoint = newEndPoint;
            Result = true;
        }
        public IPEndPoint OldEndPoint { get; private set; }
        public IPEndPoint NewEndPoint { get; private set; }
        public bool Result { get; set; }
    }
}
