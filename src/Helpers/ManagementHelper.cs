namespace Zendarel.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;

    public static class ManagementHelper
    {
        #region Atributos

        /// <summary>
        /// Created once for the whole type. The first NextValue on this counter returns 0, so the
        /// first reading is 0 and later readings cover the time since the previous call.
        /// </summary>
        private static PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");

        #endregion

        /// <summary>
        /// Obtem o espaco livre em disco.
        /// </summary>
        /// <param name="disk">Drive que se quer obter o uso, exemplo: C:\</param>
        /// <returns>Retorna o espaco livre em disco em bytes</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Double GetFreeSpace(String disk)
        {
            // Backslashes and single quotes are escaped for the WQL string literal, so C:\ becomes
            // C:\\ in the query; a null disk formats as an empty name.
            String safeDisk = disk == null ? null : disk.Replace("\\", "\\\\").Replace("'", "\\'");

            ManagementObjectSearcher driveSearch = new ManagementObjectSearcher(
                new SelectQuery(String.Format("Select * from Win32_Volume Where Name= '{0}'", safeDisk)));

            ManagementObjectCollection volume = driveSearch.Get();

            foreach (ManagementObject aVolume in volume)
            {
                // Only the first matching volume is read, and FreeSpace is in bytes.
                return Convert.ToDouble(aVolume.Properties["FreeSpace"].Value);
            }

            // -1 means no volume matched the given name.
            return -1;
        }

        /// <summary>
        /// Obtem o uso da memoria RAM da aplicacion em si
        /// </summary>
        /// <returns>Retorna o numero de bytes em uso pelo processo</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Int64 GetRamUsage()
        {
            // The working set is the physical memory currently mapped to the process.
            return Process.GetCurrentProcess().WorkingSet64;
        }

        /// <summary>
        /// Obtem o uso da memoria RAM da um processo
        /// </summary>
        /// <returns>Retorna o numero de bytes em uso pelo processo</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Int64 GetRamUsage(Int32 processId)
        {
            // Throws when no process with this id is running.
            return Process.GetProcessById(processId).WorkingSet64;
        }

        /// <summary>
        /// Obtem o percentual de uso de CPU
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Single GetCpuUsage()
        {
            return cpuCounter.NextValue();
        }

        /// <summary>
        /// Obtem o identificador do processador
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetCpuId()
        {
            // Any failure yields an empty string, while finding no processor yields null, so
            // callers have to handle both.
            try
            {
                var mc = new ManagementClass("win32_processor");

                ManagementObjectCollection moc = mc.GetInstances();

                String info = null;

                //só existirá um

                foreach (ManagementObject mo in moc)
                {
                    // Only the first processor instance is read.
                    info = mo.Properties["processorID"].Value.ToString();

                    break;
                }

                return info;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Retorna o serial do HD
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetHardDiskId()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia");

                String serial = null;

                foreach (ManagementObject wmi_HD in searcher.Get())
                {
                    if (wmi_HD != null)
                    {
                        // Only the first non-null entry is used. A missing serial throws on
                        // ToString and ends in the empty string from the catch.
                        serial = wmi_HD["SerialNumber"].ToString().Trim();

                        break;
                    }
                }

                return serial;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Obtem os enderecos MAC das placas de rede
        /// </summary>
        /// <returns>Nulo em caso de erro</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<String> GetNetCardMACs()
        {
            // Any failure returns null, including one adapter without a MAC address, but no
            // IP-enabled adapter gives an empty list.
            try
            {
                var colMacs = new List<String>();

                var oMan = new ManagementClass("Win32_NetworkAdapterConfiguration");

                ManagementObjectCollection oReturn = oMan.GetInstances();

                foreach (ManagementObject oMo in oReturn)
                {
                    // Only adapters with IPEnabled set are included.
                    if ((Boolean) oMo["IPEnabled"])
                    {
                        colMacs.Add(oMo["MacAddress"].ToString());
                    }
                }

                return colMacs;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Obtem IP da aplicacion atual
        /// </summary>
        /// <returns>Nulo se nao encontrado</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<String> GetNetCardIps()
        {
            try
            {
                var colMacs = new List<String>();

                var oMan = new ManagementClass("Win32_NetworkAdapterConfiguration");

                ManagementObjectCollection oReturn = oMan.GetInstances();

                foreach (ManagementObject oMo in oReturn)
                {
                    if ((Boolean) oMo["IPEnabled"])
                    {
                        // One adapter can carry several addresses, and all of them are added in
                        // order.
                        var ipAddress = (String[]) oMo["IPAddress"];

                        if (ipAddress.Length > 0)
                        {
                            colMacs.AddRange(ipAddress);
                        }
                    }
                }

                return colMacs;
            }
            catch
            {
                return null;
            }
        }
    }
}
