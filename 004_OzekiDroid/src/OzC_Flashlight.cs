/*
 * Registers a flashlight connection with the connection manager when its feature starts.
 * OzFeatureFlashlight is a lazily created singleton. Its DoStart looks for an existing
 * OzC_Flashlight item and adds a new protected item only when none is found, so repeated starts
 * reuse that item. OzConf_C_Flashlight is the matching configuration, and it reports that the
 * connection does not connect on startup.
 */
using Android.Runtime;

using Java.Lang;

using Object = Java.Lang.Object;
using Camera = Android.Hardware.Camera;
using Parameters = Android.Hardware.Camera.Parameters;

using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki;
using Android.Content;
using Android.Hardware;

namespace Ozeki.Droid
{
    [DataContract(Name = "OzConf_C_Flashlight", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Flashlight.")]
    public class OzConf_C_Flashlight : OzConf_C_Chat
    {
        public override bool ConnectOnStartup
        {
            get
            {
                return false;
            }
        }
    }

    [OzA_NiceTypeName("Flashlight")]
    public class OzFeatureFlashlight : OzFeature
    {
        static readonly object _sync = new object();
        static OzFeatureFlashlight _instance;
        /// <summary>
        /// Double-checked locking: the first null test skips the lock once the instance exists, and
        /// the test inside the lock keeps two racing callers from creating two features.
        /// </summary>
        public static OzFeatureFlashlight Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureFlashlight();
                    return _instance;
                }
            }
        }
        protected OzFeatureFlashlight() { }

        protected override void DoStart()
        {
            base.DoStart();

            // SingleOrDefault throws if more than one OzC_Flashlight item is already registered,
            // and returns null if there is none.
            OzC c = OzConnectionManager.Instance.Select().Query().SingleOrDefault(x => x is OzC_Flashlight);
            if (c == null)
            {
                c = new OzC_Flashlight();
                OzConnectionManager.Instance.AddProtectedItem(c);
            }
        }
    }
}
