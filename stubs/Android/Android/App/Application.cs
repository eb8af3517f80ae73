// Stand-in for the Android API: Android.App.Application.
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static readonly Application _context = new Application();

        internal Application()
        {
        }

        /// <summary>
        /// The application context.
        /// </summary>
        public static Context Context => _context;
    }
}
