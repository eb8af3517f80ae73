namespace Ozeki.VoIP
{
    using Ozeki.Common;

    /// <summary>
    /// Creates server user agents (SIPUAS), each built with the dependency container given to the
    /// factory.
    /// </summary>
    internal class UAInstanceFactory : IUserAgentInstanceFactory
    {
        private DependencyContainer dependencyContainer;

        public UAInstanceFactory(DependencyContainer container)
        {
            this.dependencyContainer= container;
        }

        public IUserAgentInstance CreateUAS(SIPUAInstanceInfo info, ISIPConfiguration config)
        {
            return new SIPUAS(info, config, dependencyContainer);
        }
    }
}
