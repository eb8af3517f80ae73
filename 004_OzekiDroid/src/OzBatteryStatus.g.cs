namespace Ozeki.Droid
{
    using Android;
    using Android.OS;
    using Android.Content;
    
    /// <summary>The different states that a charging battery can be in.</summary>
    public enum OzBatteryStatus
    {
        /// <summary>Unknown</summary>
        [OzA_NiceTypeName("Unknown")]
        Unknown = 1,
        /// <summary>Charging</summary>
        [OzA_NiceTypeName("Charging")]
        Charging = 2,
        /// <summary>Discharging</summary>
        [OzA_NiceTypeName("Discharging")]
        Discharging = 3,
        /// <summary>Connected but not charging</summary>
        [OzA_NiceTypeName("Connected but not charging")]
        NotCharging = 4,
        /// <summary>Full</summary>
        [OzA_NiceTypeName("Full")]
        Full = 5        

    }//enum
}//ns
