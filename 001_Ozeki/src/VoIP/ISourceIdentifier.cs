/*
 * A single pluggable check whose bool tells whether a request's info identifies the given
 * user-agent instance.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISourceIdentifier
    {
        bool Identify(SIPUAInstanceInfo instanceInfo, SIPRequestInfo info);
    }
}
