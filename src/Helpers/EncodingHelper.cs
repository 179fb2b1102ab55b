/*
 * Picks a text encoding for raw bytes by handing a signed-byte copy of them to one shared
 * IdentifyEncoding instance, then resolving the returned name through Encoding.GetEncoding. The
 * recognizer is built once in the static constructor, and both overloads reuse it.
 */
namespace Zendarel.Helpers
{
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// 和文字编码匹配相关的辅助函数。
    /// </summary>
    public static class EncodingHelper
    {
        /// <summary>
        /// 自动识别文件编码。
        /// </summary>
        private static IdentifyEncoding recoginzier;

        /// <summary>
        /// 初始化编码识别器。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static EncodingHelper()
        {
            recoginzier = new IdentifyEncoding();
        }

        /// <summary>
        /// 根据样本数据来识别最可能的文本编码。
        /// </summary>
        /// <param name="sampleData">样本数据。</param>
        /// <returns>与样本数据最可能匹配的文本编码。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding GetEncoding(byte[] sampleData)
        {
            // Each byte is cast to sbyte without a check, so values 128 to 255 become -128 to -1;
            // for example, 200 becomes -56.
            sbyte[] array = new sbyte[sampleData.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (sbyte)sampleData[i];
            }
            string encodingString = recoginzier.GetEncodingString(array);

            return Encoding.GetEncoding(encodingString);
        }

        /// <summary>
        /// 指定获取文件的前多少位来猜。
        /// </summary>
        /// <param name="sampleData">样本数据。</param>
        /// <param name="length">取多长的字段进行分析。</param>
        /// <returns>与样本数据最可能匹配的文本编码。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Encoding GetEncoding(byte[] sampleData, int length)
        {
            // Only the first length bytes are copied. A length above sampleData.Length throws
            // IndexOutOfRangeException in the loop, and a negative length throws OverflowException
            // here.
            sbyte[] array = new sbyte[length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (sbyte)sampleData[i];
            }
            string encodingString = recoginzier.GetEncodingString(array);

            return Encoding.GetEncoding(encodingString);
        }
    }
}
