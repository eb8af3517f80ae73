/*
 * Holds the SIP stack settings: user agent name, registration expiry, SDP session name, session
 * timer, authentication realm, nonce expiry and warning text, NAT configuration and query
 * interval, certificates, codecs, video quality and SRTP mode. INotifyPropertyChanged lets
 * listeners react when any of these change.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Network;

    public interface IConfigurator : INotifyPropertyChanged
    {
        string Server_UserAgentName { get; set; }

        int Registration_DefaultExpireTime { get; set; }

        string SDP_SessionName { get; set; }

        int SessionTimerInterval { get; set; }

        int Authentication_NonceExpirationTime { get; set; }

        string Authentication_Realm { get; set; }

        string Authentication_UnauthWarningMessage { get; set; }

        IEnumerable<Endpoint> ListenedEndpoints { get; }

        NatConfiguration NatConfiguration { get; set; }

        int NatQueryInterval { get; set; }

        List<CertificateInfo> Certificates { get; set; }

        IEnumerable<CodecInfo> Codecs { get; }
        
        VideoQuality VideoEncoderQuality { get; set; }

        SRTPMode SRTPMode { get; set; }

        /// <summary>
        /// Codecs are enabled or disabled by their payload type number, not by a codec object.
        /// </summary>
        void EnableCodec(int payloadType);

        void DisableCodec(int payloadType);
    }
}
