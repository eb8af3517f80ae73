/*
 * Pairs a stored object with the FieldType that describes it; both are set once in the constructor
 * and are read-only from outside.
 */
using Android.Database;
using System;

namespace Ozeki.Droid
{
    public class OzAndroidDatabaseValue
    {
        public object Value { get; private set; }
        public FieldType ValueType { get; private set; }

        public OzAndroidDatabaseValue(object value, FieldType fieldType)
        {
            this.Value = value;
            this.ValueType = fieldType;
        }
    }
}
