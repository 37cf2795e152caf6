/*
 * Reads single hardware values through WMI. Each public getter passes a WQL query and a property
 * name to GetID, which returns that property of the first object the query yields, converted to a
 * string. GetID returns an empty string when the query yields no object or throws.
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
            // The query selects every column, but only SerialNumber is read.
            return GetID("SELECT * FROM Win32_BaseBoard", "SerialNumber");
        }

        public static string GetCpuProductName()
        {
            return GetID("SELECT Name FROM Win32_Processor", "Name");
        }

        private static string GetID(string query, string queryValue)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection objectCollection = searcher.Get())
                {
                    foreach (ManagementBaseObject managementBaseObject in objectCollection)
                    {
                        // Only the first object is used, so on a machine with several processors
                        // only one processor's value comes back.
                        return managementBaseObject.GetPropertyValue(queryValue).ToString();
                    }

                    return "";
                }
            }
            catch (Exception)
            {
                // A null property value makes ToString throw, and that exception also ends here as
                // an empty string.
                return "";
            }
        }
    }
}
