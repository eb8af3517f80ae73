namespace Ozeki.Common
{
  internal enum ZlibStreamFlavor
  {
    /// <summary>
    /// The three values are explicit and consecutive (1950, 1951, 1952); compare them by name
    /// rather than by arithmetic.
    /// </summary>
    ZLIB = 1950, // 0x0000079E
    DEFLATE = 1951, // 0x0000079F
    GZIP = 1952, // 0x000007A0
  }
}
