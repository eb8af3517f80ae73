/*
 * Registers or unregisters extensions, with flags for SIP registration and for raising events, and
 * handles registration timeouts.
 */
namespace Ozeki.VoIP
{
    internal interface IRegistrar
    {
        bool RegisterExtension(ISIPExtension extension, bool sipRegister);
        bool UnregisterExtension(ISIPExtension extension, bool raiseEvent = false);
        void RegistrationTimedOut(ISIPExtension extension);
    }
}
