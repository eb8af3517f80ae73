using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Reports a call for the feature, specified in method profile.dll
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false)]
    public class ReportUsageAttribute : Attribute
    {
        /// <summary>
        /// Reports a method call for the feature specified in method profile.dll
        /// </summary>
        public ReportUsageAttribute()
        {
        }

        /// <summary>
        /// Reports a method call with the specified feature name
        /// </summary>
        /// <param name="featureName"></param>
        public ReportUsageAttribute(string featureName)
        {
        }
    }
}
