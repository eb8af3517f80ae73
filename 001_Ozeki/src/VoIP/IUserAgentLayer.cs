/*
 * Protocol layer for user agents with a settable ServerMode flag and three registration overloads,
 * one each for general, client-side and server-side extensions.
 */
using System.Runtime.CompilerServices;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface IUserAgentLayer : ISIPProtocolLayer
    {
        bool ServerMode { get; set; }
        void RegisterUserAgentExtension(IUserAgentExtension userAgentExtension);
        void RegisterUserAgentExtension(IUACExtension uacExtension);
        void RegisterUserAgentExtension(IUASExtension uasExtension);
    }
}
