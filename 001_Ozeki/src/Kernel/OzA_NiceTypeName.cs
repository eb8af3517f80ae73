namespace Ozeki
{
    /// <summary>
    /// The names values are shown under (see OzA_NiceTypeNameAttribute).
    /// </summary>
    public static class OzA_NiceTypeName
    {
        /// <summary>
        /// The nice name of an enum value, or its plain name when it has none.
        /// </summary>
        public static string Get(object value)
        {
            return OzA_NiceTypeNameAttribute.Get(value);
        }
    }
}
