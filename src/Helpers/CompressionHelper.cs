/*
 * Compresses a byte array into GZip format in memory and expands GZip data back into bytes. Each
 * call builds and disposes its own streams, so no state is shared between calls.
 */
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class CompressionHelper
    {
        #region method GZip_Compress
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Compress(byte[] data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // Passing true keeps ms open after the GZip stream is disposed. Disposing the GZip
                // stream writes the final block and trailer, so ToArray must run after this inner
                // using block ends.
                using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
        #endregion

        #region method GZip_Decompress
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Decompress(byte[] data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (System.IO.MemoryStream compressed = new System.IO.MemoryStream(data))
                {
                    using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(compressed, System.IO.Compression.CompressionMode.Decompress, true))
                    {
                        // Decompressed bytes are copied in 1 KB chunks until Read returns 0. Input
                        // that is not GZip data throws from Read.
                        byte[] buff = new byte[1024 * 1];
                        int count = 0;
                        while ((count = gzip.Read(buff, 0, buff.Length)) > 0)
                        {
                            ms.Write(buff, 0, count);
                        }
                    }
                }
                return ms.ToArray();
            }
        }
        #endregion
    }

}
