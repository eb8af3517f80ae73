namespace Ozeki.VoIP
{
    using Ozeki.Common;

    /// <summary>
    /// Base for user-agent managers, holding the instance, its info, logger, lock, CSeq sequencer
    /// and dependency container from one SIPUAManagerBaseArgs. Managers built from the same args
    /// object share its Sync lock and sequencer.
    /// </summary>
    public abstract class SIPUAManagerBase
    {
        protected IUserAgentInstance UAInstance
        {
            get;
            private set;
        }

        public SIPUAInstanceInfo InstanceInfo
        {
            get;
            private set;
        }

        protected ILog Logger
        {
            get;
            private set;
        }

        /// <summary>
        /// Lock that subclasses take around their state changes and sends.
        /// </summary>
        protected object Sync
        {
            get;
            private set;
        }

        protected CSequencer CSequencer
        {
            get;
            private set;
        }

        protected DependencyContainer DependencyContainer
        {
            get;
            private set;
        }

        protected SIPUAManagerBase(SIPUAManagerBaseArgs args)
        {
            this.InstanceInfo = args.UAInfo;
            this.CSequencer = args.CSequencer;
            this.Logger = args.Logger;
            this.Sync = args.Sync;
            this.UAInstance = args.UAInstance;
            this.DependencyContainer = args.DependencyContainer;
        }

        /// <summary>
        /// Does nothing by default; subclasses may override it to release resources.
        /// </summary>
        public virtual void Close()
        { }
    }
}
