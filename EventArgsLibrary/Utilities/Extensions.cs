using System;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Méthodes d'extension sur les tableaux et les types de base.
    /// Ordre des octets : entiers en big-endian, float comme BitConverter, string en ASCII
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Copie de length éléments à partir de index
        /// </summary>
        public static T[] GetRange<T>(this T[] array, int index, int length)
        {
            // Throws if index + length runs past the array. A length of 0 gives an empty array.
            T[] range = new T[length];
            Array.Copy(array, index, range, 0, length);
            return range;
        }

        public static uint GetUInt32BigEndian(this byte[] bytes)
        {
            // Reads only the first four bytes, most significant first: {0x00, 0x00, 0x01, 0x02}
            // gives 258.
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        public static uint GetUInt32(this byte[] bytes)
        {
            return bytes.GetUInt32BigEndian();
        }

        public static ushort GetUInt16(this byte[] bytes)
        {
            // Most significant byte first: {0x01, 0x02} gives 258.
            return (ushort)(bytes[0] << 8 | bytes[1]);
        }

        public static float GetFloat(this byte[] bytes)
        {
            // Uses the machine byte order of BitConverter, not big-endian like the integer
            // helpers. It reads bytes 0 to 3.
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Copie les length premiers octets de source dans destination à partir de start
        /// </summary>
        public static void SetValueRange(this byte[] destination, byte[] source, int start, int length)
        {
            Array.Copy(source, 0, destination, start, length);
        }

        public static byte[] GetBytes(this int value)
        {
            // Most significant byte first: 258 gives {0, 0, 1, 2}, so it is the inverse of
            // GetUInt32.
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static byte[] GetBytes(this float value)
        {
            // Machine byte order, matching GetFloat on the same machine.
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this string value)
        {
            // Characters outside ASCII are replaced by '?'.
            return Encoding.ASCII.GetBytes(value);
        }
    }
}
