/*
 * Three checksums behind ICRC. Crc folds bytes into a running register that each instance keeps
 * across calls, and Value reads it widened to long; there is no reset, so only a new instance
 * starts again from zero.
 */
namespace Zendarel.Helpers
{
    /// <summary>
    /// 循环冗余校验
    /// </summary>
    public interface ICRC
    {
        long Value { get; }

        void Crc(byte[] data, int offset, int length);
    }

    /// <summary>
    /// CRC-8，多项式 0x07。
    /// </summary>
    public class CRC8 : ICRC
    {
        private byte m_Value;

        public long Value
        {
            get { return m_Value; }
        }

        public void Crc(byte[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                // Each byte is XORed into the register, then shifted eight times; a set top bit
                // brings in 0x07, and the byte cast drops bit 8. For the single byte 0x01, the bit
                // reaches the top after seven shifts, and the eighth shift gives 0x100 ^ 0x07,
                // which the cast turns into 0x07.
                m_Value ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    m_Value = (byte)((m_Value & 0x80) != 0 ? (m_Value << 1) ^ 0x07 : m_Value << 1);
            }
        }
    }

    /// <summary>
    /// CRC-16/ARC，反射多项式 0xA001。
    /// </summary>
    public class CRC16 : ICRC
    {
        private ushort m_Value;

        public long Value
        {
            get { return m_Value; }
        }

        public void Crc(byte[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                m_Value ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    m_Value = (ushort)((m_Value & 1) != 0 ? (m_Value >> 1) ^ 0xA001 : m_Value >> 1);
            }
        }
    }

    /// <summary>
    /// CRC-32/IEEE，由 SharpZipLib 的 Crc32 计算。
    /// </summary>
    public class Crc32 : ICRC
    {
        private readonly ICSharpCode.SharpZipLib.Checksum.Crc32 m_Crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

        public long Value
        {
            get { return m_Crc.Value; }
        }

        public void Crc(byte[] data, int offset, int length)
        {
            m_Crc.Update(new System.ArraySegment<byte>(data, offset, length));
        }
    }
}
