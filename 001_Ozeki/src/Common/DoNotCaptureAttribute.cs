/*
 * Empty marker attribute, allowed once on a class, struct or field and inherited by subclasses.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ozeki.Common
{
    [DoNotPrune]
    [DoNotObfuscate]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field, AllowMultiple = false,
        Inherited = true)]
    public sealed class DoNotCaptureAttribute : Attribute
    {
    }
}
