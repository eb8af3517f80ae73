namespace Ozeki.Droid
{
    using Android;
    using Android.OS;
    using Android.Content;
    
    /// <summary>The type of charger the device is connected to.</summary>
    public enum OzBatteryPlugged
    {
        /// <summary>Charger is not connected.</summary>
        [OzA_NiceTypeName("Charger is not connected.")]
        Unplugged = 0,
        /// <summary>AC Charger is connected.</summary>
        [OzA_NiceTypeName("AC Charger is connected.")]
        Ac = 1,
        /// <summary>USB charger is connected.</summary>
        [OzA_NiceTypeName("USB charger is connected.")]
        Usb = 2,
        /// <summary>Wireless charger is connected.</summary>
        [OzA_NiceTypeName("Wireless charger is connected.")]
        Wireless = 4        

    }//enum
}//ns
