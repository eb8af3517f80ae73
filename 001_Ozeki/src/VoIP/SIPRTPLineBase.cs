/*
 * Client-side configuration contracts. ISIPClient exposes its account, registration info and
 * state, subscriptions, custom properties and a registration-change event, and reads its settings
 * through Config. The configuration type holds local address and port, transport, SRTP mode,
 * expiration and keep-alive settings. A factory builds a SIPUAC from a PhoneLineConfiguration and
 * can fix the local IP.
 */
using System;
using System.Net;
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public enum KeepAliveMode
    {
        /// <summary>
        /// NONE is 0, so an unset KeepAliveMode reads as NONE.
        /// </summary>
        NONE,
        REGISTER,
        OPTIONS
    }

    public interface ISIPClient : ISIPClientConfigurable
    {
        SIPAccount SIPAccount { get; }
        RegInfo RegistrationInfo { get; }
        RegState RegState { get; }
        ISourceIdentifier SourceIdentifier { get; set; }
        ISIPSubscriptionManager Subscription { get; }
        Ozeki.Common.PropertyCollection CustomProperties { get; }
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
    }

    public interface ISIPClientConfigurable
    {
        ISIPClientConfiguration Config { get; }
    }

    public interface ISIPClientConfiguration : ISIPConfiguration
    {
        SIPAccount SIPAccount { get; }
        string LocalAddress { get; }
        int LocalPort { get; }
        TransportType TransportType { get;  }
        /// <summary>
        /// SRTPMode, KeepAliveMode and KeepAliveInterval are the only settable members of this
        /// configuration.
        /// </summary>
        SRTPMode SRTPMode { get; set;}
        int ExpirationTime { get; }
        int RegisterBeforeExpires { get;  }
        KeepAliveMode KeepAliveMode { get; set; }
        int KeepAliveInterval { get; set; }
    }

    public interface ISIPClientFactory
    {
        SIPUAC Create(PhoneLineConfiguration config);
        void SetFixLocalIP(string localIP);
    }
}
