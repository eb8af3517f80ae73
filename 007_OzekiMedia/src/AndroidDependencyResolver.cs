using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// The Android parts that CommonDependencyResolver finds: the phone's wave in and wave out
    /// factories, which are also their selectors. Other types resolve to null.
    /// </summary>
    class AndroidDependencyResolver : IOsDependentDependencyResolver
    {
        private static readonly object[] _instances = { new AndroidWaveInFactory(), new AndroidWaveOutFactory() };

        public T Resolve<T>() where T : class
        {
            return _instances.OfType<T>().FirstOrDefault();
        }
    }
}
