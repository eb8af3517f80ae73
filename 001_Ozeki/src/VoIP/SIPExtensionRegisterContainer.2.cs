/*
 * Contracts for PBX-side extensions. A registration container is keyed by SIPClientID, with
 * try-add, try-remove, membership and lookups by key, transport or user address. The extension
 * type adds an auth name, a client ID and password checking, and a backup service produces and
 * restores a SIPBackupInfo.
 */
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public interface ISIPExtensionRegisterContainer : IBindingsContainer
    {
        bool TryAddExtension(SIPClientID key, ISIPExtension client);
        bool TryRemoveExtension(SIPClientID key);
        bool Contains(SIPClientID key);
        ISIPExtension GetExtension(TransportInfo transportInfo);
        /// <summary>
        /// tryRemoteFirst is true unless a caller passes false.
        /// </summary>
        ISIPExtension GetExtension(SIPClientID key, bool tryRemoteFirst = true);
        ICollection<ISIPExtension> GetAllExtensions();
        IEnumerable<ISIPExtension> GetExtensions(SIPAddress user);
        /// <summary>
        /// Unlike the single-result overload with the same TransportInfo argument, this returns
        /// every matching extension.
        /// </summary>
        IEnumerable<ISIPExtension> GetExtensions(TransportInfo transportInfo);
        void ClearExtensionRegistrations();
    }

    public interface ISIPExtension : IPBXSIPClient, IExtensionBase, IUserAgentInstance, ISIPClientCommon
    {
        string AuthName { get; set; }
        SIPClientID ClientID { get; }
        AuthenticationResult CheckPassword(string authName, string password, RequestAuthenticationInfo authInfo);
    }

    public interface ISIPBackupService
    {
        SIPBackupInfo Backup();
        void Restore(SIPBackupInfo info);
    }
}
