using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A page that offers kinds of items, each with its icon, to pick from.
    /// </summary>
    public class OzTypeSelectorWithIcon
    {
        readonly List<Type> _childTypes = new List<Type>();

        /// <summary>
        /// Fills in the kinds offered.
        /// </summary>
        protected virtual void RegisterChildTypes()
        {
        }

        protected void RegisterChildEntityType(Type type)
        {
            if (!_childTypes.Contains(type))
                _childTypes.Add(type);
        }
    }
}
