/*
 * Holds a property snapshot of one registered SIP extension: identity, auth name, contact, user
 * agent, expiry, last register date and transport endpoints. It is filled from a live extension
 * when making a backup, and turned back into a TransportInfo when restoring.
 */
using System;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPExtensionBackupInfo : EventArgs
    {
        public String ExtensionID { get; set; }
        public String Type { get; set; }
        public SIPAddress Identity { get; set; }
        public String AuthName { get; set; }
        public TransportBackupInfo Transport { get; set; }
        public Int32 Expires { get; set; }
        public DateTime? LastRegisterDate { get; set; }
        public SIPAddress Contact { get; set; }
        public String UserAgent { get; set; }
        /// <summary>
        /// Lets a record be built empty and then filled through the property setters.
        /// </summary>
        public SIPExtensionBackupInfo()
        {
        }
        public SIPExtensionBackupInfo(ISIPExtension sipExtension)
        {
            ExtensionID = sipExtension.ExtensionID;
            Type = sipExtension.Type;
            Identity = sipExtension.InstanceInfo.Identity;
            Contact = sipExtension.InstanceInfo.Contact;
            AuthName = sipExtension.AuthName;
            UserAgent = sipExtension.InstanceInfo.UserAgent;
            Expires = sipExtension.InstanceInfo.RegInfo.Expires;
            LastRegisterDate = sipExtension.InstanceInfo.RegInfo.LastRegisterDate;
            // The endpoints are wrapped in new EndpointBackupInfo objects and stored with the
            // protocol, rather than keeping the live transport object.
            var transport = sipExtension.InstanceInfo.Transport;
            var transportBackupInfo = new TransportBackupInfo();
            transportBackupInfo.LocalEndPoint = new EndpointBackupInfo(transport.LocalEndPoint);
            transportBackupInfo.RemoteEndPoint = new EndpointBackupInfo(transport.RemoteEndPoint);
            transportBackupInfo.Protocol = transport.Protocol;
            Transport = transportBackupInfo;
        }

        internal TransportInfo GetTransportInfo()
        {
            // Returns null when no transport was stored, or when ToTransportInfo cannot rebuild
            // both endpoints. Callers treat null as a record that cannot be restored.
            if (Transport == null)
                return null;
            return Transport.ToTransportInfo();
        }
    }
}
