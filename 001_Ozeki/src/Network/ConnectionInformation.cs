/*
 * Holds an endpoint change from an optional old IP endpoint to a new one, with a settable Result
 * flag that starts out true.
 */
using System.Net;

namespace Ozeki.Network {
    internal class ConnectionInformation
    {
        public ConnectionInformation(IPEndPoint oldEndPoint, IPEndPoint newEndPoint)
        {
            OldEndPoint = oldEndPoint;
            NewEndPoint = newEndPoint;
            Result = true;
        }

        public IPEndPoint? OldEndPoint { get; private set; }
        public IPEndPoint NewEndPoint { get; private set; }
        public bool Result { get; set; }
    }
}
