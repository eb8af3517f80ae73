// Stand-in for the Android API's image codec (not an Android type): PNG reading and writing for
// Bitmap and BitmapFactory.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Android.Graphics
{
    internal static class PngCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] CrcTable = makeCrcTable();

        /// <summary>
        /// Writes 8-bit RGBA, unfiltered rows.
        /// </summary>
        public static void Encode(Bitmap bitmap, Stream stream)
        {
            stream.Write(Signature, 0, Signature.Length);

            var header = new byte[13];
            writeInt(header, 0, bitmap.Width);
            writeInt(header, 4, bitmap.Height);
            header[8] = 8;
            header[9] = 6;
            writeChunk(stream, "IHDR", header);

            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + bitmap.Width * 4];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int argb = bitmap.Pixels[y * bitmap.Width + x];
                        row[1 + x * 4] = (byte)(argb >> 16);
                        row[2 + x * 4] = (byte)(argb >> 8);
                        row[3 + x * 4] = (byte)argb;
                        row[4 + x * 4] = (byte)(argb >> 24);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            writeChunk(stream, "IDAT", raw.ToArray());
            writeChunk(stream, "IEND", new byte[0]);
        }

        /// <summary>
        /// Reads non-interlaced PNG of any colour type; null for anything else.
        /// </summary>
        public static Bitmap Decode(Stream stream)
        {
            try
            {
                var reader = new BinaryReader(stream);
                var signature = reader.ReadBytes(8);
                for (int i = 0; i < 8; i++)
                {
                    if (signature.Length < 8 || signature[i] != Signature[i])
                        return null;
                }

                int width = 0, height = 0, depth = 0, colorType = 0, interlace = 0;
                byte[] palette = null, transparency = null;
                var idat = new MemoryStream();
                while (true)
                {
                    int length = readInt(reader.ReadBytes(4), 0);
                    string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    byte[] data = reader.ReadBytes(length);
                    reader.ReadBytes(4);
                    if (type == "IHDR")
                    {
                        width = readInt(data, 0);
                        height = readInt(data, 4);
                        depth = data[8];
                        colorType = data[9];
                        interlace = data[12];
                    }
                    else if (type == "PLTE")
                        palette = data;
                    else if (type == "tRNS")
                        transparency = data;
                    else if (type == "IDAT")
                        idat.Write(data, 0, data.Length);
                    else if (type == "IEND")
                        break;
                }
                if (interlace != 0)
                    return null;

                int channels = colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 1;
                int bitsPerPixel = channels * depth;
                int stride = (width * bitsPerPixel + 7) / 8;
                int bpp = Math.Max(1, bitsPerPixel / 8);
                var pixels = new int[width * height];

                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    var previous = new byte[stride];
                    var row = new byte[stride];
                    for (int y = 0; y < height; y++)
                    {
                        int filter = z.ReadByte();
                        z.ReadExactly(row, 0, stride);
                        unfilter(filter, row, previous, bpp);
                        for (int x = 0; x < width; x++)
                            pixels[y * width + x] = pixel(row, x, depth, colorType, palette, transparency);
                        var swap = previous; previous = row; row = swap;
                    }
                }
                return new Bitmap(width, height, pixels);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static void unfilter(int filter, byte[] row, byte[] prev, int bpp)
        {
            for (int i = 0; i < row.Length; i++)
            {
                int a = i >= bpp ? row[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                switch (filter)
                {
                    case 1: row[i] += (byte)a; break;
                    case 2: row[i] += (byte)b; break;
                    case 3: row[i] += (byte)((a + b) / 2); break;
                    case 4:
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        row[i] += (byte)(pa <= pb && pa <= pc ? a : pb <= pc ? b : c);
                        break;
                }
            }
        }

        /// <summary>
        /// Sample n of the row scaled to 8 bits (16-bit samples keep their high byte).
        /// </summary>
        static int sample(byte[] row, int n, int depth)
        {
            if (depth == 8)
                return row[n];
            if (depth == 16)
                return row[n * 2];
            int bit = n * depth;
            int value = (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
            return value * 255 / ((1 << depth) - 1);
        }

        static int pixel(byte[] row, int x, int depth, int colorType, byte[] palette, byte[] transparency)
        {
            int r, g, b, a = 255;
            switch (colorType)
            {
                case 3:
                    int bit = x * depth;
                    int index = depth == 8 ? row[x] : (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
                    r = palette[index * 3]; g = palette[index * 3 + 1]; b = palette[index * 3 + 2];
                    if (transparency != null && index < transparency.Length)
                        a = transparency[index];
                    break;
                case 0: r = g = b = sample(row, x, depth); break;
                case 4: r = g = b = sample(row, x * 2, depth); a = sample(row, x * 2 + 1, depth); break;
                case 2: r = sample(row, x * 3, depth); g = sample(row, x * 3 + 1, depth); b = sample(row, x * 3 + 2, depth); break;
                default: r = sample(row, x * 4, depth); g = sample(row, x * 4 + 1, depth); b = sample(row, x * 4 + 2, depth); a = sample(row, x * 4 + 3, depth); break;
            }
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        static void writeChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            writeInt(length, 0, data.Length);
            stream.Write(length, 0, 4);

            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            stream.Write(typeAndData, 0, typeAndData.Length);

            uint crc = 0xFFFFFFFF;
            foreach (var b in typeAndData)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var crcBytes = new byte[4];
            writeInt(crcBytes, 0, (int)(crc ^ 0xFFFFFFFF));
            stream.Write(crcBytes, 0, 4);
        }

        static uint[] makeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        static void writeInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static int readInt(byte[] buffer, int offset)
        {
            return buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        }
    }
}
