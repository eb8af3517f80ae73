/*
 * Turns received INVITE headers into InviteArgs for an incoming call. CloneHeaders copies call ID,
 * CSeq and media, and takes From as caller ID and the Request-URI as the dialed address. Convert
 * then replaces either address with one rebuilt from the configured inbound mapping. For each
 * side, GetSIPAddress resolves display name, user and host from whatever header field the mapping
 * assigns to each call property, fills gaps from the default address, and builds a new address
 * only if at least one mapped header is present. Otherwise it returns null and the copied address
 * stays.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains methods that convert user dependent inbound SIP call headers to user independent SIP call headers.
    /// </summary>
    public class InboundCallHeaderMapper
    {
        /// <summary>
        /// Its InboundCallMapping decides which SIP header field feeds each call property; it is
        /// read on every Convert.
        /// </summary>
        private ISIPConfiguration sipConfig;
        /// <summary>
        /// Passed to every InviteArgs that CloneHeaders builds.
        /// </summary>
        private string _userID;

        public InboundCallHeaderMapper(string userID, ISIPConfiguration config)
        {
            _userID = userID;

            sipConfig = config;
        }

        /// <summary>
        /// Converts user dependent inbound SIP call headers to user independent SIP call headers.
        /// </summary>
        /// <param name="headers">User dependent inbound SIP call headers.</param>
        /// <returns>Inbound incoming call arguments that contain user independent SIP call headers.</returns>
        public InviteArgs Convert(InviteHeaders headers)
        {
            // Cloning first supplies the defaults, so a side without a usable mapping keeps From
            // or the Request-URI unchanged.
            var args = this.CloneHeaders(headers);

            SIPAddress callerID = this.GetCallerID(headers);
            if (callerID != null)
                args.DialInfo.SIPCallerID = callerID;

            SIPAddress dialedNumber = this.GetDialedNumber(headers);
            if (dialedNumber != null)
                args.DialInfo.SIPDialed = dialedNumber;

            return args;

        }

        /// <summary>
        /// Applies no mapping. The nested DialInfo initializer sets members on the DialInfo
        /// instance the InviteArgs already holds rather than assigning a new one.
        /// </summary>
        public InviteArgs CloneHeaders(InviteHeaders headers)
        {
            var args = new InviteArgs(_userID)
            {
                CallID = headers.CallID,
                CSeq = headers.CSeq,
                MediaDescription = headers.MediaDescription,
                DialInfo =
                {
                    SIPCallerID = headers.From,
                    SIPDialed = headers.RequestURI
                }
            };

            return args;
        }

        /// <summary>
        /// Caller side: default is From; the mapped properties are CallerDisplayName, CallerID and
        /// CallerHostPort.
        /// </summary>
        private SIPAddress GetCallerID(InviteHeaders headers)
        {
            var mappingParams = new InboundMappingParams
            {
                DefaultValue = headers.From,
                DisplayField = CallProperty.CallerDisplayName,
                UserField = CallProperty.CallerID,
                HostField = CallProperty.CallerHostPort
            };

            return this.GetSIPAddress(headers, mappingParams);
        }

        /// <summary>
        /// Dialed side: default is the Request-URI; the mapped properties are CalledDisplayName,
        /// CalledNumber and CalledHostPort.
        /// </summary>
        private SIPAddress GetDialedNumber(InviteHeaders headers)
        {
            var mappingParams = new InboundMappingParams
            {
                DefaultValue = headers.RequestURI,
                DisplayField = CallProperty.CalledDisplayName,
                UserField = CallProperty.CalledNumber,
                HostField = CallProperty.CalledHostPort
            };

            return this.GetSIPAddress(headers, mappingParams);
        }

        /// <summary>
        /// Example: CallerID is mapped to PAssertedIdentity_User and the INVITE carries
        /// P-Asserted-Identity with user 200. userNameFieldExists is true and userName is 200.
        /// Display name and host have no mapping, so they come from From, and the result carries
        /// From's address type and parameters.
        /// </summary>
        private SIPAddress GetSIPAddress(InviteHeaders headers, InboundMappingParams mParams)
        {
            bool displayNameFieldExists;
            var displayName = GetInboundSIPMappingFieldValue(headers, mParams.DisplayField, out displayNameFieldExists);
            // The display name falls back only when the mapped header is absent. If the header
            // exists but has no display name, null is kept.
            if (!displayNameFieldExists && displayName == null)
                displayName = mParams.DefaultValue.DisplayName;

            bool userNameFieldExists;
            // User and host fall back to the default whenever the mapped value is null, whether or
            // not the header exists.
            var userName = GetInboundSIPMappingFieldValue(headers, mParams.UserField, out userNameFieldExists);
            if (userName == null)
                userName = mParams.DefaultValue.UserName;

            bool hostNameFieldExists;
            var hostName = GetInboundSIPMappingFieldValue(headers, mParams.HostField, out hostNameFieldExists);
            if (hostName == null)
                hostName = mParams.DefaultValue.Host;

            // Presence, not a changed value, decides. A mapping to a From or To field always
            // counts as present, so the address is rebuilt even when the values equal the default.
            // The non-short-circuit | has no effect here because all three lookups have already
            // run.
            if (displayNameFieldExists | userNameFieldExists | hostNameFieldExists)
            {
                var modifiedSIPAddress = new SIPAddress(mParams.DefaultValue.AddrSpecType, displayName, userName, hostName);
                // The default address's parameters are copied onto the rebuilt one, so only
                // display name, user and host change.
                foreach (var sipParam in mParams.DefaultValue.Parameters)
                    modifiedSIPAddress.AddOrUpdateParam(sipParam.Name, sipParam.Value);

                return modifiedSIPAddress;
            }

            return null;
        }

        /// <summary>
        /// Returns null with headerExists false when the property has no mapping. Otherwise
        /// headerExists says whether the mapped header is present, and the return value is the
        /// field read from it, which may still be null.
        /// </summary>
        private string GetInboundSIPMappingFieldValue(InviteHeaders headers, CallProperty callProperty, out bool headerExists)
        {
            headerExists = false;

            var inboundMapping = sipConfig.InboundCallMapping.GetMapping(callProperty);
            if (inboundMapping != null)
            {
                headerExists = this.HeaderExists(inboundMapping.SIPField, headers);

                return GetInboundMappingValue(inboundMapping, headers);
            }

            return null;
        }

        /// <summary>
        /// Request-URI, Contact, To and From fields count as always present. P-Asserted-Identity
        /// and Remote-Party-ID fields depend on their extension header object being non-null,
        /// User-Agent on its string, and any other field is absent.
        /// </summary>
        private bool HeaderExists(SIPMappingField field, InviteHeaders headers)
        {
            switch (field)
            {
                case SIPMappingField.RequestUri_User:
                case SIPMappingField.RequestUri_Host:
                case SIPMappingField.Contact_User:
                case SIPMappingField.Contact_Host:
                case SIPMappingField.To_DisplayName:
                case SIPMappingField.To_User:
                case SIPMappingField.To_Host:
                case SIPMappingField.From_DisplayName:
                case SIPMappingField.From_User:
                case SIPMappingField.From_Host:
                    return true;
                case SIPMappingField.PAssertedIdentity_DisplayName:
                case SIPMappingField.PAssertedIdentity_User:
                case SIPMappingField.PAssertedIdentity_Host:
                    return headers.ExtensionHeaders.PAssertedIdentity != null;
                case SIPMappingField.RemotePartyID_CallingParty_DisplayName:
                case SIPMappingField.RemotePartyID_CallingParty_User:
                case SIPMappingField.RemotePartyID_CallingParty_Host:
                    return headers.ExtensionHeaders.CallingRemotePartyID != null;
                case SIPMappingField.RemotePartyID_CalledParty_DisplayName:
                case SIPMappingField.RemotePartyID_CalledParty_User:
                case SIPMappingField.RemotePartyID_CalledParty_Host:
                    return headers.ExtensionHeaders.CalledRemotePartyID != null;
                case SIPMappingField.UserAgent:
                    return headers.OptionalHeaders.UserAgent != null;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Optional extension headers are null-checked, so an absent header yields null, which
        /// GetSIPAddress replaces with the default for user and host. Request-URI, From, To and
        /// Contact are read without a check.
        /// </summary>
        private string GetInboundMappingValue(SIPHeaderMapping mapping, InviteHeaders headers)
        {
            switch (mapping.SIPField)
            {
                case SIPMappingField.RequestUri_User:
                    return headers.RequestURI.UserName;
                case SIPMappingField.RequestUri_Host:
                    return headers.RequestURI.Host;
                case SIPMappingField.From_DisplayName:
                    return headers.From.DisplayName;
                case SIPMappingField.From_User:
                    return headers.From.UserName;
                case SIPMappingField.From_Host:
                    return headers.From.Host;
                case SIPMappingField.To_DisplayName:
                    return headers.To.DisplayName;
                case SIPMappingField.To_User:
                    return headers.To.UserName;
                case SIPMappingField.To_Host:
                    return headers.To.Host;
                case SIPMappingField.Contact_User:
                    return headers.Contact.UserName;
                case SIPMappingField.Contact_Host:
                    return headers.Contact.Host;
                case SIPMappingField.PAssertedIdentity_DisplayName:
                    if (headers.ExtensionHeaders.PAssertedIdentity == null)
                        return null;
                    return headers.ExtensionHeaders.PAssertedIdentity.DisplayName;
                case SIPMappingField.PAssertedIdentity_User:
                    if (headers.ExtensionHeaders.PAssertedIdentity == null)
                        return null;
                    return headers.ExtensionHeaders.PAssertedIdentity.UserName;
                case SIPMappingField.PAssertedIdentity_Host:
                    if (headers.ExtensionHeaders.PAssertedIdentity == null)
                        return null;
                    return headers.ExtensionHeaders.PAssertedIdentity.Host;
                case SIPMappingField.RemotePartyID_CallingParty_DisplayName:
                    if (headers.ExtensionHeaders.CallingRemotePartyID == null)
                        return null;
                    // Remote-Party-ID parts are read from the Identity address inside the info
                    // object.
                    return headers.ExtensionHeaders.CallingRemotePartyID.Identity.DisplayName;
                case SIPMappingField.RemotePartyID_CallingParty_User:
                    if (headers.ExtensionHeaders.CallingRemotePartyID == null)
                        return null;
                    return headers.ExtensionHeaders.CallingRemotePartyID.Identity.UserName;
                case SIPMappingField.RemotePartyID_CallingParty_Host:
                    if (headers.ExtensionHeaders.CallingRemotePartyID == null)
                        return null;
                    return headers.ExtensionHeaders.CallingRemotePartyID.Identity.Host;
                case SIPMappingField.RemotePartyID_CalledParty_DisplayName:
                    if (headers.ExtensionHeaders.CalledRemotePartyID == null)
                        return null;
                    return headers.ExtensionHeaders.CalledRemotePartyID.Identity.DisplayName;
                case SIPMappingField.RemotePartyID_CalledParty_User:
                    if (headers.ExtensionHeaders.CalledRemotePartyID == null)
                        return null;
                    return headers.ExtensionHeaders.CalledRemotePartyID.Identity.UserName;
                case SIPMappingField.RemotePartyID_CalledParty_Host:
                    if (headers.ExtensionHeaders.CalledRemotePartyID == null)
                        return null;
                    return headers.ExtensionHeaders.CalledRemotePartyID.Identity.Host;
                case SIPMappingField.UserAgent:
                    // User-Agent yields the whole header string, whichever part the mapping feeds
                    // it into.
                    return headers.OptionalHeaders.UserAgent;
                default:
                    return null;
            }
        }
    }
}
