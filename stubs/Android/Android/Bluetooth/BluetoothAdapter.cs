// Stand-in for the Android API: Android.Bluetooth.BluetoothAdapter, the phone's Bluetooth radio.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Bluetooth
{
    /// <summary>
    /// The radio is on and no device is paired with the phone.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices => new List<BluetoothDevice>();

        /// <summary>
        /// "00:11:22:AA:BB:CC" form, upper-case hex only, as on Android.
        /// </summary>
        public static bool CheckBluetoothAddress(string address)
        {
            return address != null && Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$");
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            return new BluetoothDevice(address);
        }

        public bool CancelDiscovery()
        {
            return true;
        }
    }
}
