/*
 * User-agent instance contracts. An instance returns managers by type, issues CSeq numbers,
 * recognizes requests and builds request URIs from dial info. Common client data covers instance
 * info, base configuration and inbound and outbound header mappers. The configuration holds header
 * mappings, NAT settings and two flags, and a factory creates server-side instances from instance
 * info and configuration.
 */
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface IUserAgentInstance : ISIPClientCommon
    {
        /// <summary>
        /// The class constraint limits T to reference types.
        /// </summary>
        T GetManager<T>() where T : class;
        int GetNextCSeq();
        bool Recognize(Request req);
        SIPAddress GetRequestURI(InternalDialInfo dialedInfo);
    }

    public interface ISIPClientCommon
    {
        SIPUAInstanceInfo InstanceInfo { get; }
        ISIPConfiguration BaseConfig { get; }
        OutboundCallHeaderMapper OutboundCallHeaderMapper { get; }
        InboundCallHeaderMapper InboundCallHeaderMapper { get; }
    }

    public interface ISIPConfiguration
    {
        InboundCallHeaderMapping InboundCallMapping { get; set; }
        IOutboundCallHeaderMapping OutboundCallMapping { get; set; }
        INatConfiguration NatConfig { get; }
        bool UseOutboundProxyAddress { get; }
        bool ExplicitIdentity { get; }
    }

    public interface IUserAgentInstanceFactory
    {
        IUserAgentInstance CreateUAS(SIPUAInstanceInfo info, ISIPConfiguration config);
    }
}
