/*
 * Describes a schedulable call request: Init yields its ID, Start begins it, incoming responses
 * and requests are fed in, and Finished signals that it is done.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface ICallRequestTask
    {
        string Type { get; }

        CallRequestTaskID RequestID { get; set; }

        event EventHandler Finished;

        CallRequestTaskID Init();
       
        bool Start();

        void OnResponseReceived(ICallResponse response);

        void OnRequestReceived(ICallRequestArgs args);
    }
}
