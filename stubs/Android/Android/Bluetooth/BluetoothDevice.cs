// Stand-in for the Android API: Android.Bluetooth.BluetoothDevice, a remote device.
namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>
        /// "Loopback" for the paired peer; null for any other (unknown) device.
        /// </summary>
        public string Name => Address == BluetoothAdapter.LoopbackAddress ? "Loopback" : null;

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this);
        }
    }
}
