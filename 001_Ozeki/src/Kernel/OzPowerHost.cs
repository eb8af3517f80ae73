using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The powers of a connection: abilities added to it, one of each kind.
    /// </summary>
    public class OzPowerHost
    {
        readonly List<object> _powers = new List<object>();

        internal void Add(object power)
        {
            lock (_powers)
                _powers.Add(power);
        }

        public bool HasPower<T>()
        {
            lock (_powers)
                return _powers.OfType<T>().Any();
        }

        public T GetPower<T>()
        {
            lock (_powers)
                return _powers.OfType<T>().FirstOrDefault();
        }
    }
}
