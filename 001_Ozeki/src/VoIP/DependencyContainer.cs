/*
 * Delegate types that build instances, with or without access to the container.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public delegate object DependencyGraphInstanceConstructorType();

    public delegate object DependencyGraphInstanceConstructorWithContainerType(
        DependencyContainer container);
}
