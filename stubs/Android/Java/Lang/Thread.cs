// Stand-in for the Android API: Java.Lang.Thread, only its default uncaught-exception handler.
namespace Java.Lang
{
    /// <summary>
    /// A Java thread; the stand-in's loopers report exceptions that escape a callback to
    /// DefaultUncaughtExceptionHandler.
    /// </summary>
    public class Thread : Object
    {
        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread t, Throwable e);
        }

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

        internal string Name { get; }

        internal Thread(string name)
        {
            Name = name;
        }
    }
}
