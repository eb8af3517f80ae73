/*
 * Saves and restores registered SIP extensions. Backup takes a snapshot of every extension in the
 * register container whose registration is required and stores each as a SIPExtensionBackupInfo
 * record. Restore walks such records and discards any that are expired, incomplete, not UDP, or
 * bound to an endpoint the configurator does not listen on. For each remaining record it recreates
 * the server transport, rebuilds the extension and asks the PBX to accept it. On success it
 * registers the extension and adds it to the user agent container. All collaborators come from the
 * dependency container passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPBackupManager : ISIPBackupService
    {
        private ISIPExtensionRegisterContainer _sipExtensionRegisterContainer;
        private ISIPTransportLayer _sipTransportLayer;
        private DependencyContainer _dependencyContainer;
        private IRegistrar _registrar;
        private IPBXBase _pbxBase;
        private IConfigurator _config;
        private UAInstanceContainer _uaContainer;

        public void Restore(SIPBackupInfo backupInfo)
        {
            // A null backup or a null extension list restores nothing. Each record is restored on
            // its own, so one bad record does not stop the rest.
            if (backupInfo == null)
                return;
            if (backupInfo.Extensions == null)
                return;
            foreach (var extensionInfo in backupInfo.Extensions)
            {
                restoreExtension(extensionInfo);
            }
        }

        private void restoreExtension(SIPExtensionBackupInfo extensionInfo)
        {
            TransportInfo transportInfo;
            Endpoint localEndPoint;
            if (!isBackupInfoValid(extensionInfo, out transportInfo, out localEndPoint))
                return;
            var id = new SIPClientID(transportInfo, extensionInfo.Identity, extensionInfo.AuthName);
            // The transport must exist before the extension is built. If it cannot be created, the
            // record is skipped.
            if (!_sipTransportLayer.CreateServerTransport(transportInfo))
                return;
            var configuration = new SIPExtensionConfiguration(extensionInfo.ExtensionID);
            configuration.Configurator = _config;
            var instanceInfo = new SIPUASInstanceInfo(id, extensionInfo.Contact)
            {
                UserAgent = extensionInfo.UserAgent,
                RegInfo = { LastRegisterDate = extensionInfo.LastRegisterDate, Expires = extensionInfo.Expires }
            };
            instanceInfo.UpdateActiveState(true);
            var extension = new SIPExtension(instanceInfo, extensionInfo.Expires, configuration, _dependencyContainer);
            extension.AuthName = extensionInfo.AuthName;
            // When the PBX rejects the registration, the transport opened above is removed again,
            // so a refused record leaves no transport behind.
            if (_pbxBase.OnRegisterReceived(extension, extension.InstanceInfo.Identity, extensionInfo.Expires).Status != RegisterStatus.OK)
            {
                _sipTransportLayer.RemoveTransport(transportInfo);
                return;
            }
            // The registrar is updated first, then the user agent container. Both use the same
            // client ID, built from the transport, identity and auth name.
            _registrar.RegisterExtension(extension, true);
            _uaContainer.AddUAS(id, extension);
        }

        private bool isBackupInfoValid(SIPExtensionBackupInfo extensionInfo, out TransportInfo transportInfo, out Endpoint localEndPoint)
        {
            transportInfo = null;
            localEndPoint = null;
            if (!ValidRegistration(extensionInfo))
                return false;
            transportInfo = extensionInfo.GetTransportInfo();
            if (transportInfo == null || transportInfo.RemoteEndPoint == null || transportInfo.LocalEndPoint == null)
                return false;
            if (extensionInfo.Contact == null)
                return false;
            localEndPoint = transportInfo.LocalToEndpoint();
            // A record can be restored only if its local endpoint is still one of the
            // configurator's listened endpoints.
            if (!_config.ListenedEndpoints.Contains(localEndPoint))
                return false;
            return true;
        }

        private bool ValidRegistration(SIPExtensionBackupInfo info)
        {
            if (!info.LastRegisterDate.HasValue)
                return false;
            // Example: a record registered 100 seconds ago with Expires 60 gives register date
            // plus 60 s, which is before now, so it is dropped. With Expires 3600 it passes.
            if (info.LastRegisterDate.Value.AddSeconds(info.Expires) < DateTime.Now)
                return false;
            if (info.Identity == null)
                return false;
            if (string.IsNullOrEmpty(info.Identity.UserName))
                return false;
            if (string.IsNullOrEmpty(info.Identity.Address))
                return false;
            if (string.IsNullOrEmpty(info.AuthName))
                return false;
            if (info.Contact == null)
                return false;
            if (string.IsNullOrEmpty(info.Contact.Address))
                return false;
            if (info.Transport == null)
                return false;
            // Only UDP registrations are restored; any other protocol rejects the record.
            if (info.Transport.Protocol != TransportType.Udp)
                return false;
            if (info.Transport.RemoteEndPoint == null)
                return false;
            if (info.Transport.LocalEndPoint == null)
                return false;
            return true;
        }

        public SIPBackupManager(DependencyContainer container)
        {
            _dependencyContainer = container;
            _sipExtensionRegisterContainer = container.Resolve<ISIPExtensionRegisterContainer>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _pbxBase = container.Resolve<IPBXBase>();
            _registrar = container.Resolve<IRegistrar>();
            _config = container.Resolve<IConfigurator>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
        }

        public virtual SIPBackupInfo Backup()
        {
            var extensions = new List<SIPExtensionBackupInfo>();
            foreach (var extension in _sipExtensionRegisterContainer.GetAllExtensions())
            {
                // Extensions whose registration is not required are left out of the backup.
                if (extension.InstanceInfo.RegInfo.RegistrationRequired)
                    extensions.Add(new SIPExtensionBackupInfo(extension));
            }
            return new SIPBackupInfo
            {
                Extensions = extensions
            };
        }
    }
}
