using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class ManagementHelper
    {
        private static PerformanceCounter cpuCounter;

        /// <summary>
        /// Get free space of specified disk.
        /// </summary>
        /// <param name="disk">A string represent a disk.</param>
        /// <returns>Free space(unit: bytes).</returns>
        /// <example>
        /// ManagementHelper.GetFreeSpace("d:");
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetFreeSpace(string disk)
        {
            // Backslashes and single quotes are escaped because the disk string sits inside a
            // quoted WQL literal, for example a'b becomes a\'b. A null disk becomes empty, which
            // matches no drive.
            string safeDisk = (disk ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectCollection drives =
                new ManagementObjectSearcher(
                    new SelectQuery(string.Format("SELECT * FROM Win32_LogicalDisk WHERE DeviceID = '{0}'", safeDisk))).Get();

            // Only the first matching drive is read.
            foreach (ManagementObject drive in drives)
            {
                double space = Convert.ToDouble(drive.Properties["FreeSpace"].Value);
                return space;
            }

            // -1 means no drive matched, which keeps it apart from a drive with 0 bytes free.
            return -1;
        }

        /// <summary>
        /// Get the amount of ram used currently.
        /// </summary>
        /// <returns>Amount of occupied ram.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetRamUsage()
        {
            // WorkingSet64 is the physical memory currently mapped to the process, in bytes.
            long ram = Process.GetCurrentProcess().WorkingSet64;
            return ram;
        }

        /// <summary>
        /// Get the amount of ram used by specified process.
        /// </summary>
        /// <param name="processId">Process id.</param>
        /// <returns>Amount of ram used by the process.</returns>
        /// <exception cref="ArgumentException">If no process with the specified id.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetRamUsage(int processId)
        {
            long ram = Process.GetProcessById(processId).WorkingSet64;
            return ram;
        }

        /// <summary>
        /// Get the percent of cpu used currently.
        /// </summary>
        /// <returns>Percent of cpu used.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetCpuUsage()
        {
            // The counter is a rate, so the first NextValue on a new counter returns 0. Meaningful
            // values need a previous sample.
            return cpuCounter.NextValue();
        }

        /// <summary>
        /// Get cpu id.
        /// </summary>
        /// <returns>Cpu id.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCpuId()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();

                // The method returns null when there is no processor instance, and an empty string
                // when any step throws, for example a null ProcessorId.
                String strCpuInfo = null;

                foreach (ManagementObject mo in moc)
                {
                    strCpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                    break;
                }

                return strCpuInfo;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Get harddisk id.
        /// </summary>
        /// <returns>Harddisk id.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHardDiskId()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                string hdId = null;

                // The first non-null disk wins. No disks gives null, and a missing SerialNumber
                // throws, which yields an empty string.
                foreach (ManagementObject wmi_HD in searcher.Get())
                {
                    if (wmi_HD != null)
                    {
                        hdId = wmi_HD["SerialNumber"].ToString().Trim();
                        break;
                    }
                }

                return hdId;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Get mac addresses of all active net cards from the PC.
        /// </summary>
        /// <returns>List of string that represents serveral mac addresses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetNetCardMACs()
        {
            try
            {
                List<string> MACs = new List<string>();

                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // A null IPEnabled fails the bool cast. Any exception discards the whole list
                    // and returns null, while no enabled adapters gives an empty list.
                    if ((bool) mo["IPEnabled"] == true)
                        MACs.Add(mo["MacAddress"].ToString());
                }

                return MACs;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get ip addresses of all active net cards from the PC.
        /// </summary>
        /// <returns>List of string that represents serveral ip addresses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetNetCardIps()
        {
            try
            {
                List<string> ips = new List<string>();

                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if ((bool) mo["IPEnabled"] == true)
                    {
                        // A null address array throws, so the whole call returns null instead of a
                        // partial list.
                        string[] ip = (string[]) mo["IpAddress"];
                        if (ip.Length > 0)
                            ips.AddRange(ip);
                    }
                }

                return ips;
            }
            catch
            {
                return null;
            }
        }

        static ManagementHelper()
        {
            // The counter is created once here so that every GetCpuUsage call samples the same
            // counter.
            cpuCounter = new PerformanceCounter("Processor", "% Processor Time");
        }
    }
}
