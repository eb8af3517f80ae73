using Android.App;
using Android.OS;

namespace Ozeki.Droid.Features.NFC.C
{
    /// <summary>
    /// The object of an Android Activity.
    /// The activity onCreate() method runs once started from the intent.
    /// </summary>
    [Activity(Label = "NFCDispatchActivity")]
    public class NFCDispatchActivity : Android.App.Activity
    {
        /// <summary>
        /// Sets up the activity.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Nothing beyond the base setup runs here, so the activity shows no content of its own
            // and handles no intent data.
            base.OnCreate(savedInstanceState);
        }
    }
}
