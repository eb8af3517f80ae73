using Android.Bluetooth;
using Java.Util;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ozeki.Droid
{
    public class OzBluetoothDevice : IDisposable
    {
        #region different constructors

        /// <summary>
        /// Returns null when there is no adapter object, it is some other type, or the address fails the
        /// format check.
        /// </summary>
        public static OzBluetoothDevice GetDeviceByAddress(OzBluetoothAdapter adapter, string address)
        {
            if (adapter.AndroidAdapterObject == null || !(adapter.AndroidAdapterObject is BluetoothAdapter))
            {
                return null;
            }

            if (!BluetoothAdapter.CheckBluetoothAddress(address))
            {
                return null;
            }

            var valuedAdapter = adapter.AndroidAdapterObject as BluetoothAdapter;

            return new OzBluetoothDevice(valuedAdapter, valuedAdapter.GetRemoteDevice(address));
        }

        #endregion

        private const int BufferSize = 2048;

        private BluetoothDevice _device;
        private BluetoothSocket _socket;
        private BluetoothAdapter _hostAdapter;
        private byte[] _receiveBuffer;
        private byte[] _sendBuffer;

        /// <summary>
        /// Occurs when data received from the bluetooth device.
        /// <para>We have to hold a thread to the device, so we can listen to it.</para>
        /// </summary>
        public event EventHandler<OzBluetoothDataArgs> OnDataReceived;

        /// <summary>
        /// Occurs when the state of the device changed.
        /// <para>E.g. (dis)connect</para>
        /// </summary>
        public event EventHandler<OzBluetoothArgs> OnStateChanged;

        /// <summary>
        /// Gets the name of the device. Or string.Empty if the device is corrupted.
        /// </summary>
        /// <value>
        /// Name of the device or string.Empty if the device is corrupted.
        /// </value>
        public string Name { get { return _device == null ? string.Empty : _device.Name; } }

        /// <summary>
        /// Gets the address of the device. Or string.Empty if the device is corrupted.
        /// </summary>
        /// <value>
        /// Address of the device or string.Empty if the device is corrupted.
        /// </value>
        public string Address { get { return _device == null ? string.Empty : _device.Address; } }

        /// <summary>
        /// Gets a value indicating whether this device is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected { get { return _socket == null ? false : _socket.IsConnected; } }

        private OzBluetoothDevice(BluetoothAdapter adapter, BluetoothDevice device)
        {
            _device = device;
            _hostAdapter = adapter;
            _receiveBuffer = new byte[BufferSize];
            _sendBuffer = new byte[BufferSize];
        }

        /// <summary>
        /// Initializes this device, so we can handle it.
        /// <para>If failed the device is corrupted and should not be used anymore.</para>
        /// </summary>
        /// <returns>True if the initialization is succesful. False if the device are unavailable or corrupted. </returns>
        public bool Initialize()
        {
            try
            {
                // Only creates the socket; connecting happens later in DoConnect.
                _socket = _device.CreateInsecureRfcommSocketToServiceRecord(OzFrameworkAndroid.UUIDForBluetooth);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Makes a run attempt, to connect to this device.
        /// <para>If everything goes fine, we will be connected to the device and will be able to send and receive data.</para>
        /// </summary>
        public void Connect()
        {
            // Returns at once; the outcome is reported only through OnStateChanged events.
            Task.Factory.StartNew(() => { DoConnect(); });
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public void Disconnect()
        {
            // Both states are raised even when no socket is connected.
            CallOnSateChanged(OzConnectionState.Disconnecting);

            if (_socket != null && _socket.IsConnected)
            {
                _socket.Close();
            }

            CallOnSateChanged(OzConnectionState.Disconnected);
        }

        private void DoConnect()
        {
            try
            {
                CallOnSateChanged(OzConnectionState.Connecting);

                // Discovery is stopped first because an ongoing scan competes with the connection
                // attempt.
                _hostAdapter.CancelDiscovery();

                // A new socket is created on every attempt, so a socket closed by Disconnect is
                // not reused.
                Initialize();

                _socket.Connect();

                if (_socket.IsConnected)
                {
                    CallOnSateChanged(OzConnectionState.Connected);

                    StartListening();
                }
                else
                {
                    CallOnSateChanged(OzConnectionState.Disconnected);
                }
            }
            catch (Exception)
            {
                // Any failure while connecting is reported as Disconnected rather than thrown.
                CallOnSateChanged(OzConnectionState.Disconnected);
            }
        }

        /// <summary>
        /// Sends the specified data to the device.
        /// </summary>
        /// <param name="data">The data that should be sent to the device.</param>
        public void Send(byte[] data)
        {
            // Returns before the write completes; the socket is passed as state so OnSendEnded
            // finishes the write on the same socket.
            _socket.OutputStream.BeginWrite(data, 0, data.Length, OnSendEnded, _socket);
        }

        private Task StartListening()
        {
            return Task.Factory.StartNew(() => { ListenToDevice(); });
        }

        /// <summary>
        /// Reads one chunk, then calls itself for the next; the loop stops when the socket is
        /// closed or a read throws.
        /// </summary>
        private async void ListenToDevice()
        {
            try
            {
                if (!_socket.IsConnected) { return; }

                // count can be anything up to BufferSize, e.g. 17 of 2048 bytes.
                var count = await _socket.InputStream.ReadAsync(_receiveBuffer, 0, BufferSize);
                var data = new byte[count];

                // Copied out because _receiveBuffer is overwritten by the next read while
                // listeners may still hold the data.
                Array.Copy(_receiveBuffer, data, count);

                CallOnDataReceived(data);

                if (!_socket.IsConnected) { return; }

                ListenToDevice();
            }
            catch (Exception)
            {
                // A read failure, including one caused by closing the socket, ends in the
                // Disconnected state.
                Disconnect();
            }
        }

        private void OnReceiveEnded(IAsyncResult ar)
        {
            try
            {
                if (!_socket.IsConnected) { return; }

                var count = _socket.InputStream.EndRead(ar);
                var data = new byte[count];

                Array.Copy(_receiveBuffer, data, count);

                CallOnDataReceived(data);

                if (!_socket.IsConnected) { return; }

                _socket.InputStream.BeginRead(_receiveBuffer, 0, BufferSize, OnReceiveEnded, _socket);
            }
            catch (Exception)
            {
            }
        }

        private void OnSendEnded(IAsyncResult ar)
        {
            try
            {
                // Uses the socket captured at send time, not the current _socket field.
                var socket = ar.AsyncState as BluetoothSocket;

                // Write errors are swallowed; the caller is not told.
                socket.OutputStream.EndWrite(ar);
            }
            catch
            {

            }
        }

        private void CallOnSateChanged(OzConnectionState state)
        {
            OnStateChanged.Raise(this, new OzBluetoothArgs(state));
        }

        private void CallOnDataReceived(byte[] data)
        {
            OnDataReceived.Raise(this, new OzBluetoothDataArgs(data));
        }

        public void Dispose()
        {
            // The socket is disposed only while it is connected.
            if (_socket != null && _socket.IsConnected)
            {
                _socket.Dispose();
            }
        }
    }
}
