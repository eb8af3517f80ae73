namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Network;

    public class UserSIPInfo : EventArgs
    {
        public SIPCallBasicInfo Info
        {
            get;
            set;
        }

        public INatConfiguration SDPNatConfig
        {
            get;
            set;
        }

        public string RemoteAddress
        {
            get
            {
                if (Info == null)
                    return "127.0.0.1";

                // Info.TransportInfo must be non-null here; only RemoteEndPoint is checked.
                if (Info.TransportInfo.RemoteEndPoint != null)
                {
                    return Info.TransportInfo.RemoteEndPoint.Address.ToString();
                }
                else
                {
                    if (Info.CallID.Contains("@"))
                    {
                        return Info.CallID.Split('@')[1];
                    }
                    return string.Empty;
                }
            }
        }

        public string PBXAddress
        {
            get
            {
                if (Info == null)
                    return "127.0.0.1";

                return Info.Owner.InstanceInfo.Identity.Address;
            }
        }
    }
}
