using System;
using System.Net;

namespace Zendarel.Helpers
{
    public static class ConvertHelper
    {
        public static long Ip2Long(IPAddress ip) {
            string[] ips = ip.ToString().Split('.');
            return long.Parse(ips[0]) * 1000000000 + long.Parse(ips[1]) * 1000000 + long.Parse(ips[2]) * 1000 + long.Parse(ips[3]);
        }

        /// <summary>
        /// Inverse of Ip2Long, splitting by powers of 1000: 192168001010 gives 192.168.1.10.
        /// </summary>
        public static IPAddress Long2Ip(long ipdata) {
            long ip4 = ipdata % 1000;
            long ip3 = ipdata % 1000000 / 1000;
            long ip2 = ipdata % 1000000000 / 1000000;
            long ip1 = ipdata / 1000000000;
            return IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", ip1, ip2, ip3, ip4));
        }
    }
}
