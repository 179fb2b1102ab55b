/*
 * Downloads a URL with HttpWebRequest, either into a string or into a caller's stream, and stops
 * reading once a size limit given in kilobytes is reached. The shorter overloads fill in defaults
 * one at a time (512 KB, int.MaxValue milliseconds, the default proxy) and end in the two full
 * methods. Both full methods reject a response whose final host differs from the requested one,
 * and one where a deeper URL was redirected to the bare site root. They then decode the body with
 * an encoding picked from its first chunk.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class WebHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Download(string url)
        {
            // maxSize is in kilobytes, so 512 here means reading stops after at least 512 × 1024 =
            // 524288 bytes.
            return Download(url, 512);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Download(string url, int maxSize)
        {
            return Download(url, maxSize, int.MaxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Download(string url, int maxSize, int timeout)
        {
            return Download(url, maxSize, timeout, WebProxy.GetDefaultProxy());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Download(string url, int maxSize, int timeout, WebProxy proxy)
        {
            StringBuilder strRlt = new StringBuilder();

            int totalLength = 0;
            byte[] readBuffer = new byte[1024];

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Proxy = proxy;
            request.AllowAutoRedirect = true;
            // Timeout is in milliseconds; the int.MaxValue default from the shorter overloads is
            // about 24.8 days.
            request.Timeout = timeout;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // After redirects, ResponseUri holds the final address. Any host change, even to a
                // subdomain, throws IOException before any of the body is read; case is ignored in
                // the comparison.
                if (!response.ResponseUri.Host.Equals(request.Address.Host, StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new IOException("请求地址跨域重定向到其它域以至于引起跨域");
                }
                else
                {
                    Regex urlRegex = new Regex(string.Format(@"^https?://(?:[a-z0-9-]+\.)*{0}[\?/]?", response.ResponseUri.Host), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    if (!urlRegex.Match(url.Trim()).Value.Length.Equals(url.Trim().Length))
                    {
                        string urlString = response.ResponseUri.ToString();
                        if (urlRegex.Match(urlString.Trim()).Value.Length.Equals(urlString.Trim().Length))
                        {
                            throw new IOException("意外发生,这可能是因为对方服务器主动屏蔽了本程序的IP导致提示跨域请求拒绝的界面");
                        }
                    }
                }
                using (Stream streamResponse = response.GetResponseStream())
                {
                    int readLength = 0;
                    Encoding encoding = null;
                    Decoder decoder = null;
                    while ((readLength = streamResponse.Read(readBuffer, 0, readBuffer.Length)) > 0)
                    {
                        if (encoding == null)
                        {
                            // The encoding is chosen once, from the first chunk only. The same
                            // Decoder is then reused, so a multi-byte character split across two
                            // 1024-byte reads is still decoded correctly.
                            encoding = EncodingHelper.GetEncoding(readBuffer, readLength);
                            decoder = encoding.GetDecoder();
                        }

                        // GetMaxCharCount gives only an upper bound, so just the count returned by
                        // GetChars is appended.
                        char[] chars = new char[encoding.GetMaxCharCount(readLength)];
                        strRlt.Append(chars, 0, decoder.GetChars(readBuffer, 0, readLength, chars, 0));
                        totalLength += readLength;

                        // The limit is checked after the chunk is kept, so up to 1023 bytes past
                        // maxSize kilobytes can be included. Abort ends the connection instead of
                        // reading the rest of the body.
                        if (totalLength >= maxSize * 1024) { request.Abort(); break; }
                    }
                }
            }

            return strRlt.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Download(string url, Stream stream)
        {
            return Download(url, stream, 512);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Download(string url, Stream stream, int maxSize)
        {
            return Download(url, stream, maxSize, int.MaxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Download(string url, Stream stream, int maxSize, int timeout)
        {
            return Download(url, stream, maxSize, timeout, WebProxy.GetDefaultProxy());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Download(string url, Stream stream, int maxSize, int timeout, WebProxy proxy)
        {
            int totalLength = 0;
            byte[] readBuffer = new byte[1024];

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Proxy = proxy;
            request.AllowAutoRedirect = true;
            request.Timeout = timeout;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (!response.ResponseUri.Host.Equals(request.Address.Host, StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new IOException("请求地址跨域重定向到其它域以至于引起跨域");
                }
                else
                {
                    Regex urlRegex = new Regex(string.Format(@"^https?://(?:[a-z0-9-]+\.)*{0}[\?/]?", response.ResponseUri.Host), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    if (!urlRegex.Match(url.Trim()).Value.Length.Equals(url.Trim().Length))
                    {
                        string urlString = response.ResponseUri.ToString();
                        if (urlRegex.Match(urlString.Trim()).Value.Length.Equals(urlString.Trim().Length))
                        {
                            throw new IOException("意外发生,这可能是因为对方服务器主动屏蔽了本程序的IP导致提示跨域请求拒绝的界面");
                        }
                    }
                }
                using (Stream streamResponse = response.GetResponseStream())
                {
                    int readLength = 0;
                    Encoding encoding = null;
                    Decoder decoder = null;
                    while ((readLength = streamResponse.Read(readBuffer, 0, readBuffer.Length)) > 0)
                    {
                        if (encoding == null)
                        {
                            encoding = EncodingHelper.GetEncoding(readBuffer, readLength);
                            decoder = encoding.GetDecoder();
                        }
                        byte[] writeBuffer;
                        // Bodies in any other encoding are decoded and re-encoded as UTF-8 before
                        // writing. readLength is replaced by the re-encoded size, and that size is
                        // what totalLength counts.
                        if (encoding != Encoding.UTF8)
                        {
                            char[] chars = new char[encoding.GetMaxCharCount(readLength)];
                            writeBuffer = Encoding.UTF8.GetBytes(chars, 0, decoder.GetChars(readBuffer, 0, readLength, chars, 0));
                            readLength = writeBuffer.Length;
                        }
                        else
                        {
                            // A UTF-8 body is written through unchanged, straight from the read
                            // buffer.
                            writeBuffer = readBuffer;
                        }

                        stream.Write(writeBuffer, 0, readLength);
                        totalLength += readLength;

                        if (totalLength >= maxSize * 1024) { request.Abort(); break; }
                    }
                    stream.Flush();
                }
            }
            // Returns the number of bytes written to stream, which can differ from the number
            // downloaded when the body was re-encoded. The caller's stream is flushed but not
            // closed or rewound.
            return totalLength;
        }
    }
}
