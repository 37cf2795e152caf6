using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Microsoft.AppCenter.Crashes;
using UnicornWinUtil;
using Microsoft.AppCenter.Analytics;

namespace UnicornWinUtil
{
    /// <summary>
    /// Registry helpers: per-user autostart, browser discovery, OS name and the Unicorn install
    /// keys.
    /// </summary>
    public static class UnicornWinRegistryApi
    {
        public static class AutoStart
        {
            /// <summary>
            /// The writable Run key is opened once and cached for the process lifetime. If opening
            /// fails or the key is missing, the field stays null and the next call tries again.
            /// </summary>
            private static RegistryKey _RegistryKey;

            public static bool IsRegistered(string appName)
            {
                var registryKey = GetRegistryKey();

                if (registryKey == null)
                {
                    return false;
                }

                return _RegistryKey.GetValue(appName) != null;
            }

            public static void Register(string appName, string appStartCmd)
            {
                var registryKey = GetRegistryKey();

                if (registryKey == null)
                {
                    return;
                }

                // Windows runs this value as a command line at the current user's logon.
                _RegistryKey.SetValue(appName, appStartCmd);
            }

            public static void UnRegister(string appName)
            {
                var registryKey = GetRegistryKey();

                if (registryKey == null)
                {
                    return;
                }

                // Passing false means a missing value is ignored instead of throwing.
                _RegistryKey.DeleteValue(appName, false);
            }

            private static RegistryKey GetRegistryKey()
            {
                if (_RegistryKey == null)
                {
                    try
                    {
                        _RegistryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                    }
                    catch (Exception)
                    {
                        _RegistryKey = null;
                    }
                }

                return _RegistryKey;
            }
        }

        public static class WebBrowserInfo
        {
            /// <summary>
            /// Lookups ignore case. This set filters only the App Paths source; StartMenuInternet
            /// entries are not checked against it. If the set is replaced through the setter, the
            /// replacement's comparer decides matching.
            /// </summary>
            public static HashSet<string> BrowserFileNameSet { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "iexplore.exe",
                "chrome.exe",
                "whale.exe",
                "MicrosoftEdgeCP.exe",
                "msedge.exe",
                "firefox.exe",
                "vivaldi.exe",
                "Launcher.exe",
                "PuffinSecureBrowser.exe",
                "browser.exe",
                "brave.exe",
                "UCBrowser.exe"
            };

            public static Dictionary<string, string> AppCenterProperty { get; set; } = new Dictionary<string, string>();


            /// <summary>
            /// Browser 이름 기준으로 리스트 가져오기
            /// </summary>
            /// <returns></returns>
            public static IEnumerable<string> GetBrowserFilePathList()
            {
                // Shared by all four sources, so a file name found once is skipped later. The call
                // order sets precedence: HKLM StartMenuInternet, HKCU StartMenuInternet, HKLM App
                // Paths, HKCU App Paths.
                HashSet<string> exceptionList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var listForResult = new List<string>();
                var isAnySomthingWrong = false;
                var stbCrashMsg = new StringBuilder();

                string failInfo;
                var fromStartMenuInternet_LocalMachine = GetBrowserFromStartMenuInternet(Registry.LocalMachine, ref exceptionList, out failInfo);
                listForResult.AddRange(fromStartMenuInternet_LocalMachine);

                if (string.IsNullOrEmpty(failInfo) == false)
                {
                    isAnySomthingWrong = true;
                    stbCrashMsg.AppendLine("1. Registry.LocalMachine, StartMenuInternet");
                    BuildLog(ref stbCrashMsg, fromStartMenuInternet_LocalMachine, failInfo);
                }

                string failInfo_1;
                var fromStartMenuInternet_CurrentUser = GetBrowserFromStartMenuInternet(Registry.CurrentUser, ref exceptionList, out failInfo_1);
                listForResult.AddRange(fromStartMenuInternet_CurrentUser);

                // Once an earlier source has failed, every later source is logged too, even when
                // it succeeded, so the report covers everything from the first failure on.
                if (isAnySomthingWrong == true || string.IsNullOrEmpty(failInfo_1) == false)
                {
                    isAnySomthingWrong = true;
                    stbCrashMsg.AppendLine("2. Registry.CurrentUser, StartMenuInternet");
                    BuildLog(ref stbCrashMsg, fromStartMenuInternet_CurrentUser, failInfo_1);
                }

                string failInfo_2;
                var fromAppPaths_LocalMachine = GetBrowserFromAppPaths(Registry.LocalMachine, ref exceptionList, out failInfo_2);
                listForResult.AddRange(fromAppPaths_LocalMachine);

                if (isAnySomthingWrong == true || string.IsNullOrEmpty(failInfo_2) == false)
                {
                    isAnySomthingWrong = true;
                    stbCrashMsg.AppendLine("3. Registry.LocalMachine, AppPaths");
                    BuildLog(ref stbCrashMsg, fromAppPaths_LocalMachine, failInfo_2);
                }

                string failInfo_3;
                var fromAppPaths_CurrentUser = GetBrowserFromAppPaths(Registry.CurrentUser, ref exceptionList, out failInfo_3);
                listForResult.AddRange(fromAppPaths_CurrentUser);

                if (isAnySomthingWrong == true || string.IsNullOrEmpty(failInfo_3) == false)
                {
                    isAnySomthingWrong = true;
                    stbCrashMsg.AppendLine("4. Registry.CurrentUser, AppPaths");
                    BuildLog(ref stbCrashMsg, fromAppPaths_CurrentUser, failInfo_3);
                }

                // A report is sent only when some source failed. The collected list is returned
                // either way.
                if (isAnySomthingWrong == true)
                {
                    Console.WriteLine(stbCrashMsg.ToString());
                    var attach = ErrorAttachmentLog.AttachmentWithText(stbCrashMsg.ToString(), "BrowserListError.txt");
                    Crashes.TrackError(new Exception("Get Browser Exception"), null, attach);
                }

                RegistryKey registryKey = null;
                try
                {
                    // The ?. chain stops at the first missing key, and any exception leaves
                    // registryKey null. The key only gates the legacy Edge path below.
                    registryKey = Registry.ClassesRoot.OpenSubKey("Local Settings")?.OpenSubKey("Software")?.OpenSubKey("Microsoft")?.OpenSubKey("Windows")?.OpenSubKey("CurrentVersion")?.OpenSubKey("AppModel")?.OpenSubKey("PackageRepository")?.OpenSubKey("Packages");
                }
                catch (Exception) // ignore Exception
                { }

                if (registryKey != null)
                {
                    // Old Version edge
                    if (File.Exists(@"C:\Windows\System32\MicrosoftEdgeCP.exe"))
                    {
                        // This path is added without consulting exceptionList.
                        listForResult.Add(@"C:\Windows\System32\MicrosoftEdgeCP.exe");
                    }
                }

                return listForResult.AsEnumerable<string>();
            }

            /// <summary>
            /// Writes only the file name of each path found, then the failure text.
            /// </summary>
            private static void BuildLog(ref StringBuilder log, IEnumerable<string> list, string failInfo)
            {
                log.AppendLine("<Browser List>");
                foreach (string path in list)
                {
                    log.AppendLine("  - " + Path.GetFileName(path));
                }
                log.AppendLine();
                log.AppendLine(failInfo);
            }

            /// <summary>
            /// Reads each client's shell\open\command default value and keeps it if the file
            /// exists. failInfo holds only the last failure. A missing root key gives an empty list
            /// and an empty failInfo, so nothing is reported.
            /// </summary>
            private static IEnumerable<string> GetBrowserFromStartMenuInternet(RegistryKey registryKey, ref HashSet<string> exceptionList, out string failInfo)
            {
                var retList = new List<string>();
                RegistryKey startMenuInternetRegistryKey = null;
                failInfo = string.Empty;

                try
                {
                    // A missing intermediate key makes OpenSubKey return null. The next call then
                    // throws, and that is caught as an empty result.
                    startMenuInternetRegistryKey = registryKey.OpenSubKey("SOFTWARE").OpenSubKey("Clients").OpenSubKey("StartMenuInternet");
                }
                catch (Exception)
                {
                    return retList.AsEnumerable<string>();
                }

                if (startMenuInternetRegistryKey == null)
                {
                    return retList.AsEnumerable<string>();
                }

                var startMenuInternetNames = startMenuInternetRegistryKey.GetSubKeyNames();
                if (startMenuInternetNames == null)
                {
                    return retList.AsEnumerable<string>();
                }

                foreach (string browserName in startMenuInternetNames)
                {
                    if (string.IsNullOrEmpty(browserName))
                    {
                        continue;
                    }

                    RegistryKey commandKey = null;
                    RegistryKey openKey = null;
                    RegistryKey shellKey = null;
                    RegistryKey browserKey = null;

                    object commandValue = null;
                    string commandValueString = null;

                    try
                    {
                        // browserName = Chrome, Whale, MicrosoftEgde
                        browserKey = startMenuInternetRegistryKey.OpenSubKey(browserName);
                        shellKey = browserKey.OpenSubKey("shell");
                        openKey = shellKey.OpenSubKey("open");
                        commandKey = openKey.OpenSubKey("command");
                        commandValue = commandKey.GetValue(string.Empty);
                        // All leading and trailing quotes are stripped. For example,
                        // "C:\P\chrome.exe" becomes C:\P\chrome.exe. A command with arguments
                        // after the closing quote keeps them, fails File.Exists and is dropped.
                        commandValueString = commandValue.ToString().TrimStart('\"').TrimEnd('\"');

                        string filename = Path.GetFileName(commandValueString);

                        // continue inside try still runs the finally below, so the keys are
                        // disposed.
                        if (exceptionList.Contains(filename) == true)
                        {
                            continue;
                        }

                        // The name is reserved in exceptionList only when the file exists. A stale
                        // entry does not block a later source.
                        if (File.Exists(commandValueString) == true)
                        {
                            retList.Add(commandValueString);
                            exceptionList.Add(filename);
                        }
                    }
                    catch (Exception ex)
                    {
                        // One browser failing does not stop the loop. The whole StartMenuInternet
                        // tree is dumped to help diagnose it.
                        var stb = new StringBuilder();
                        stb.AppendLine("<Fail Error>");
                        stb.AppendLine($"  ({browserName})({ex.GetType()})");
                        stb.AppendLine();
                        stb.AppendLine("<Registry Info>");
                        PrintRegistryKey(startMenuInternetRegistryKey, stb, 1);
                        failInfo = stb.ToString();
                    }
                    finally
                    {
                        // Keys are disposed in reverse of opening. The null checks cover a step
                        // that failed before its key was opened.
                        commandKey?.Dispose();
                        openKey?.Dispose();
                        shellKey?.Dispose();
                        browserKey?.Dispose();
                    }
                }

                return retList.AsEnumerable<string>();
            }

            /// <summary>
            /// Under App Paths the subkey name is the executable file name, and its default value
            /// is the full path.
            /// </summary>
            private static IEnumerable<string> GetBrowserFromAppPaths(RegistryKey registryKey, ref HashSet<string> exceptionList, out string failInfo)
            {
                var retList = new List<string>();
                RegistryKey appPathsRegistryKey = null;
                failInfo = string.Empty;

                try
                {
                    appPathsRegistryKey = registryKey.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("App Paths");
                }
                catch (Exception)
                {
                    return retList.AsEnumerable<string>();
                }

                if (appPathsRegistryKey == null)
                {
                    return retList.AsEnumerable<string>();
                }

                var appPathsNames = appPathsRegistryKey.GetSubKeyNames();
                if (appPathsNames == null)
                {
                    return retList.AsEnumerable<string>();
                }

                foreach (string fileName in appPathsNames)
                {
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }

                    // This filter is what limits App Paths, which lists all kinds of applications,
                    // to browsers.
                    if (BrowserFileNameSet.Contains(fileName) == false)
                    {
                        continue;
                    }

                    if (exceptionList.Contains(fileName) == true)
                    {
                        continue;
                    }

                    RegistryKey fileKey = null;
                    object fileValue = null;
                    string filePath = null;

                    try
                    {
                        fileKey = appPathsRegistryKey.OpenSubKey(fileName);
                        fileValue = fileKey.GetValue(string.Empty);
                        // Same quote trimming as the StartMenuInternet source.
                        filePath = fileValue.ToString().TrimStart('\"').TrimEnd('\"');

                        if (File.Exists(filePath))
                        {
                            retList.Add(filePath);
                            exceptionList.Add(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        var stb = new StringBuilder();
                        stb.AppendLine("<Fail Error>");
                        stb.AppendLine($"  ({fileName})({ex.GetType()})");
                        stb.AppendLine();
                        stb.AppendLine("<Registry Info>");
                        PrintRegistryKey(appPathsRegistryKey, stb, 1);
                        failInfo = stb.ToString();
                    }
                    finally
                    {
                        fileKey?.Dispose();
                    }
                }

                return retList.AsEnumerable<string>();
            }


            /// <summary>
            /// 레지스트리 전체를 출력한다 (value 까지)
            /// </summary>
            /// <param name="registryKey"></param>
            /// <param name="stb"></param>
            /// <param name="level"></param>
            private static void PrintRegistryKey(RegistryKey registryKey, StringBuilder stb, int level)
            {
                try
                {
                    PrintValueNames(registryKey, stb, level);

                    // 반복문 서브키
                    var subKeyNames = registryKey.GetSubKeyNames();
                    if (subKeyNames == null || subKeyNames.Length == 0)
                    {
                        return;
                    }

                    foreach (string subKeyName in subKeyNames)
                    {
                        // If OpenSubKey returns null, the recursive call throws on Name and
                        // catches it itself, so that subkey is skipped.
                        using (var subKey = registryKey.OpenSubKey(subKeyName))
                        {
                            PrintRegistryKey(subKey, stb, level + 1);
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore
                }
            }

            private static void PrintValueNames(RegistryKey registryKey, StringBuilder stb, int level)
            {
                // value 출력
                var sbSpaceMaker = new StringBuilder();
                // Two spaces per level. Level 1 gives a 2-space key line and 4-space value lines.
                for (int i = 0; i < level; i++)
                {
                    sbSpaceMaker.Append("  ");
                }
                var forSpacePrefix = sbSpaceMaker.ToString();

                // 현재 키 출력
                stb.Append(forSpacePrefix);
                // GetFileName takes the text after the last backslash.
                // HKEY_LOCAL_MACHINE\SOFTWARE\Clients\StartMenuInternet prints as
                // [StartMenuInternet].
                stb.AppendLine("[" + Path.GetFileName(registryKey.Name) + "]");

                var valueNames = registryKey.GetValueNames();
                if (valueNames != null && valueNames.Length != 0)
                {
                    // 반복문 밸류
                    foreach (string valueName in valueNames)
                    {
                        var valueNameValue = registryKey.GetValue(valueName);
                        // Values that read back as null are skipped.
                        if (valueNameValue != null)
                        {
                            stb.Append(forSpacePrefix + "  ");
                            stb.AppendLine($"{valueName} : {valueNameValue}");
                        }
                    }
                }
            }
        }

        public static class OsInfo
        {
            public static string GetOsProductName()
            {
                // When the value is absent, the default "" is returned.
                return Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").ToString();
            }

        }

        public static class UnicornInfo
        {
            /// <summary>
            /// Returns the raw ImagePath, which may contain quotes and arguments. Any failure,
            /// including a missing service key, yields the literal string "null".
            /// </summary>
            public static string GetUnicronServicePath()
            {
                string path = string.Empty;

                try
                {
                    using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\UnicornHttpsService"))
                    {
                        path = serviceKey.GetValue("ImagePath").ToString();
                    }
                }
                catch (Exception)
                {
                    path = "null";
                }
                return path;
            }

            public static string GetUnicronAppPathInfo()
            {
                RegistryKey appPathKey = null;

                try
                {
                    // Both an exception and a missing key map to the literal string "null".
                    appPathKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\UnicornHTTPS");
                }
                catch (Exception)
                {
                    return "null";
                }

                if (appPathKey == null)
                {
                    return "null";
                }


                var stb = new StringBuilder();

                try
                {
                    foreach (var valueName in appPathKey.GetValueNames())
                    {
                        stb.AppendLine($"{valueName} : {appPathKey.GetValue(valueName)}");
                    }
                }
                catch (Exception ex)
                {
                    // A read failure appends the exception text after any lines already written.
                    stb.AppendLine(ex.ToString());
                }
                finally
                {
                    appPathKey.Dispose();
                }

                return stb.ToString();
            }
        }
    }

}
