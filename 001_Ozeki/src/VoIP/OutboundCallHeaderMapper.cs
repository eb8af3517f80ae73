/*
 * Builds outgoing INVITE headers from user-independent InviteArgs. CloneInviteArgs copies call ID,
 * CSeq and media, uses the given request URI, and takes caller ID as From and the dialed address
 * as To. Convert then overrides the Request-URI, From and To, and sets P-Asserted-Identity and the
 * calling and called Remote-Party-ID headers, each only when the configured OutboundCallMapping
 * reports a modification. Every override goes through GetModifiedSIPAddress, which asks the
 * mapping for display name, user and host, fills the rest from a default address, and returns a
 * new address only if some part was modified. A null result leaves the cloned header, or the unset
 * extension header, untouched.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains methods that convert user independent outbound SIP call headers to user dependent SIP call headers.
    /// </summary>
    public class OutboundCallHeaderMapper
    {
        /// <summary>
        /// Its OutboundCallMapping computes each field's value from the InviteArgs and reports
        /// whether it was modified.
        /// </summary>
        private ISIPConfiguration sipConfig;

        public OutboundCallHeaderMapper(ISIPConfiguration config)
        {
            sipConfig = config;
        }

        /// <summary>
        /// Converts user independent outbound SIP call headers to user dependent SIP call headers.
        /// </summary>
        /// <param name="args">User independent SIP call headers.</param>
        /// <param name="requestURI">User dependent SIP request URI.</param>
        /// <returns>User dependent SIP call headers.</returns>
        public InviteHeaders Convert(InviteArgs args, SIPAddress requestURI)
        {
            // Cloning first gives every header its unmapped value, so each step below only
            // replaces what a mapping changed.
            var headers = CloneInviteArgs(args, requestURI);

            var newRequestURI = GetRequestURIMappingValue(args, requestURI);
            if (newRequestURI != null)
                headers.RequestURI = newRequestURI;

            var newFrom = GetFromMappingValue(args);
            if (newFrom != null)
                headers.From = newFrom;

            var newTo = GetToMappingValue(args);
            if (newTo != null)
                headers.To = newTo;

            // The extension headers are assigned only when a mapping modified them; otherwise they
            // keep whatever the new InviteHeaders already holds.
            var newPAI = GetPAIMappingValue(args);
            if (newPAI != null)
                headers.ExtensionHeaders.PAssertedIdentity = newPAI;

            var newRPIC = GetRemotePartyIDCallingValue(args);
            if (newRPIC != null)
                headers.ExtensionHeaders.CallingRemotePartyID = newRPIC;

            var newRPID = GetRemotePartyIDCalledValue(args);
            if (newRPID != null)
                headers.ExtensionHeaders.CalledRemotePartyID = newRPID;

            return headers;
        }

        /// <summary>
        /// Applies no mapping; this is also the whole result when no mapping reports a
        /// modification.
        /// </summary>
        public InviteHeaders CloneInviteArgs(InviteArgs args, SIPAddress requestURI)
        {
            var headers = new InviteHeaders
            {
                CallID = args.CallID,
                CSeq = args.CSeq,
                MediaDescription = args.MediaDescription,
                RequestURI = requestURI,
                From = args.CallerID,
                To = args.Dialed,
            };

            return headers;
        }

        /// <summary>
        /// The Request-URI has no display name field, so DisplayField is left unset and
        /// GetModifiedSIPAddress builds it with a null display name. The default here is the
        /// user-dependent request URI passed in, not a value from args.
        /// </summary>
        private SIPAddress GetRequestURIMappingValue(InviteArgs args, SIPAddress requestURI)
        {
            var mappingParams = new OutboundMappingParams
            {
                DefaultValue = requestURI,
                UserField = SIPMappingField.RequestUri_User,
                HostField = SIPMappingField.RequestUri_Host
            };

            return this.GetModifiedSIPAddress(args, mappingParams);
        }

        private SIPAddress GetFromMappingValue(InviteArgs args)
        {
            var mappingParams = new OutboundMappingParams
            {
                DefaultValue = args.CallerID,
                DisplayField = SIPMappingField.From_DisplayName,
                UserField = SIPMappingField.From_User,
                HostField = SIPMappingField.From_Host
            };

            return this.GetModifiedSIPAddress(args, mappingParams);
        }

        private SIPAddress GetToMappingValue(InviteArgs args)
        {
            var mappingParams = new OutboundMappingParams
            {
                DefaultValue = args.Dialed,
                DisplayField = SIPMappingField.To_DisplayName,
                UserField = SIPMappingField.To_User,
                HostField = SIPMappingField.To_Host
            };

            return this.GetModifiedSIPAddress(args, mappingParams);
        }

        /// <summary>
        /// Defaults to the caller ID. AddParams is false, so the caller ID's URI parameters are not
        /// copied into P-Asserted-Identity.
        /// </summary>
        private SIPAddress GetPAIMappingValue(InviteArgs args)
        {
            var mappingParams = new OutboundMappingParams
            {
                IsOptionalHeader = true,
                AddParams = false,
                DefaultValue = args.CallerID,
                DisplayField = SIPMappingField.PAssertedIdentity_DisplayName,
                UserField = SIPMappingField.PAssertedIdentity_User,
                HostField = SIPMappingField.PAssertedIdentity_Host
            };

            return this.GetModifiedSIPAddress(args, mappingParams);
        }

        /// <summary>
        /// The resulting address is wrapped as a calling-party Remote-Party-ID with
        /// PartyDefaultValueSet true, which the called-party version does not set.
        /// </summary>
        private RemotePartyIDInfo GetRemotePartyIDCallingValue(InviteArgs args)
        {
            var mappingParams = new OutboundMappingParams
            {
                IsOptionalHeader = true,
                AddParams = false,
                DefaultValue = args.CallerID,
                DisplayField = SIPMappingField.RemotePartyID_CallingParty_DisplayName,
                UserField = SIPMappingField.RemotePartyID_CallingParty_User,
                HostField = SIPMappingField.RemotePartyID_CallingParty_Host
            };

            var newRPIC = this.GetModifiedSIPAddress(args, mappingParams);
            if (newRPIC == null)
                return null;

            return new RemotePartyIDInfo(newRPIC)
            {
                Party = RPIParty.Calling,
                PartyDefaultValueSet = true
            };
        }

        /// <summary>
        /// Defaults to the dialed address and is wrapped with Party set to Called.
        /// </summary>
        private RemotePartyIDInfo GetRemotePartyIDCalledValue(InviteArgs args)
        {
            var mappingParams = new OutboundMappingParams
            {
                IsOptionalHeader = true,
                AddParams = false,
                DefaultValue = args.Dialed,
                DisplayField = SIPMappingField.RemotePartyID_CalledParty_DisplayName,
                UserField = SIPMappingField.RemotePartyID_CalledParty_User,
                HostField = SIPMappingField.RemotePartyID_CalledParty_Host
            };

            var newRPID = this.GetModifiedSIPAddress(args, mappingParams);
            if (newRPID == null)
                return null;

            return new RemotePartyIDInfo(newRPID)
            {
                Party = RPIParty.Called
            };
        }

        /// <summary>
        /// Example for From: the mapping returns user 200 as modified, host null and display name
        /// unmodified. The display name then becomes CallerID.DisplayName and the host becomes
        /// CallerID.Address, and since the user was modified a new address is built from these
        /// three parts.
        /// </summary>
        private SIPAddress GetModifiedSIPAddress(InviteArgs args, OutboundMappingParams mappingParams)
        {
            var displayNameModified = false;
            string displayName = null;
            if (mappingParams.DisplayField.HasValue)
            {
                displayName = GetOutboundSIPMappingFieldValue(args, mappingParams.DisplayField.Value, out displayNameModified);
                // When the display value is not modified, any value the mapping returned is
                // discarded in favour of the default.
                if (!displayNameModified)
                {
                    displayName = GetSIPMappingFieldDefaultValue(args, mappingParams.DisplayField.Value, mappingParams);
                }
            }

            var userNameModified = false;
            var userName = GetOutboundSIPMappingFieldValue(args, mappingParams.UserField, out userNameModified);
            // A modification that produced null does not count, so on its own it cannot trigger a
            // rebuild.
            if (userNameModified && userName == null)
            {
                userNameModified = false;
            }

            // Unlike the display name, a non-null user value reported as unmodified is kept. Only
            // null falls back to the default.
            if (userName == null)
            {
                userName = GetSIPMappingFieldDefaultValue(args, mappingParams.UserField, mappingParams);
            }

            var hostNameModified = false;
            var hostName = GetOutboundSIPMappingFieldValue(args, mappingParams.HostField, out hostNameModified);
            // Same rule as the user name: a null result is not counted as a modification and is
            // replaced by the default below.
            if (hostNameModified && hostName == null)
            {
                hostNameModified = false;
            }

            if (hostName == null)
            {
                hostName = GetSIPMappingFieldDefaultValue(args, mappingParams.HostField, mappingParams);
            }

            // Only the modified flags decide. Unmodified non-null values alone return null and
            // leave the cloned header in place.
            if (displayNameModified || userNameModified || hostNameModified)
            {
                var modifiedSIPAddress = new SIPAddress(mappingParams.DefaultValue.AddrSpecType, displayName, userName, hostName);

                // The default's parameters are copied only for the Request-URI, From and To, which
                // leave AddParams unset.
                if (mappingParams.AddParams)
                {
                    foreach (var sipParam in mappingParams.DefaultValue.Parameters)
                        modifiedSIPAddress.AddOrUpdateParam(sipParam.Name, sipParam.Value);
                }

                return modifiedSIPAddress;
            }

            return null;
        }

        /// <summary>
        /// Reports modified false when the mapping returns no result for the field.
        /// </summary>
        private string GetOutboundSIPMappingFieldValue(InviteArgs args, SIPMappingField field, out bool modified)
        {
            modified = false;

            var result = sipConfig.OutboundCallMapping.GetValue(field, args);
            if (result == null)
            {
                return null;
            }

            modified = result.Modified;

            return result.Value;
        }

        /// <summary>
        /// Returns null when there is no default address. Host parts are taken from the default's
        /// Address property, while user and display name come from UserName and DisplayName.
        /// </summary>
        private string GetSIPMappingFieldDefaultValue(InviteArgs args, SIPMappingField field, OutboundMappingParams mappingParams)
        {
            if (mappingParams.DefaultValue == null)
                return null;

            switch (field)
            {
                case SIPMappingField.From_DisplayName:
                    return mappingParams.DefaultValue.DisplayName;
                case SIPMappingField.From_User:
                    return mappingParams.DefaultValue.UserName;
                case SIPMappingField.From_Host:
                    return mappingParams.DefaultValue.Address;
                case SIPMappingField.To_DisplayName:
                    return mappingParams.DefaultValue.DisplayName;
                case SIPMappingField.To_User:
                    return mappingParams.DefaultValue.UserName;
                case SIPMappingField.To_Host:
                    return mappingParams.DefaultValue.Address;
                case SIPMappingField.RequestUri_User:
                    return mappingParams.DefaultValue.UserName;
                case SIPMappingField.RequestUri_Host:
                    return mappingParams.DefaultValue.Address;
                case SIPMappingField.PAssertedIdentity_DisplayName:
                    return mappingParams.DefaultValue.DisplayName;
                case SIPMappingField.PAssertedIdentity_User:
                    return mappingParams.DefaultValue.UserName;
                case SIPMappingField.PAssertedIdentity_Host:
                    return mappingParams.DefaultValue.Address;
                case SIPMappingField.RemotePartyID_CallingParty_DisplayName:
                    return mappingParams.DefaultValue.DisplayName;
                case SIPMappingField.RemotePartyID_CallingParty_User:
                    return mappingParams.DefaultValue.UserName;
                case SIPMappingField.RemotePartyID_CallingParty_Host:
                    return mappingParams.DefaultValue.Address;
                case SIPMappingField.RemotePartyID_CalledParty_DisplayName:
                    return mappingParams.DefaultValue.DisplayName;
                case SIPMappingField.RemotePartyID_CalledParty_User:
                    return mappingParams.DefaultValue.UserName;
                case SIPMappingField.RemotePartyID_CalledParty_Host:
                    return mappingParams.DefaultValue.Address;
				// User-Agent has no default and maps to no address part.
				case SIPMappingField.UserAgent:
			        return null;
				default:
                    return null;
            }
        }
    }
}
