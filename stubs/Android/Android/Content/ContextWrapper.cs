// Stand-in for the Android API: Android.Content.ContextWrapper.
namespace Android.Content
{
    public class ContextWrapper : Context
    {
        internal ContextWrapper()
        {
        }

        /// <summary>
        /// The context this one hands its work on to; here every context does the work itself.
        /// </summary>
        public Context BaseContext => this;
    }
}
