using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A part of the program that the kernel starts and stops. A feature's dependencies are
    /// started before it.
    /// </summary>
    public class OzFeature
    {
        readonly List<OzFeature> _dependencies = new List<OzFeature>();

        public bool IsStarted { get; private set; }

        public void AddDependency(OzFeature feature)
        {
            if (!_dependencies.Contains(feature))
                _dependencies.Add(feature);
        }

        /// <summary>
        /// The features added with AddDependency and those the feature names itself.
        /// </summary>
        internal IEnumerable<OzFeature> Dependencies
        {
            get { return _dependencies.Concat(DoGetDependencies()).Distinct(); }
        }

        protected virtual OzFeature[] DoGetDependencies()
        {
            return new OzFeature[0];
        }

        protected virtual void DoRegisterTypes() { }
        protected virtual void DoInitialize() { }
        protected virtual void DoStart() { }
        protected virtual void DoStop() { }

        internal void Start()
        {
            DoRegisterTypes();
            DoInitialize();
            DoStart();
            IsStarted = true;
        }

        internal void Stop()
        {
            IsStarted = false;
            DoStop();
        }
    }
}
