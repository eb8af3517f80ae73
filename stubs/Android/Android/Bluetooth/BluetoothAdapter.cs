// Stand-in for the Android API: Android.Bluetooth.BluetoothAdapter, the phone's Bluetooth radio.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Bluetooth
{
    /// <summary>
    /// The radio is on and one device is paired with the phone: a loopback peer that echoes what it
    /// gets (see BluetoothSocket).
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        BluetoothAdapter()
        {
        }

        internal const string LoopbackAddress = "00:11:22:33:44:55";

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices => new List<BluetoothDevice> { new BluetoothDevice(LoopbackAddress) };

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
