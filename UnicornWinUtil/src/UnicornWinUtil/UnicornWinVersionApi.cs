/*
 * Reports environment details: OS version text, application version, OS bitness, language code, a
 * Windows 7 check, and whether a particular hotfix is installed. Most getters read a single
 * framework property; GetAppVersion falls back between two sources, and IsKB3033929Installed
 * queries WMI.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.ServiceProcess;
using System.Globalization;
using System.Management;
using Microsoft.AppCenter.Crashes;

namespace UnicornWinUtil
{
    public static class UnicornWinVersionApi
    {
        //운영체제 정보
        public static string GetOsVersion()
        {
            return Environment.OSVersion.ToString();
        }

        //App Version
        public static string GetAppVersion()
        {
            // First tries the file version of the file named by FriendlyName. If that throws or
            // yields an empty value, it uses the version of the assembly that contains this
            // method. Failures are logged, and the result is empty when both sources fail.
            string ret = string.Empty;
            try 
            {
                ret = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.FriendlyName).FileVersion;
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex,"Get App Version : Friendly Name");
            }
            if (string.IsNullOrEmpty(ret) == true)
            {
                try 
                {
                    ret = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch(Exception ex)
                {
                    UnicornWinLogApi.LogWriter.Write(ex, "Get App Version : Executing Assembly");
                    Crashes.TrackError(ex);
                }
            }

            return ret;
        }

        //Platform Version
        public static string GetPlatformVersion()
        {
            // Reflects the operating system's bitness, not that of this process.
            if (Environment.Is64BitOperatingSystem == true)
                return "x64";
            else
                return "x86";
        }

        public static string GetAppPlatformVersion()
        {
            // A fixed value; nothing about the running process is inspected.
            return "x86";
        }

        //언어코드
        public static string GetLanguageCode()
        {
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        //윈도우7 체크
        public static bool IsWin7()
        {
            // Version 6.1 is shared by Windows 7 and Windows Server 2008 R2, so both return true.
            return (Environment.OSVersion.Version.Major == 6 
                && Environment.OSVersion.Version.Minor == 1);
        }

        //kb3033929 윈도우7 호환 업데이트 설치 여부
        public static bool IsKB3033929Installed()
        {
            // Scans every installed hotfix, writes each HotFixID to the console and looks for an
            // exact match. WMI exceptions are not caught here and reach the caller.
            bool isInstalled = false;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_QuickFixEngineering"))
            using (ManagementObjectCollection hotFixes = searcher.Get())
                foreach (ManagementObject mo in hotFixes)
                {
                    Console.WriteLine(mo.Properties["HotFixID"].Value);
                    if (mo.Properties["HotFixID"].Value.ToString() == "KB3033929")
                    {
                        isInstalled = true;
                    }
                }

            return isInstalled;
        }
    }
}
