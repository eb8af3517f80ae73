// Stand-in for the Android API: Android.Bluetooth.BluetoothSocket (RFCOMM); no remote device answers.
using System.IO;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        internal BluetoothSocket()
        {
        }

        public bool IsConnected => false;

        public Stream InputStream => Stream.Null;

        public Stream OutputStream => Stream.Null;

        /// <summary>
        /// Throws, as on a phone when the remote device does not answer.
        /// </summary>
        public void Connect()
        {
            throw new IOException("read failed, socket might closed or timeout, read ret: -1");
        }

        public void Close()
        {
        }
    }
}
