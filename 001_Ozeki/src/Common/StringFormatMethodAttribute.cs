using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Indicates that the marked method builds string by format pattern and (optional) arguments. 
    /// Parameter, which contains format string, should be given in constructor. The format string 
    /// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false, 
    Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Takes the name of the parameter holding the format string, e.g. "format" for Log(string
        /// format, params object[] args).
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; private set; }
    }
}
