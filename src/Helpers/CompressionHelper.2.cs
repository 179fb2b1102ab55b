/*
 * Compresses and decompresses byte arrays in memory with GZip. Compress writes the whole input
 * through a GZipStream into a MemoryStream. Decompress reads a GZipStream over the input in chunks
 * into another MemoryStream. Output of Compress is valid input for Decompress.
 */
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class CompressionHelper
    {
        #region Public Methods

        /// <summary>
        /// 对内存中的二进制流进行压缩
        /// </summary>
        /// <param name="data">二进制流</param>
        /// <returns>返回压缩后的二进制流</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream msOutput = new MemoryStream())
            {
                // leaveOpen is true, so disposing the GZipStream flushes the GZip trailer while
                // msOutput stays open. ToArray is called only after this block for that reason;
                // reading earlier could return incomplete data.
                using (GZipStream gzip = new GZipStream(msOutput, CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return msOutput.ToArray();
            }
        }

        /// <summary>
        /// 对内存中的二进制流进行解压
        /// </summary>
        /// <param name="data">二进制流</param>
        /// <returns>返回解压后的二进制流</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Decompress(byte[] data)
        {
            using (MemoryStream msOutput = new MemoryStream())
            {
                using (MemoryStream msInput = new MemoryStream(data))
                {
                    using (GZipStream gzip = new GZipStream(msInput, CompressionMode.Decompress, true))
                    {
                        byte[] buffer = new byte[1024];
                        int readCount = 0;
                        // Read returns 0 only at the end of the decompressed data. Each pass
                        // copies just readCount bytes, because the last read can fill only part of
                        // the 1024-byte buffer.
                        while ((readCount = gzip.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            msOutput.Write(buffer, 0, readCount);
                        }
                    }
                }
                return msOutput.ToArray();
            }
        }

        #endregion Public Methods
    }
}
