/*
 * Extension methods that convert between raw byte buffers and arrays of 16-bit or float samples.
 */
using System;

namespace Ozeki.Common {
    public static class Converters {
        public static byte[] ToByteArray(this short[] array) {
            var bytes = new byte[array.Length * 2];
            Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
            return bytes;
        }
        public static short[] ToShortArray(this byte[] array) {
            // An odd trailing byte is dropped, so 5 bytes give 2 shorts.
            var shorts = new short[array.Length / 2];
            Buffer.BlockCopy(array, 0, shorts, 0, shorts.Length * 2);
            return shorts;
        }

        public static float[] ToFloatArray(this byte[] array) {
            var floats = new float[array.Length / 2];
            for (int i = 0; i + 2 <= array.Length; i += 2) {
                // Each pair is read as a little-endian signed 16-bit value and divided by 32768.
                // Bytes 00 80 give -32768, which becomes -1.0. Bytes FF 7F give 32767/32768, about
                // 0.99997.
                float val = (short)(array[i + 1] << 8 | array[i]);
                val = val / 32768.0f;
                floats[i/2] = val;
            }
            return floats;
        }

        public static byte[] ToByteArray(this float[] array) {
            var bytes = new byte[array.Length * 4];
            Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
