namespace Ozeki.Droid
{
    using Android;
    using Android.OS;
    using Android.Content;
    
    /// <summary>Health of the battery.</summary>
    public enum OzBatteryHealth
    {
        /// <summary>Unknown</summary>
        [OzA_NiceTypeName("Unknown")]
        Unknown = 1,
        /// <summary>Good</summary>
        [OzA_NiceTypeName("Good")]
        Good = 2,
        /// <summary>Overheat</summary>
        [OzA_NiceTypeName("Overheat")]
        Overheat = 3,
        /// <summary>Dead</summary>
        [OzA_NiceTypeName("Dead")]
        Dead = 4,
        /// <summary>Over Voltage</summary>
        [OzA_NiceTypeName("Over Voltage")]
        OverVoltage = 5,
        /// <summary>Unspecified Failure</summary>
        [OzA_NiceTypeName("Unspecified Failure")]
        UnspecifiedFailure = 6,
        /// <summary>Cold</summary>
        [OzA_NiceTypeName("Cold")]
        Cold = 7        

    }//enum
}//ns
