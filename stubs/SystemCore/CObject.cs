// Stand-in for the SystemCore library's small helpers (the maker's own, not to be had): CObject, CArray,
// CEndian, CValueMessage and WorkBuffer.
using System;

namespace SystemCore
{
    public static class CObject
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }

    public static class CArray
    {
        public static bool IsNullOrEmpty<T>(this T[] values)
        {
            return values == null || values.Length == 0;
        }

        public static string Join<T>(this T[] values, string separator)
        {
            return string.Join(separator, values);
        }
    }

    public static class CEndian
    {
        public static void FromUInt16ToBigEndian(ushort value, byte[] buffer, int index)
        {
            CEndian.FromUInt64ToBigEndian(value, buffer, index, 2);
        }

        public static void FromUInt32ToBigEndian(uint value, byte[] buffer, int index)
        {
            CEndian.FromUInt64ToBigEndian(value, buffer, index, 4);
        }

        public static void FromUInt64ToBigEndian(ulong value, byte[] buffer, int index)
        {
            CEndian.FromUInt64ToBigEndian(value, buffer, index, 8);
        }

        public static ushort FromBigEndianToUInt16(byte[] buffer, int index)
        {
            return (ushort)CEndian.FromBigEndian(buffer, index, 2);
        }

        public static uint FromBigEndianToUInt32(byte[] buffer, int index)
        {
            return (uint)CEndian.FromBigEndian(buffer, index, 4);
        }

        private static void FromUInt64ToBigEndian(ulong value, byte[] buffer, int index, int length)
        {
            for (int i = length - 1; i >= 0; --i)
            {
                buffer[index + i] = (byte)value;
                value >>= 8;
            }
        }

        private static ulong FromBigEndian(byte[] buffer, int index, int length)
        {
            ulong value = 0;
            for (int i = 0; i < length; ++i)
            {
                value = (value << 8) | buffer[index + i];
            }
            return value;
        }
    }

    public class CValueMessage<T>
    {
        public T Value { get; set; }

        public string Message { get; set; }
    }

    public class WorkBuffer
    {
        public WorkBuffer(uint capacity)
        {
            this.Buffer = new byte[capacity];
        }

        public byte[] Buffer { get; private set; }

        public int Index { get; set; }

        public int Length { get; set; }

        public int Size
        {
            get { return this.Index + this.Length; }
        }

        public void Clear()
        {
            this.Index = 0;
            this.Length = 0;
        }
    }
}
