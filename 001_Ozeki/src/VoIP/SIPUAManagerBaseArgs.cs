namespace Ozeki.VoIP
{
    using Ozeki.Common;
    
    /// <summary>
    /// Bundles what a SIPUAManagerBase needs.
    /// </summary>
    public class SIPUAManagerBaseArgs
    {
        public IUserAgentInstance UAInstance
        {
            get;
            private set;
        }

        public SIPUAInstanceInfo UAInfo
        {
            get;
            private set;
        }

        public ILog Logger
        {
            get;
            private set;
        }

        public object Sync
        {
            get;
            private set;
        }

        public CSequencer CSequencer
        {
            get;
            private set;
        }

        public DependencyContainer DependencyContainer
        {
            get;
            private set;
        }

        public SIPUAManagerBaseArgs(IUserAgentInstance uaInstance, CSequencer cSequencer, ILog logger, DependencyContainer container)
        {
            this.UAInstance = uaInstance;
            // The instance info is read once here, so UAInfo keeps the object the instance had at
            // construction.
            this.UAInfo = uaInstance.InstanceInfo;
            this.CSequencer = cSequencer;
            this.Logger = logger;
            this.DependencyContainer = container;

            // Each args object makes its own lock; managers share a lock only by sharing this
            // object.
            Sync = new object();
        }
    }
}
