using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Holds the features that the loaders add and starts them in dependency order.
    /// </summary>
    public class OzFeatureManager
    {
        static readonly OzLogSource LogSource = OzLogSource.Create("Features");

        public static OzFeatureManager Instance { get; } = new OzFeatureManager();

        readonly List<OzFeature> _features = new List<OzFeature>();
        readonly List<OzFeature> _started = new List<OzFeature>();

        /// <summary>
        /// The platform's execution context, handed to the loaders.
        /// </summary>
        public object ExecutionContext { get; set; }

        public void Add(OzFeature feature)
        {
            lock (_features)
            {
                if (!_features.Contains(feature))
                    _features.Add(feature);
            }
        }

        internal void StartAll()
        {
            OzFeature[] features;
            lock (_features)
                features = _features.ToArray();
            foreach (var feature in features)
                start(feature);
        }

        /// <summary>
        /// A feature's dependencies are added and started first; a feature starts once.
        /// </summary>
        void start(OzFeature feature)
        {
            if (_started.Contains(feature))
                return;
            foreach (var dependency in feature.Dependencies)
            {
                Add(dependency);
                start(dependency);
            }
            OzLogger.Log(LogSource, LogLevel.Info, "Starting feature " + feature.GetType().Name);
            feature.Start();
            _started.Add(feature);
        }

        /// <summary>
        /// Features stop in the reverse order of their start.
        /// </summary>
        internal void StopAll()
        {
            for (int i = _started.Count - 1; i >= 0; i--)
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Stopping feature " + _started[i].GetType().Name);
                _started[i].Stop();
            }
            _started.Clear();
        }
    }
}
