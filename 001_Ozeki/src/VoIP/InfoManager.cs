/*
 * Sends INFO requests within an established call and raises events for incoming INFO requests and
 * INFO responses. Incoming requests reach it through InDialogRequestRouter calling
 * OnRequestReceived.
 */
using Ozeki.Media;
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class InfoManager : BaseCallManager, IInfoManager, IInfoReceiver, ISIPReceiver<InfoRequestArgs, SIPInfoResponse>
    {
        private IInfoSenderUA _infoSender;
        
        public event EventHandler<SIPInfoResponse> ResponseReceived;

        public event EventHandler<InfoRequestArgs> InfoReceived;

        public InfoManager(IInternalSIPCall args)
            : base(args)
        {
            
            this._infoSender = args.DependencyContainer.Resolve<IInfoSenderUA>();
        }

        public bool SendInfo(InfoRequestArgs args)
        {
            lock (this.Call.Sync)
            {
                // INFO is sent only while the call is in progress; otherwise false is returned and
                // nothing is logged.
                if (!CallStateEx.IsInCall(this.Call.CallState))
                    return false;

                LogManager.LogWithCode(this.Call.Logger, 70012, args.Package.MimeType, args.Package.SubMimeType, args.Package.Content);
                // The result is whatever the sender user agent reports, returned from inside the
                // lock.
                return this._infoSender.SendINFORequest(this.Call.BasicInfo.Owner, this.Call.DialogID, args.Package); 
            }
        }

        public void SendResponse(SIPInfoResponse args)
        {
           
        }

        /// <summary>
        /// Raised synchronously on the thread that delivered the request.
        /// </summary>
        public void OnRequestReceived(InfoRequestArgs args)
        {
            var handler = this.InfoReceived;

            if (handler != null)
                handler(this, args);
        }


        public void OnResponseReceived(SIPInfoResponse args)
        {
            var handler = this.ResponseReceived;

            if (handler != null)
                handler(this, args);
        }
    }
}
