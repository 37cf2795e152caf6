/*
 * Reports OS, app, platform and language information, plus a Windows 7 check and a hotfix check.
 * GetAppVersion prefers the file version of the file named by the app domain's friendly name and
 * falls back on the executing assembly's version, logging each failure. IsKB3033929Installed goes
 * through every installed hotfix listed by WMI.
 */
using System;
using System.Globalization;
using System.Management;
using System.Reflection;
using Microsoft.AppCenter.Crashes;
using System.Diagnostics;

namespace UnicornWinUtil
{
    public static class UnicornWinVersionApi
    {
        static public string GetOsVersion() => Environment.OSVersion.ToString();

        static public string GetAppVersion()
        {
            string appVersion = string.Empty;

            try
            {
                // FriendlyName is passed as a path as it is; when it does not resolve to a file
                // this throws, and the assembly version is used instead.
                appVersion = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.FriendlyName).FileVersion;
            }
            catch (Exception ex)
            {
                UnicornWinLogApi.LogWriter.Write(ex, "Get App Version : Friendly Name");
            }

            if (string.IsNullOrEmpty(appVersion))
            {
                try
                {
                    appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch (Exception ex)
                {
                    UnicornWinLogApi.LogWriter.Write(ex, "Get App Version : Executing Assembly");
                    Crashes.TrackError(ex);
                }
            }


            return appVersion;
        }
        static public string GetPlatformVersion() => (Environment.Is64BitOperatingSystem) ? "x64" : "x86";
        /// <summary>
        /// Fixed at x86, whatever the operating system reports.
        /// </summary>
        static public string GetAppPlatformVersion() => "x86";
        static public string GetLanguageCode() => CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        /// <summary>
        /// Major 6 and minor 1 is the Windows 7 and Server 2008 R2 version number.
        /// </summary>
        static public bool IsWin7() => (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1);

        static public bool IsKB3033929Installed()
        {
            var result = false;
            using (var searcher = new ManagementObjectSearcher("select * from Win32_QuickFixEngineering"))
            using (var hotFixes = searcher.Get())
            {
                foreach (var o in hotFixes)
                {
                    var quickFixEngeneering = (ManagementObject)o;
                    Console.WriteLine(quickFixEngeneering.Properties["HotFixID"].Value);
                    // An exact text match. The loop keeps going after a match, so every hotfix id
                    // is printed to the console.
                    if (quickFixEngeneering.Properties["HotFixID"].Value.ToString() == "KB3033929")
                        result = true;
                }
            }

            return result;
        }
    }
}
