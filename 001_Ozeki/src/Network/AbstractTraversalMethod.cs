using System;
using System.Net;
using System.Threading;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Base class for NAT traversal methods.
    /// </summary>
    internal abstract class AbstractTraversalMethod : ITraversalMethod
    {
        #region Protected members
        /// <summary>
        /// Local end point of the NAT traversal method.
        /// </summary>
        protected IPEndPoint LocalEndPoint { get; private set; }

        /// <summary>
        /// Mapped address gathered by the method.
        /// </summary>
        protected IPEndPoint MappedAddress { get; set; }

        /// <summary>
        /// Type of the NAT traversal method.
        /// </summary>
        public NatTraversalMethod Type { get; protected set; }

        /// <summary>
        /// Event that is used to set the thread that waits for mapping results.
        /// </summary>
        protected AutoResetEvent AutoResetEvent { get; private set; }

        /// <summary>
        /// Log file for the method.
        /// </summary>
        protected ILog Logger { get; private set; }

        /// <summary>
        /// Interval of keep alive
        /// </summary>
        protected int KeepAliveInterval { get; set; }

        /// <summary>
        /// Gets mapped address for the local end point.
        /// </summary>
        /// <returns>The mapped address</returns>
        protected abstract IPEndPoint GetMappedAddress();

        /// <summary>
        /// Sends a binding request to keep the mapping alive 
        /// </summary>
        protected abstract void DoKeepAlive();

        #endregion

        #region Private members

        private ContextLayer _contextLayer;
        private System.Timers.Timer _keepAliveTimer;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a NAT traversal method object.
        /// </summary>
        /// <param name="localEndPoint"></param>
        /// <param name="transport"></param>
        protected AbstractTraversalMethod(IPEndPoint localEndPoint, INatTransport transport)
        {
            // Each method has its own context layer over the shared transport, so requests and
            // responses stay within the method that sent them.
            var transportLayer = new SharedNatTransportLayer(localEndPoint, transport);
            _contextLayer = new ContextLayer(localEndPoint, transportLayer);
            AutoResetEvent = new AutoResetEvent(false);
            Type = NatTraversalMethod.None;
            LocalEndPoint = localEndPoint;
            Logger = NatBinding.GetLogger(localEndPoint);
            // The default is 30 seconds; subclasses that change KeepAliveInterval later do not
            // change this timer, which is created here with the default.
            KeepAliveInterval = 30 * 1000;
            _keepAliveTimer = new System.Timers.Timer(KeepAliveInterval);
            _keepAliveTimer.Elapsed += KeepAliveTimer_Elapsed;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Determines the mapped address to the local end point.
        /// </summary>
        /// <returns>Public address for local end point.</returns>
        public IPEndPoint GetPublicAddress()
        {
            // Stores the result in MappedAddress and logs success or failure; a null result is
            // returned as is.
            LogManager.LogWithCode(Logger, 40007);
            MappedAddress = GetMappedAddress();
            if (MappedAddress != null) LogManager.LogWithCode(Logger, 40008, MappedAddress);
            else LogManager.LogWithCode(Logger, 40009);
            return MappedAddress;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Sends a STUN context that contains a request message.
        /// </summary>
        /// <param name="context">Context that contains a request message.</param>
        protected bool SendRequest(StunContext context)
        {
            return _contextLayer.SendContext(context);
        }

        #endregion

        #region Keep alive

        /// <summary>
        /// Starts keep alive sending timer
        /// </summary>
        public void StartKeepAlive()
        {
            LogManager.LogWithCode(Logger, 40003);
            // Starting twice has no effect, so repeated calls do not restart the timer.
            if (_keepAliveTimer.Enabled == false)
                _keepAliveTimer.Start();
        }

        /// <summary>
        /// Runs on a thread pool thread, so DoKeepAlive can run at the same time as other calls on
        /// this instance.
        /// </summary>
        private void KeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LogManager.LogWithCode(Logger, 40004);
            DoKeepAlive();
        }

        public void StopKeepAlive()
        {
            LogManager.LogWithCode(Logger, 40006);
            if (_keepAliveTimer.Enabled)
                _keepAliveTimer.Stop();
        }

        #endregion

        /// <summary>
        /// Closes the NAT traversal method, end its background methods.
        /// </summary>
        public void Close()
        {
            StopKeepAlive();
            // The handler is detached before disposing, so a tick already queued does no more
            // work.
            _keepAliveTimer.Elapsed -= KeepAliveTimer_Elapsed;
            _keepAliveTimer.Dispose();
            AutoResetEvent.Close();
        }
    }
}
