namespace Ozeki.Common
{
	using System;

	/// <summary>
	/// Contains extension methods for data converting.
	/// </summary>
	public static class Converters
	{
		/// <summary>
		/// Converts a short array to a byte array.
		/// </summary>
		/// <param name="array">The array as the source of the conversion</param>
		/// <returns>Converted data as byte array</returns>
		/// <example>
		/// <code source="..\OzekiNotesExamples\AudioEditing.cs" region="ConvertShortArrayToByetArray" lang="csharp"/>
		/// </example>
		public static byte[] ToByteArray(this short[] array)
		{
			// Two bytes per sample in machine byte order; for example 3 shorts give 6 bytes.
			var byteArray = new byte[array.Length * 2];
			Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);

			return byteArray;
		}

		/// <summary>
		/// Converts a byte array to a short array.
		/// </summary>
		/// <param name="array">The array as the source of the conversion</param>
		/// <returns>Converted data as short array</returns>
		/// <example>
		/// <code source="..\OzekiNotesExamples\AudioEditing.cs" region="ConvertShortByteArrayToShortArray" lang="csharp"/>
		/// </example>
		public static short[] ToShortArray(this byte[] array)
		{
			// An odd trailing byte is dropped; for example 5 bytes give 2 shorts.
			var shortArray = new short[array.Length / 2];
			Buffer.BlockCopy(array, 0, shortArray, 0, shortArray.Length * 2);

			return shortArray;
		}

		/// <summary>
		/// Converts a byte array to a float array.
		/// </summary>
		/// <param name="array">The array as the source of the conversion</param>
		/// <returns>Converted data as float array</returns>
		public static float[] ToFloatArray(this byte[] array)
		{
			var floatArray = new float[array.Length / 2];
			// Reads little-endian 16-bit samples and scales them to the range -1.0 to just under
			// 1.0; for example bytes 0x00,0x80 give -32768 / 32768 = -1.0.
			for (int i = 0; i + 2 <= array.Length; i += 2)
			{
				// The cast to short restores the sign before the division.
				float number = (short)((array[i + 1] << 8) | array[i]) / 32768.0f;
				floatArray[i / 2] = number;
			}

			return floatArray;
		}

		/// <summary>
		/// Converts a float array to a byte array.
		/// </summary>
		/// <param name="array">The array as the source of the conversion</param>
		/// <returns>Converted data as byte array</returns>
		public static byte[] ToByteArray(this float[] array)
		{
			// Copies the raw 4-byte float representation. It is not the inverse of ToFloatArray,
			// which reads 16-bit integer samples.
			var byteArray = new byte[array.Length * 4];
			Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);

			return byteArray;
		}
	}
}
