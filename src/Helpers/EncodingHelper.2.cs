using System.Runtime.CompilerServices;
using System.Text;

namespace Zendarel.Helpers
{
    /// <summary>
    /// A bunch helper functions for guess encoding of string.
    /// </summary>
    public static class EncodingHelper
    {
        /// <summary>
        /// One detector instance is shared by every call and is built in the static constructor,
        /// before the first GetEncoding.
        /// </summary>
        private static IdentifyEncoding encodingHelper;

        static EncodingHelper()
        {
            encodingHelper = new IdentifyEncoding();
        }

        /// <summary>
        /// Guess byte[] encoding.
        /// </summary>
        /// <param name="sampleData">A sample for you to guess encoding.</param>
        /// <returns>Microsoft detected encoding.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding GetEncoding(byte[] sampleData)
        {
            // The detector takes sbyte, so each byte is reinterpreted bit for bit. In the default
            // unchecked context 0xC3 (195) becomes -61.
            sbyte[] datas = new sbyte[sampleData.Length];
            for (int i = 0; i < datas.Length; i++)
            {
                datas[i] = (sbyte)sampleData[i];
            }

            string encodingName = encodingHelper.GetEncodingString(datas);

            // Encoding.GetEncoding throws ArgumentException when the detected name is not a known
            // encoding.
            Encoding encoding = Encoding.GetEncoding(encodingName);
            return encoding;
        }

        /// <summary>
        /// Guess byte[] encoding.
        /// </summary>
        /// <param name="sampleData">A sample for you to guess encoding.</param>
        /// <param name="length">length of sample you want.</param>
        /// <returns>Microsoft detected encoding.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding GetEncoding(byte[] sampleData, int length)
        {
            // Only the first length bytes are examined. A length larger than sampleData throws
            // IndexOutOfRangeException, and a negative one throws OverflowException.
            sbyte[] datas = new sbyte[length];
            for (int i = 0; i < datas.Length; i++)
            {
                datas[i] = (sbyte)sampleData[i];
            }

            string encodingName = encodingHelper.GetEncodingString(datas);

            Encoding encoding = Encoding.GetEncoding(encodingName);
            return encoding;
        }
    }
}
