/*
 * Sends register and unregister requests and raises events for new registrations and state
 * changes. The receiver is given errors and responses, and the user-agent hook sends REGISTER for
 * an account with an expiry and a registration call ID.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IRegisterManager
    {
        event EventHandler NewRegister;
        event EventHandler<RegistrationStateChangedArgs> RegStateChanged;

        bool SendRegisterRequest();
        bool SendUnregisterRequest();
        void Close();
    }

    public interface IRegisterReceiver
    {
        void OnRegisterError(RegError error, string reason);
        void OnRegisterResponseReceived(RegisterContext args);
    }
   
    public interface IRegisterSenderUA
    {
        void SendRegisterRequest(IUserAgentInstance uaInstance, SIPAccount account, int expires, string regCallID);
    }
}
