/*
 * Reads single hardware and system identifiers through WMI queries. Every getter goes through
 * GetID, which returns a property of the first matching object as text, or an empty string.
 */
using System;
using System.Management;

namespace UnicornWinUtil
{
    public static class UnicornWinHardwareApi
    {
        public static string GetWindowsUUID()
        {
            return GetID("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID");
        }

        public static string GetCpuID()
        {
            return GetID("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
        }

        public static string GetMotherBoardUUID()
        {
            return GetID("SELECT * FROM Win32_BaseBoard", "SerialNumber");
        }
        
        public static string GetCpuProductName()
        {
            return GetID("SELECT Name FROM Win32_Processor", "Name");
        }

        /// <summary>
        /// Only the first result is used, so on a machine with several processors the CPU getters
        /// report the first one. An empty result set or any exception, including a missing or null
        /// property, gives "".
        /// </summary>
        private static string GetID(string query, string queryValue)
        {
            try
            {
                using (ManagementObjectSearcher mbs = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection queryCollection = mbs.Get())
                {
                    foreach (ManagementObject item in queryCollection)
                    {
                        return item.GetPropertyValue(queryValue).ToString();
                    }
                    return "";
                }
            }
            catch (Exception) 
            {
                return "";
            }
        }
    }
}
