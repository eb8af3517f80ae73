/*
 * Creates SIP trunks and SIP client extensions from configuration, then registers or unregisters
 * them, with each step returning a success flag. Registrations for a SIP identity can be counted
 * or listed.
 */
namespace Ozeki.VoIP
{
    using System.Collections.Generic;
    using Ozeki.Media;

    public interface IExtensionFactory
    {
        ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config);
        bool RegisterSIPTrunk(ISIPExtension extension);
        bool UnregisterSIPTrunk(ISIPExtension extension);
        /// <summary>
        /// A client extension needs an explicit extension ID in addition to its phone line
        /// configuration.
        /// </summary>
        ISIPClientExtension CreateSIPClientExtension(string extensionID, PhoneLineConfiguration config);

        bool RegisterSIPClientExtension(ISIPClientExtension client);
        bool UnregisterSIPClientExtension(ISIPClientExtension client);

        int GetRegistrationCount(SIPAddress identity);

        IEnumerable<ISIPExtension> GetRegistrations(SIPAddress identity);
    }
}
