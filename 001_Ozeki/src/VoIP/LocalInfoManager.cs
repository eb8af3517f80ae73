using Ozeki.Common;
using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Local side of the INFO pair: validates and logs outgoing INFO, passes it to the session
    /// manager, and turns incoming DTMF INFO into DTMF signals.
    /// </summary>
    class LocalInfoManager : BaseLocalCallManager, IInfoReceiver, ISIPReceiver<InfoRequestArgs, SIPInfoResponse>, ILocalInfoManager
    {
        public SessionInfoManager Session { get; private set; }

        public LocalInfoManager(IInternalLocalCall call)
            : base(call)
        {
            Session = new SessionInfoManager(this);
        }

        /// <summary>
        /// This event is raised when SIP INFO response is received
        /// </summary>
        public event EventHandler<SIPInfoResponse> ResponseReceived;

        /// <summary>
        /// This event is raised when the SIP INFO is received over the network
        /// </summary>
        public event EventHandler<InfoRequestArgs> InfoReceived;

        /// <summary>
        /// Sends SIP INFO command
        /// </summary>
        /// <param name="args">Info request</param>
        /// <returns>True if SIP INFO command is sent successfully, false otherwise</returns>
        public bool SendInfo(InfoRequestArgs args)
        {
            // A missing request or package yields false before the call lock is taken.
            if (args == null)
                return false;
            if (args.Package == null)
                return false;

            lock (Call.Sync)
            {
                // Outside an active call no INFO is sent and false is returned.
                if (!CallStateEx.IsInCall(Call.CallState))
                    return false;
                LogManager.LogWithCode(Call.Logger, 70012, args.Package.MimeType, args.Package.SubMimeType, args.Package.Content);
            }

            // Forwarded outside the lock so session handlers do not run while Call.Sync is held.
            Session.OnRequestReceived(args);

            return true;
        }

        /// <summary>
        /// Sends SIP INFO command
        /// </summary>
        /// <param name="info">Info request</param>
        /// <returns>True if SIP INFO command is sent successfully, false otherwise</returns>
        public bool SendInfo(InfoData info)
        {
            InfoRequestArgs request = new InfoRequestArgs();
            request.Package = info;
            return SendInfo(request);
        }

        public void OnRequestReceived(InfoRequestArgs args)
        {
            var package = args.Package;
            LogManager.LogWithCode(Call.Logger, 70026, package.MimeType, package.SubMimeType, package.Content);

            // Packages that parse as DTMF go to the DTMF manager and do not raise InfoReceived;
            // all other packages reach subscribers.
            var signal = DtmfSignalParser.Parse(args.Package.Content, args.Package.MimeType, args.Package.SubMimeType);
            if (signal != null)
            {
                Call.DtmfManager.AddInfoSignal(signal);
            }
            else
            {
                var handler = InfoReceived;
                if (handler != null)
                    handler(this, args);
            }
        }

        public void OnResponseReceived(SIPInfoResponse args)
        {
            var handler = ResponseReceived;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Closing the session drops its reference to this object, so later sends from the session
        /// side can no longer reach it.
        /// </summary>
        public void Close()
        {
            if (Session != null)
                Session.Close();
        }
    }
}
