// Stand-in for the Android API: Java.Util.UUID.
using System;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name)
        {
            // Bad input throws FormatException, not Java's IllegalArgumentException.
            return new UUID(Guid.Parse(name));
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
