/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the digest as Base64 text rather than hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zendarel.Helpers
{
    /// <summary>
    /// Md5算法的辅助类
    /// </summary>
    public static class Md5Helper
    {
        /// <summary>
        /// 获取Md5摘要后的字符串
        /// </summary>
        /// <param name="source">摘要的原始字符串</param>
        /// <returns>返回摘要后的字符串</returns>
        public static string GetMd5String(string source)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] plantTextData = Encoding.UTF8.GetBytes(source);
            byte[] crtptoTextData = md5.ComputeHash(plantTextData);
            // The 16-byte digest always encodes to 24 Base64 characters, the last two being '='
            // padding.
            return Convert.ToBase64String(crtptoTextData, 0, crtptoTextData.Length);
        }
    }
}
