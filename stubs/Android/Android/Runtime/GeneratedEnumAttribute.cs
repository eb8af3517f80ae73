// Stand-in for the Android API: Android.Runtime.GeneratedEnumAttribute (a binding marker, no effect).
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
