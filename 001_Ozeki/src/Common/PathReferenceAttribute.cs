using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Marks a parameter that holds a path to a file or folder. Base of the ASP.NET MVC path
    /// attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {
    }
}
