/*
 * Sets the application profile and settings, logs the product title, then passes the arguments to
 * OzProgram.Start.
 */
using Android.Util;
using Ozeki;

namespace LanviZo
{
    class Program
    {
        public static void Main(string[] args)
        {
            OzProgram.ApplicationProfile = new OzAppProfile10();
            ProgramSettings10.Init();

            Log.Debug("OZEKIDEBUG", "Server: " + Labeling.ProductTitle);
            OzProgram.Start(args);
        }
    }
}
