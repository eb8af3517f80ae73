// Stand-in for the Android API: Android.Bluetooth.BluetoothSocket (RFCOMM). The paired loopback peer
// answers: the phone prints each text it gets and the peer sends it back; no other device answers.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice _device;
        BlockingCollection<byte[]> _echo;

        internal BluetoothSocket(BluetoothDevice device)
        {
            _device = device;
        }

        public bool IsConnected => _echo != null && !_echo.IsAddingCompleted;

        public Stream InputStream { get; private set; } = Stream.Null;

        public Stream OutputStream { get; private set; } = Stream.Null;

        /// <summary>
        /// Connects to the loopback peer; throws, as on a phone, when the remote device does not answer.
        /// </summary>
        public void Connect()
        {
            if (_device.Name == null)
                throw new IOException("read failed, socket might closed or timeout, read ret: -1");
            _echo = new BlockingCollection<byte[]>();
            InputStream = new PeerStream(_echo, null);
            OutputStream = new PeerStream(_echo, _device.Name);
        }

        /// <summary>
        /// A blocked read of the input stream then returns 0.
        /// </summary>
        public void Close()
        {
            _echo?.CompleteAdding();
        }

        /// <summary>
        /// One direction of the connection: the output (peer named) prints what is written and hands
        /// it to the input, whose reads wait for it.
        /// </summary>
        sealed class PeerStream : Stream
        {
            readonly BlockingCollection<byte[]> _echo;
            readonly string _peer;
            byte[] _chunk = new byte[0];
            int _offset;

            public PeerStream(BlockingCollection<byte[]> echo, string peer)
            {
                _echo = echo;
                _peer = peer;
            }

            public override bool CanRead => _peer == null;
            public override bool CanWrite => _peer != null;
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_offset == _chunk.Length)
                {
                    if (!_echo.TryTake(out _chunk, Timeout.Infinite))
                        return 0;
                    _offset = 0;
                }
                int n = Math.Min(count, _chunk.Length - _offset);
                Array.Copy(_chunk, _offset, buffer, offset, n);
                _offset += n;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_echo.IsAddingCompleted)
                    throw new IOException("Broken pipe");
                var data = new byte[count];
                Array.Copy(buffer, offset, data, 0, count);
                Console.WriteLine("Bluetooth " + _peer + ": " + Encoding.UTF8.GetString(data));
                _echo.Add(data);
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
