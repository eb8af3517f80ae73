/*
 * Logs uncaught Java exceptions through OzLog. It writes the message and stack trace of the thrown
 * exception, then of each inner exception.
 */
using Java.Lang;

namespace Ozeki.Droid
{
	public class OzUncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
	{
		public void UncaughtException(Java.Lang.Thread t, Java.Lang.Throwable e)
		{
			OzLog.Error(OzFrameworkAndroid.LogCatTag, "Uncaught " + "Java.Lang.".ToString() + "Exception!");
			OzUncaughtExceptionHandler.LogExceptions(e);
		}

		public static void LogExceptions(System.Exception e)
		{
			System.Exception exception = e;
			// Walks the InnerException chain until it reaches null; a null argument logs nothing.
			while (exception != null)
			{
				OzLog.Error(OzFrameworkAndroid.LogCatTag, exception.Message + " stacktrace: " + exception.StackTrace);
				exception = exception.InnerException;
			}
		}
	}
}
