// Stand-in for the Android API: Java.Lang.Throwable, a .NET exception as in Xamarin.
namespace Java.Lang
{
    /// <summary>
    /// Java exception root; it is a System.Exception so .NET code can log and catch it.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
