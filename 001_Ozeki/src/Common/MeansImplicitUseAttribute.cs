using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Marks an attribute whose targets are used implicitly, so they do not count as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
    }
}
