/*
 * Downloads small HTTP resources, either as a decoded string or written into a caller's stream as
 * UTF-8, and stops once a size limit given in kilobytes is reached. Each shorter overload fills in
 * one default (512 KB, an int.MaxValue timeout, the default proxy) and calls the next longer one,
 * ending in two worker methods. Both workers follow redirects but throw IOException if the final
 * address left the requested host. They pick the text encoding from the first chunk read and then
 * decode every later chunk with the same Decoder.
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
	/// <summary>
	/// 提供与网络操作相关的种种帮助的类。
	/// </summary>
	public static class WebHelper
	{
		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源（最大容量512KB）。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <returns>读取到的文本数据。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Download(string url)
		{
			// The limit is in kilobytes, so 512 allows about 524,288 bytes before reading stops.
			return Download(url, 512);
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="maxSize">资源最大尺寸，单位：KB。</param>
		/// <returns>读取到的文本数据。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Download(string url, int maxSize)
		{
			return Download(url, maxSize, int.MaxValue);
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="maxSize">资源最大尺寸，单位：KB。</param>
		/// <param name="timeout">超时时间。</param>
		/// <returns>读取到的文本数据。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Download(string url, int maxSize, int timeout)
		{
			// The timeout becomes HttpWebRequest.Timeout, which is in milliseconds.
			return Download(url, maxSize, timeout, WebProxy.GetDefaultProxy());
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="maxSize">资源最大尺寸，单位：KB。</param>
		/// <param name="timeout">超时时间。</param>
		/// <param name="proxy">代理。</param>
		/// <returns>读取到的文本数据。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Download(string url, int maxSize, int timeout, WebProxy proxy)
		{
			StringBuilder builder = new StringBuilder();
			int size = 0;
			byte[] buffer = new byte[1024];
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Proxy = proxy;
			request.AllowAutoRedirect = true;
			request.Timeout = timeout;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				// Redirects are allowed to happen, but any final host that differs from the
				// requested one, ignoring case, is rejected here.
				if (!response.ResponseUri.Host.Equals(request.Address.Host, StringComparison.CurrentCultureIgnoreCase))
					throw new IOException("网页重定向到了一个新地址。");
				Regex hostReg = new Regex(string.Format(@"^[a-zA-Z]+://{0}(/[^\?#]*)*(\?[^#]*)?(#.*)?$", response.ResponseUri.Host), RegexOptions.IgnoreCase | RegexOptions.Compiled);
				// If the requested URL does not fully match the pattern (for example because it
				// carries a port) but the final address does, the response is also treated as a
				// redirect.
				if (hostReg.Match(url.Trim()).Value.Length != url.Trim().Length)
				{
					string respUri = response.ResponseUri.ToString();
					if (hostReg.Match(respUri.Trim()).Value.Length == respUri.Trim().Length)
						throw new IOException("网页重定向到了一个新地址。");
				}
				using (Stream stream = response.GetResponseStream())
				{
					int len = 0;
					Encoding encoding = null;
					Decoder decoder = null;
					while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						if (encoding == null)
						{
							// The encoding is chosen once, from at most the first 1024 bytes, and
							// is not re-checked for later chunks.
							encoding = EncodingHelper.GetEncoding(buffer, len);
							// A single Decoder keeps its state between reads, so a multibyte
							// character split across two 1 KB reads is still decoded correctly.
							decoder = encoding.GetDecoder();
						}
						// GetMaxCharCount gives the worst-case size, so the char buffer is always
						// large enough for one chunk.
						char[] chars = new char[encoding.GetMaxCharCount(len)];
						builder.Append(chars, 0, decoder.GetChars(buffer, 0, len, chars, 0));
						size += len;
						// The check runs after the chunk is appended, so the output can overshoot.
						// With maxSize 1, the first full 1024-byte read already stops the loop.
						if (size >= maxSize * 1024)
						{
							// Aborting keeps the rest of the body from being read when the
							// response is disposed.
							request.Abort();
							break;
						}
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源（最大容量512KB）。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="stream">输出流。</param>
		/// <returns>数据量。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int Download(string url, Stream stream)
		{
			return Download(url, stream, 512);
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="stream">输出流。</param>
		/// <param name="maxSize">资源最大尺寸，单位：KB。</param>
		/// <returns>数据量。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int Download(string url, Stream stream, int maxSize)
		{
			return Download(url, stream, maxSize, int.MaxValue);
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="stream">输出流。</param>
		/// <param name="maxSize">资源最大尺寸，单位：KB。</param>
		/// <param name="timeout">超时时间。</param>
		/// <returns>数据量。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int Download(string url, Stream stream, int maxSize, int timeout)
		{
			return Download(url, stream, maxSize, timeout, WebProxy.GetDefaultProxy());
		}

		/// <summary>
		/// 下载诸如文本文件之类的比较小的Web资源。
		/// </summary>
		/// <param name="url">资源地址。</param>
		/// <param name="stream">输出流。</param>
		/// <param name="maxSize">资源最大尺寸，单位：KB。</param>
		/// <param name="timeout">超时时间。</param>
		/// <param name="proxy">代理。</param>
		/// <returns>数据量。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int Download(string url, Stream stream, int maxSize, int timeout, WebProxy proxy)
		{
			int size = 0;
			byte[] buffer = new byte[1024];
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Proxy = proxy;
			request.AllowAutoRedirect = true;
			request.Timeout = timeout;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				if (!response.ResponseUri.Host.Equals(request.Address.Host, StringComparison.CurrentCultureIgnoreCase))
					throw new IOException("网页重定向到了一个新地址。");
				Regex hostReg = new Regex(string.Format(@"^[a-zA-Z]+://{0}(/[^\?#]*)*(\?[^#]*)?(#.*)?$", response.ResponseUri.Host), RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (hostReg.Match(url.Trim()).Value.Length != url.Trim().Length)
				{
					string respUri = response.ResponseUri.ToString();
					if (hostReg.Match(respUri.Trim()).Value.Length == respUri.Trim().Length)
						throw new IOException("网页重定向到了一个新地址。");
				}
				using (Stream respStream = response.GetResponseStream())
				{
					int len = 0;
					Encoding encoding = null;
					Decoder decoder = null;
					while ((len = respStream.Read(buffer, 0, buffer.Length)) > 0)
					{
						if (encoding == null)
						{
							encoding = EncodingHelper.GetEncoding(buffer, len);
							decoder = encoding.GetDecoder();
						}
						byte[] temp;
						// This is a reference comparison. Any encoding object other than
						// Encoding.UTF8 sends the chunk down the re-encoding path.
						if (encoding != Encoding.UTF8)
						{
							char[] chars = new char[encoding.GetMaxCharCount(len)];
							// After re-encoding, len holds the UTF-8 byte count, so size and the
							// return value count bytes written, not bytes received.
							temp = Encoding.UTF8.GetBytes(chars, 0, decoder.GetChars(buffer, 0, len, chars, 0));
							len = temp.Length;
						}
						else
						{
							// UTF-8 input is copied through unchanged. Only the first len bytes of
							// the shared buffer are written.
							temp = buffer;
						}
						stream.Write(temp, 0, len);
						size += len;
						if (size >= maxSize * 1024)
						{
							request.Abort();
							break;
						}
					}
					// The caller's stream is flushed but not closed, and its position is left
					// after the last write.
					stream.Flush();
				}
			}
			return size;
		}
	}
}
