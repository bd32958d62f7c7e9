/*
 * Collects machine details for install-server requests: the first active adapter's hardware
 * address, a Windows release label and the OS bitness.
 */
using System.Net.NetworkInformation;
using SOLMEREN.Modules.Configuration;

namespace SOLMEREN.AutoUpdater.UpdateTriggers.WebService
{

    class ComputerInfo
    {
        /// <summary>
        /// Returns an empty string when no interface is up; the address comes back as hex digits
        /// without separators.
        /// </summary>
        public static string GetMacAddress()
        {
            string physicalAddress = "";

            //Grab the first network interface card that is up
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    physicalAddress += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }
            return physicalAddress;
        }

        /// <summary>
        /// Maps major.minor to a label: 10.0 gives '10.0', 6.3 gives '8.1', 6.2 gives '8.0', 6.1
        /// gives '7.0', and any other pair gives 'unknown'.
        /// </summary>
        public static string GetWinOSInfo()
        {
            var majorVersion = System.Environment.OSVersion.Version.Major;
            var minorVersion = System.Environment.OSVersion.Version.Minor;
            var OSInfo = "unknown";

            if ((majorVersion == 10) && (minorVersion == 0))
            {
                OSInfo = "10.0";
            }
            else if ((majorVersion == 6) && (minorVersion == 3))
            {
                OSInfo = "8.1";
            }
            else if ((majorVersion == 6) && (minorVersion == 2))
            {
                OSInfo = "8.0";
            }
            else if ((majorVersion == 6) && (minorVersion == 1))
            {
                OSInfo = "7.0";
            }
            return OSInfo;
        }

        /// <summary>
        /// Reports the operating system's bitness, not the current process's.
        /// </summary>
        public static bool IsOS64Bit() 
        {
            return System.Environment.Is64BitOperatingSystem;
        }

    }

}
