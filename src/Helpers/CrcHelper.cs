/*
 * Computes checksums over a byte array, or a slice of it, by handing the bytes to a new CRC8,
 * CRC16 or Crc32 object through ICRC and reading back its Value as an Int64. The whole-array
 * overloads pass offset 0 and data.Length to the slice overloads. The ...Bytes overloads call
 * those same methods and convert the result, so every path ends in one of the three slice methods.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class CrcHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int64 Crc8(byte[] data, int offset, int length)
        {
            // A fresh ICRC object is made on each call, so no checksum state carries over between
            // calls. Crc is fed the slice starting at offset, and Value is read only after that.
            ICRC crc = new CRC8();
            crc.Crc(data, offset, length);
            return crc.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int64 Crc16(byte[] data, int offset, int length)
        {
            ICRC crc = new CRC16();
            crc.Crc(data, offset, length);
            return crc.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int64 Crc32(byte[] data, int offset, int length)
        {
            ICRC crc = new Crc32();
            crc.Crc(data, offset, length);
            return crc.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int64 Crc8(byte[] data)
        {
            // Covers the whole array; a null data throws here on data.Length before any ICRC
            // object is created.
            return Crc8(data, 0, data.Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int64 Crc16(byte[] data)
        {
            return Crc16(data, 0, data.Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int64 Crc32(byte[] data)
        {
            return Crc32(data, 0, data.Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crc8Bytes(byte[] data, int offset, int length)
        {
            // BitConverter.GetBytes on an Int64 always yields 8 bytes in the machine's byte order,
            // even for the CRC8 value; e.g. a value of 0x5A on a little-endian machine becomes 5A
            // 00 00 00 00 00 00 00.
            Int64 crc = Crc8(data, offset, length);
            return BitConverter.GetBytes(crc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crc16Bytes(byte[] data, int offset, int length)
        {
            Int64 crc = Crc16(data, offset, length);
            return BitConverter.GetBytes(crc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crc32Bytes(byte[] data, int offset, int length)
        {
            Int64 crc = Crc32(data, offset, length);
            return BitConverter.GetBytes(crc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crc8Bytes(byte[] data)
        {
            Int64 crc = Crc8(data);
            return BitConverter.GetBytes(crc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crc16Bytes(byte[] data)
        {
            Int64 crc = Crc16(data);
            return BitConverter.GetBytes(crc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crc32Bytes(byte[] data)
        {
            Int64 crc = Crc32(data);
            return BitConverter.GetBytes(crc);
        }
    }
}
