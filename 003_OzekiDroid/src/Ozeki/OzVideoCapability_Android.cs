/*
 * Android video capability holding a resolution and maximum frame rate, with an explicit data
 * contract name and namespace for DataContract serialization.
 */
using System.Runtime.Serialization;
using Android.Hardware;
using Android.Views;
using Ozeki.Droid;
using Java.Lang;
using Ozeki.Media;

namespace Ozeki
{
    [DataContract(Name = "OzVideoCapability_Android", Namespace = "Ozeki")]
    public class OzVideoCapability_Android : OzBaseVideoCapability
    { public OzVideoCapability_Android(OzResolution res, int maxFrameRate)
        { Resolution = res;
            MaxFrameRate = maxFrameRate;
        }
    }
}
