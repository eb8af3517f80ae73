/*
 * Decides which extension an incoming SIP request belongs to. The lookup order is: an instance
 * known to the UA instance container, then an entry in the UAS authentication container, then the
 * owner of an existing call found through the call helper. The overload returning ISIPExtension
 * goes further: it matches registered SIP trunks by remote endpoint and, failing that, builds a
 * new SIPExtension from the request's Contact and adds it to the UA instance container. GetExpires
 * supplies the expiry for a new extension created from a REGISTER.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    internal class SIPExtensionIdentifier
    {
        private ISIPExtensionRegisterContainer _sipExtensionContainer;
        private AuthContainerUAS _authContainer;
        private DependencyContainer _dependencyContainer;
        private IConfigurator _configurator;
        private UAInstanceContainer _uaContainer;
        private ILog _logger;
        private CallHelper _callHelper;
        /// <summary>
        /// Filled by ExtensionManager.RegisterSIPTrunk, and consulted here only after the
        /// container, authentication and dialog lookups all miss.
        /// </summary>
        private SIPTrunkContainer _sipTrunkContainer;

        public SIPExtensionIdentifier(DependencyContainer container)
        {
            this._dependencyContainer = container;
            this._sipExtensionContainer = container.Resolve<ISIPExtensionRegisterContainer>();
            this._authContainer = container.Resolve<AuthContainerUAS>();
            this._configurator = container.Resolve<IConfigurator>();
            this._uaContainer = container.Resolve<UAInstanceContainer>();
            this._callHelper = container.Resolve<CallHelper>();
            this._sipTrunkContainer = container.Resolve<SIPTrunkContainer>();

            // Each successful container or authentication lookup, and each new extension, is
            // logged under this logger name with code 0.
            this._logger = LogManager.GetLogger("SIP.UserAgent");
        }

        public ISIPExtension GetOrCreateExtension(Request req, bool tryRemoteFirst = true)
        {
            ISIPExtension extension = GetExtension(req, tryRemoteFirst);
            if (extension != null)
            {
                return extension;
            }
            extension = GetExtensionFromDialog(req);
            if(extension != null)
            {
                return extension;
            }

            // Contact and client ID are read before the trunk check because the trunk branch also
            // needs them: the contact refreshes the trunk's stored contact, and the client ID is
            // its key in the UA instance container.
            SIPAddress contact = req.GetContact();
            SIPClientID clientInfo = SIPClientID.FromRequestUAS(req);


            ISIPExtension sipTrunkExtension = _sipTrunkContainer.Get(req);
            if (sipTrunkExtension != null)
            {
                // A request without a Contact still matches a trunk; the trunk simply keeps its
                // previous contact.
                if (contact != null)
                {
                    sipTrunkExtension.InstanceInfo.SetContact(contact);
                }
                _uaContainer.AddUAS(clientInfo, sipTrunkExtension);
                return sipTrunkExtension;
            }


            // Outside the trunk path, a request with no Contact yields null, because the new
            // extension is built around that address.
            if (contact == null)
            {
                return null;
            }

            // Non-REGISTER requests get the configured default, 3600 unless changed. For REGISTER,
            // GetExpires with the default enabled and no contact filter reads the Expires header
            // and then the first Contact entry's expires parameter.
            int sipExpireTime = this._configurator.Registration_DefaultExpireTime;

            if (req.RequestLine.Method.Type == MethodType.Register)
            {
                sipExpireTime = GetExpires(req, useDefaultValue: true, contact: null);
            }            
            
            SIPUASInstanceInfo uasInfo = new SIPUASInstanceInfo(clientInfo, contact);
            // The new instance is marked active and updated from this request before the extension
            // is built over it.
            uasInfo.UpdateActiveState(true);
            uasInfo.Update(req);

            // The configuration is keyed by the user name of the client ID, while its identity is
            // taken from the instance info just updated.
            SIPExtensionConfiguration config = new SIPExtensionConfiguration(clientInfo.Identity.UserName);
            config.Identity = uasInfo.Identity;
            config.Configurator = _configurator;

            extension = new SIPExtension(
                uasInfo,
                sipExpireTime,
                config,
                _dependencyContainer
                );
            // Stored in the UA instance container under the instance's own client ID.
            _uaContainer.AddUAS(uasInfo.ClientID, extension);

            LogManager.LogWithCode(this._logger, 0, new object[]
            {
				string.Format("New extension {0} ({1})", clientInfo, req.RequestLine.Method.Token)
			});
            return extension;
        }

        /// <summary>
        /// Client-side counterpart: it runs the same container, authentication and dialog lookups,
        /// but never creates anything and returns null when all three miss.
        /// </summary>
        public ISIPClientExtension GetOrCreateExtension(Request req)
        {
            ISIPClientExtension extension = GetExtension(req);
            if (extension != null)
            {
                return extension;
            }
            extension = GetClientExtensionFromDialog(req);
            if(extension != null)
            {
                return extension;
            }
            

            return null;
        }

        /// <summary>
        /// Returns the owner of the call the request belongs to. It returns null when no call
        /// matches or when the owner is not an ISIPExtension.
        /// </summary>
        private ISIPExtension GetExtensionFromDialog(Request req)
        {
            IBaseSIPCall call = _callHelper.GetCall(req);
            if (call == null)
            {
                return null;
            }
            return call.BasicInfo.Owner as ISIPExtension;
        }

        /// <summary>
        /// Same lookup as GetExtensionFromDialog, but cast to ISIPClientExtension, so a call owned
        /// by an extension of another kind gives null.
        /// </summary>
        private ISIPClientExtension GetClientExtensionFromDialog(Request req)
        {
            IBaseSIPCall call = _callHelper.GetCall(req);
            if (call == null)
            {
                return null;
            }
            return call.BasicInfo.Owner as ISIPClientExtension;
        }

        [Obsolete("Refactor: at kell tenni mashova ezek beallitasat (az InviteUAS-ban lenne a legjobb)")]
        private void SetUserAgentName(Request req, SIPExtension ext)
        {
        }

        /// <summary>
        /// The UA container entry wins over the authentication container. A stored object that is
        /// not an ISIPClientExtension counts as a miss, and the search moves on.
        /// </summary>
        public ISIPClientExtension GetExtension(Request req)
        {
            SIPClientID clientInfo = SIPClientID.FromRequestUAS(req);

            ISIPClientExtension extension = _uaContainer.GetUAS(req) as ISIPClientExtension;

            if (extension != null)
            {
                LogManager.LogWithCode(this._logger, 0, new object[] 
					{
						string.Format("Registered {0}", clientInfo)
					});
                return extension;
            }

            extension = _authContainer.TryGetValue(clientInfo) as ISIPClientExtension;

            if (extension != null)
            {
                LogManager.LogWithCode(this._logger, 0, new object[] 
					{
						string.Format("Authenticated {0}", clientInfo)
					});
                return extension;
            }
            
            
            return null;
        }

        public ISIPExtension GetExtension(Request req, bool tryRemoteFirst = true)
        {
            SIPClientID clientInfo = SIPClientID.FromRequestUAS(req);

            ISIPExtension extension = _uaContainer.GetUAS(req) as ISIPExtension;

            if (extension != null)
            {
                LogManager.LogWithCode(this._logger, 0, new object[] 
					{
						string.Format("Registered {0}", clientInfo)
					});
                return extension;
            }

            // The authentication entry must be the concrete SIPExtension class. Any other
            // ISIPExtension implementation stored there gives null.
            extension = _authContainer.TryGetValue(clientInfo) as SIPExtension;

            if (extension != null)
            {
                LogManager.LogWithCode(this._logger, 0, new object[] 
					{
						string.Format("Authenticated {0}", clientInfo)
					});
                return extension;
            }
            
            
            return null;
        }

        private ISIPExtension GetExtensionFromSameRemote(SIPAddress contact, SIPClientID clientInfo, string fromUserName)
        {
            IEnumerable<ISIPExtension> extensionsFromSameRemote = _sipExtensionContainer.GetExtensions(clientInfo.TransportInfo);

            if (!extensionsFromSameRemote.Any())
                return null;

            if (clientInfo.AuthName != null)
            {
                foreach (ISIPExtension item in extensionsFromSameRemote)
                {
                    if (item.AuthName == clientInfo.AuthName)
                    {
                        return item;
                    }
                }
            }


            if (contact != null)
            {
                foreach (ISIPExtension item in extensionsFromSameRemote)
                {
                    if (item.InstanceInfo.Contact.ContactCompare(contact))
                    {
                        return item;
                    }
                }
            }

            foreach (ISIPExtension item in extensionsFromSameRemote)
            {
                if (item.InstanceInfo.Identity.UserName == fromUserName)
                {
                    return item;
                }
            }

            return null;
        }




        /// <summary>
        /// Starts from the configured default when useDefaultValue is true, otherwise -1, and an
        /// Expires header replaces that value. With no Contact header, or a "*" contact, this value
        /// is returned. Otherwise the first contact entry is taken, or the one matching contact
        /// when given, and an integer expires parameter on it wins. Example: default 3600, Expires:
        /// 1800 and a Contact with expires=600 give 600; without that parameter the result is 1800.
        /// </summary>
        [Obsolete("Refactor: biztos erre is van valami helper valahol")]
        internal int GetExpires(Request req, bool useDefaultValue = false, SIPAddress contact = null)
        {
            int expireTime = useDefaultValue ? _configurator.Registration_DefaultExpireTime : -1;

            ExpiresHeader expHeader = req.GetHeader(HeaderType.Expires) as ExpiresHeader;

            if (expHeader != null)
            {
                expireTime = expHeader.DeltaSeconds;
            }            

            Contact contactHeader = req.GetHeader(HeaderType.Contact) as Contact;

            if (contactHeader == null)
                return expireTime;

            if (contactHeader.IsStar)
                return expireTime;

            ContactParam header = null;

            if (contact == null)
            {
                header = contactHeader.ContactParam.FirstOrDefault();
            }
            else
            {
                foreach (ContactParam con in contactHeader.ContactParam)
                {
                    // Entries are compared with contact in its addr-spec form. If none matches,
                    // the value from the Expires header or the default is returned.
                    if (con.Address.Equals(contact.AsAddrSpec()))
                    {
                        header = con;
                        break;
                    }
                }
            }

            if (header == null)
                return expireTime;

            foreach (var item in header.ContactParams)
            {
                // The parameter name is compared case-insensitively. Only the first expires
                // parameter is considered, and a non-numeric value leaves expireTime unchanged.
                if (item.Name.ToLower() == "expires")
                {
                    int expires;
                    if (!int.TryParse(item.Value, out expires))
                        break;

                    expireTime = expires;
                    break;
                }
            }

            return expireTime;
        }

        internal SIPExtension GetExtension(Response resp, bool tryRemoteFirst = true)
        {
            return null;
        }
    }
}
