/*
 * Sends OPTIONS requests and raises events for received OPTIONS and their responses. The receiver
 * supplies the response code to use. The user-agent hook sends OPTIONS either outside a dialog,
 * with a CSeq and From address, or within a dialog.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IOptionsManager
    {
        event EventHandler<OptionsResult> ResponseReceived;
        event EventHandler<OptionsResult> OptionsReceived;

        bool SendOptions();
    }

    public interface IOptionsReceiver : ISIPReceiver<OptionsResult, OptionsResult>
    {
        int GetResponseCode();
    }

    public interface IOptionsSenderUA
    {
        bool SendOptionsRequest(IOptionsReceiver line, int cSeq, SIPAddress from, Ozeki.Network.TransportInfo transportInfo);
        bool SendMidDialogOptionsRequest(DialogID dialogID, Ozeki.Network.TransportInfo transportInfo);

        
    }
   
}
