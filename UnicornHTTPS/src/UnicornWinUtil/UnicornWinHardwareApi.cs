/*
 * Reads hardware identifiers and the CPU name through WMI queries. Each public method passes a
 * query and a property name to GetID. GetID returns the first result's property as text, or an
 * empty string when the query yields no row or anything throws. A null property value also ends in
 * the empty string, because its ToString throws.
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

        static private string GetID(string query, string queryValue)
        {
            try
            {
                using (var queryResult = new ManagementObjectSearcher(query))
                using (var queryCollection = queryResult.Get())
                {
                    foreach (ManagementObject managementObject in queryCollection)
                    {
                        // Only the first row counts, so on a machine with several processors the
                        // later ones are ignored.
                        return managementObject.GetPropertyValue(queryValue).ToString();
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
