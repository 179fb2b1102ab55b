/*
 * Packs a dotted IPv4 address into a long by giving each of its four parts three decimal digits,
 * and Long2Ip splits such a number back into an address.
 */
using System;
using System.Net;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 转换帮助类
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// 将ip转换为长整数
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long Ip2Long(IPAddress ip)
        {
            string[] ipbits = ip.ToString().Split(new[] { '.' });
            long ipvalue = long.Parse(ipbits[0]) * 1000000000L + long.Parse(ipbits[1]) * 1000000L + long.Parse(ipbits[2]) * 1000L + long.Parse(ipbits[3]);
            return ipvalue;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IPAddress Long2Ip(long ipdata)
        {
            // Peels three-digit groups off from the right, so 192168001010 gives part4 10, part3
            // 1, part2 168 and part1 192.
            long part4 = ipdata % 1000;
            long part3 = (ipdata % 1000000) / 1000;
            long part2 = (ipdata % 1000000000) / 1000000;
            long part1 = ipdata / 1000000000;
            IPAddress ip = IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", part1, part2, part3, part4));
            return ip;
        }
    }
}
