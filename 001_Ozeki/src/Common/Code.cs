namespace Ozeki.Common
{
    /// <summary>
    /// Log codes that stand for no registered message; LogManager logs the arguments as they are.
    /// </summary>
    public static class Code
    {
        public const int NotDefined = 0;
    }
}
