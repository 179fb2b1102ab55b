/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zendarel.Helpers
{
	/// <summary>
	/// Md5助手。
	/// </summary>
	public static class Md5Helper
	{
		/// <summary>
		/// 返回Md5编码值，并使用Base64编码。
		/// </summary>
		/// <param name="source">要编码的文本。</param>
		public static String GetMd5String(this String source)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
			// The 16-byte digest always encodes to 24 Base64 characters.
			return Convert.ToBase64String(bytes, 0, bytes.Length);
		}
	}
}
