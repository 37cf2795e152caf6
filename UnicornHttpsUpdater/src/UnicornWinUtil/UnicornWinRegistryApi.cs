/*
 * Wraps Windows registry access for the app: adding or removing a per-user autostart entry,
 * discovering installed browser executables, and reading OS and service details. Browser discovery
 * queries four registry sources in a fixed order. All four share one case-insensitive set of file
 * names already found, so the first source to yield a name wins and later duplicates are skipped.
 * When discovery fails, it builds a text log that includes a dump of the registry subtree, prints
 * it, and sends it as an App Center error attachment. Many lookups swallow exceptions and return
 * empty lists or the string "null" instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnicornWinUtil
{
    public static class UnicornWinRegistryApi
    {
        #region AutoStart

        public static class AutoStart
        {
            /// <summary>
            /// Cached handle to HKCU Run, opened writable and shared by all three public methods.
            /// It stays null when the key is absent or the open failed, so GetRegistryKey tries
            /// again on the next call.
            /// </summary>
            static RegistryKey _RegistryKey;

            /// <summary>
            /// Returns false both when no Run value named appName exists and when the Run key can't
            /// be opened.
            /// </summary>
            public static bool IsRegistered(string appName)
            {
                RegistryKey registryKey = GetRegistryKey();

                if (registryKey == null)
                    return false;

                return _RegistryKey.GetValue(appName) != null;
            }

            /// <summary>
            /// 시작 프로그램에 프로그램을 등록합니다.
            /// </summary>
            public static void Register(string appName, string appStartCmd)
            {
                RegistryKey registryKey = GetRegistryKey();

                if (registryKey == null)
                    return;

                // Overwrites any existing value with the same name, so registering again replaces
                // the stored command line.
                _RegistryKey.SetValue(appName, appStartCmd);
            }

            /// <summary>
            /// 시작 프로그램에서 프로그램을 제거합니다.
            /// </summary>
            public static void UnRegister(string appName)
            {
                RegistryKey registryKey = GetRegistryKey();

                if (registryKey == null)
                    return;

                // Passing false means removing a name that isn't there is a no-op rather than an
                // exception.
                _RegistryKey.DeleteValue(appName, false);
            }

            private static RegistryKey GetRegistryKey()
            {
                // Opens the key only while the cache is empty and reuses it afterwards. On an
                // exception null is stored, which callers treat as failure.
                if (_RegistryKey == null)
                    try
                    {
                        _RegistryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                    }
                    catch (Exception)
                    {
                        _RegistryKey = null;
                    }

                return _RegistryKey;
            }

        }
        #endregion
        #region WebBrowser Info
        public static class WebBrowserInfo
        {
            /// <summary>
            /// Case-insensitive set of executable names, so "CHROME.EXE" matches "chrome.exe".
            /// GetBrowserFromAppPaths accepts only App Paths entries whose subkey name is in this
            /// set. Assigning a new set built without this comparer makes the match case-sensitive.
            /// </summary>
            public static System.Collections.Generic.HashSet<string> BrowserFileNameSet { get; set; } = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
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

            /// <summary>
            /// Collects full paths of installed browsers. It queries StartMenuInternet, then App
            /// Paths, each under HKLM then HKCU, and finally a fixed Edge path. The order matters
            /// because exceptionList is passed by ref through all four lookups: a browser found
            /// first, say chrome.exe under HKLM StartMenuInternet, is skipped by every later
            /// source.
            /// </summary>
            public static System.Collections.Generic.IEnumerable<string> GetBrowserFilePathList()
            {
                System.Collections.Generic.HashSet<string> exceptionList = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
                System.Collections.Generic.List<string> webBrowserList = new System.Collections.Generic.List<string>();

                // Failed 로그 용
                bool isFailed = false;
                // Accumulates one numbered section per source; the report is sent only if some
                // source failed.
                System.Text.StringBuilder sbLog = new System.Text.StringBuilder();

                string failInfo;

                #region StartMenuInternet
                var fromStartMenuInternet_LocalMachine = GetBrowserFromStartMenuInternet(Registry.LocalMachine, ref exceptionList, out failInfo);                
                webBrowserList.AddRange(fromStartMenuInternet_LocalMachine);

                if (!string.IsNullOrEmpty(failInfo))
                {
                    isFailed = true;
                    sbLog.AppendLine("1. Registry.LocalMachine, StartMenuInternet");
                    BuildLog(ref sbLog, fromStartMenuInternet_LocalMachine, failInfo);
                }


                string failInfo2;
                var fromStartMenuInternet_CurrentUser = GetBrowserFromStartMenuInternet(Registry.CurrentUser, ref exceptionList, out failInfo2);
                webBrowserList.AddRange(fromStartMenuInternet_CurrentUser);

                // Once an earlier source has failed, every later source also writes its section,
                // even when its own failInfo is empty. For example, if only source 1 fails,
                // sections 1 to 4 all appear; if only source 3 fails, sections 3 and 4 appear.
                if (isFailed || !string.IsNullOrEmpty(failInfo2))
                {
                    isFailed = true;
                    sbLog.AppendLine("2. Registry.CurrentUser, StartMenuInternet");
                    BuildLog(ref sbLog, fromStartMenuInternet_CurrentUser, failInfo2);
                }
                #endregion

                #region App Path
                string failInfo3;
                var fromAppPaths_LocalMachine = GetBrowserFromAppPaths(Registry.LocalMachine, ref exceptionList, out failInfo3);
                webBrowserList.AddRange(fromAppPaths_LocalMachine);


                if (isFailed || !string.IsNullOrEmpty(failInfo3))
                {
                    isFailed = true;
                    sbLog.AppendLine("3. Registry.LocalMachine, AppPaths");
                    BuildLog(ref sbLog, fromAppPaths_LocalMachine, failInfo3);
                }


                string failInfo4;
                var fromAppPaths_CurrentUser = GetBrowserFromAppPaths(Registry.CurrentUser, ref exceptionList, out failInfo4);
                webBrowserList.AddRange(fromAppPaths_CurrentUser);


                if (isFailed || !string.IsNullOrEmpty(failInfo4))
                {
                    isFailed = true;
                    sbLog.AppendLine("4. Registry.CurrentUser, AppPaths");
                    BuildLog(ref sbLog, fromAppPaths_CurrentUser, failInfo4);
                }
                #endregion

                // Prints the report and sends it to App Center as BrowserListError.txt, attached
                // to a generic exception. Discovery still returns whatever was found.
                if (isFailed)
                {
                    System.Console.WriteLine(sbLog.ToString());
                    Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] attachments = new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[]
                    {
                        Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(sbLog.ToString(), "BrowserListError.txt")
                    };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new System.Exception("Get Browser Exception"), null, attachments);
                }


                #region Temp Code For Edge
                RegistryKey repository = null;
                try
                {
                    // Walks down to PackageRepository\Packages one level at a time. A missing
                    // level makes the next OpenSubKey call throw NullReferenceException, which is
                    // swallowed and leaves repository null.
                    repository = Registry.ClassesRoot.OpenSubKey("Local Settings")
                                                                .OpenSubKey("Software")
                                                                .OpenSubKey("Microsoft")
                                                                .OpenSubKey("Windows")
                                                                .OpenSubKey("CurrentVersion")
                                                                .OpenSubKey("AppModel")
                                                                .OpenSubKey("PackageRepository")
                                                                .OpenSubKey("Packages");
                }
                catch (Exception) { }


                if (repository != null)
                {
                    // This path is added when the package repository key exists and the file is
                    // present, without consulting exceptionList.
                    string edgeProcess = Path.Combine(@"C:\Windows\System32", "MicrosoftEdgeCP.exe");
                    if (File.Exists(edgeProcess))
                    {
                        webBrowserList.Add(edgeProcess);
                    }
                }
                #endregion

                return webBrowserList.AsEnumerable();
            }
            /// <summary>
            /// Appends the file names (not full paths) found by one source, then a blank line, then
            /// that source's failure text.
            /// </summary>
            static void BuildLog(ref System.Text.StringBuilder log, System.Collections.Generic.IEnumerable<string> list, string failInfo)
            {
                log.AppendLine("<Browser List>");
                foreach(var item in list)
                {
                    log.AppendLine("  - " + Path.GetFileName(item));
                }

                log.AppendLine();
                log.AppendLine(failInfo);
            }

            /// <summary>
            /// Reads each StartMenuInternet entry's shell\open\command default value and strips
            /// surrounding quotes, so a quoted C:\Apps\b.exe becomes C:\Apps\b.exe. The path is
            /// kept only if the file exists and its file name isn't already in exceptionList.
            /// </summary>
            static IEnumerable<string> GetBrowserFromStartMenuInternet(RegistryKey registryKey, ref HashSet<string> exceptionList, out string failInfo)
            {
                List<string> list = new List<string>();

                RegistryKey subKey = null;
                failInfo = string.Empty;

                try
                {
                    subKey = registryKey.OpenSubKey("SOFTWARE").OpenSubKey("Clients").OpenSubKey("StartMenuInternet");                                        
                }
                catch (Exception)
                {
                    // A missing level in the SOFTWARE\Clients chain throws here and yields an
                    // empty list with failInfo still empty, so the caller logs nothing for this
                    // source.
                    return list.AsEnumerable();
                }

                if (subKey == null)
                    return list.AsEnumerable();

                string[] subKeyNames = subKey.GetSubKeyNames();
                if (subKeyNames == null)
                    return list.AsEnumerable();

                foreach (string subKeyName in subKeyNames)
                {
                    if (string.IsNullOrEmpty(subKeyName))
                        continue;

                    RegistryKey browserKey = null;
                    RegistryKey shellKey = null;
                    RegistryKey openKey = null;
                    RegistryKey commandKey = null;

                    object value = null;
                    string path = null;
                    try
                    {
                        browserKey = subKey.OpenSubKey(subKeyName);
                        shellKey = browserKey.OpenSubKey("shell");
                        openKey = shellKey.OpenSubKey("open");
                        commandKey = openKey.OpenSubKey("command");
                        value = commandKey.GetValue(string.Empty);
                        // Any missing key or value along shell\open\command throws
                        // NullReferenceException and lands in the catch.
                        path = value.ToString().TrimStart('"').TrimEnd('"');

                        string fileName = System.IO.Path.GetFileName(path);
                        if (exceptionList.Contains(fileName))
                            continue;

                        if (File.Exists(path))
                        {
                            list.Add(path);
                            exceptionList.Add(fileName);

                            // A continue inside try still runs the finally block, so the opened
                            // keys are disposed on every path.
                            continue;
                        }


                    }
                    catch (Exception ex)
                    {
                        // The report holds the entry name, the exception type and a dump of the
                        // whole StartMenuInternet subtree. failInfo is reassigned for each failing
                        // entry, so only the last failure survives, and the loop goes on with the
                        // next entry.
                        System.Text.StringBuilder stb = new System.Text.StringBuilder();

                        stb.AppendLine("<Fail Error>");
                        stb.AppendLine(string.Format("  ({0})({1})", subKeyName, ex.GetType()));
                        stb.AppendLine();

                        stb.AppendLine("<Registry Info>");
                        PrintRegistryKey(subKey, stb, 1);

                        failInfo = stb.ToString();
                    }
                    finally
                    {
                        commandKey?.Dispose();
                        openKey?.Dispose();
                        shellKey?.Dispose();
                        browserKey?.Dispose();
                    }

                }

                return list.AsEnumerable();
            }

            /// <summary>
            /// Scans App Paths subkeys, whose names are executable names. It keeps only those in
            /// BrowserFileNameSet and not yet in exceptionList, then reads each one's default value
            /// as the path and strips surrounding quotes.
            /// </summary>
            static IEnumerable<string> GetBrowserFromAppPaths(RegistryKey registryKey, ref HashSet<string> exceptionList, out string failInfo)
            {
                List<string> list = new List<string>();

                RegistryKey subKey = null;
                failInfo = string.Empty;

                try
                {
                    subKey = registryKey.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("App Paths");
                }
                catch (Exception)
                {
                    return list.AsEnumerable();
                }

                if (subKey == null)
                    return list.AsEnumerable();

                string[] subKeyNames = subKey.GetSubKeyNames();
                if (subKeyNames == null)
                    return list.AsEnumerable();

                foreach (string subKeyName in subKeyNames)
                {
                    if (string.IsNullOrEmpty(subKeyName))
                        continue;

                    if (!BrowserFileNameSet.Contains(subKeyName))
                        continue;

                    if (exceptionList.Contains(subKeyName))
                        continue;

                    RegistryKey fileKey = null;

                    object value = null;
                    string path = null;
                    try
                    {
                        fileKey = subKey.OpenSubKey(subKeyName);
                        value = fileKey.GetValue(string.Empty);
                        path = value.ToString().TrimStart('"').TrimEnd('"');

                        if (File.Exists(path))
                        {
                            list.Add(path);
                            // Records the executable name so later sources, such as the HKCU pass
                            // after HKLM, skip it.
                            exceptionList.Add(subKeyName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Same report shape as the StartMenuInternet lookup, but it dumps the App
                        // Paths subtree; only the last failing entry's report is kept.
                        System.Text.StringBuilder stb = new System.Text.StringBuilder();

                        stb.AppendLine("<Fail Error>");
                        stb.AppendLine(string.Format("  ({0})({1})", subKeyName, ex.GetType()));
                        stb.AppendLine();

                        stb.AppendLine("<Registry Info>");
                        PrintRegistryKey(subKey, stb, 1);

                        failInfo = stb.ToString();
                    }
                    finally
                    {
                        fileKey?.Dispose();
                    }

                }

                return list.AsEnumerable();
            }

            /// <summary>
            /// Depth-first dump: writes this key's name and values at the current level, then
            /// recurses into each subkey at level + 1, disposing each child after use. An exception
            /// is swallowed at the level where it occurs, so the dump is left partial rather than
            /// failing the caller.
            /// </summary>
            static void PrintRegistryKey(RegistryKey registryKey, System.Text.StringBuilder stb, int level)
            {
                try
                {
                    PrintValueNames(registryKey, stb, level);
                    string[] subKeyNames = registryKey.GetSubKeyNames();

                    if (subKeyNames == null || subKeyNames.Length == 0)
                        return;

                    foreach (var name in subKeyNames)
                    {
                        using (var regKey = registryKey.OpenSubKey(name))
                        {
                            PrintRegistryKey(regKey, stb, level + 1);
                        }
                    }
                }
                catch(Exception)
                {
                    
                }
            }

            static void PrintValueNames(RegistryKey registryKey, System.Text.StringBuilder stb, int level)
            {
                // The indent is two spaces per level: level 1 gives two spaces, and that key's
                // values get two more.
                System.Text.StringBuilder sbLevel = new System.Text.StringBuilder();
                for (int i = 0; i < level; i++)
                    sbLevel.Append("  ");

                string indent = sbLevel.ToString();

                stb.Append(indent);
                // Path.GetFileName keeps only the text after the last backslash, so
                // HKEY_CURRENT_USER\SOFTWARE\Clients\StartMenuInternet prints as
                // [StartMenuInternet].
                stb.AppendLine("[" + Path.GetFileName(registryKey.Name) + "]");


                string[] valueNames = registryKey.GetValueNames();
                if (valueNames == null || valueNames.Length == 0)
                    return;

                foreach (var name in valueNames)
                {
                    object value = registryKey.GetValue(name);
                    // Values whose GetValue returns null are left out of the dump.
                    if (value != null)
                    {
                        stb.Append(indent + "  ");
                        stb.AppendLine(string.Format("{0} : {1}", name, value));
                    }
                }
            }
            

            public static System.Collections.Generic.Dictionary<string, string> AppCenterProperty { get; set; } = new System.Collections.Generic.Dictionary<string, string>();
        }
        #endregion

        #region OsInfo
        public static class OsInfo
        {
            /// <summary>
            /// 예 : Microsoft Windows 10 Pro Version 1909
            /// </summary>
            /// <returns>OS 제품명</returns>
            public static string GetOsProductName()
            {
                // Reads ProductName from the Windows NT CurrentVersion key. The third argument
                // makes it return an empty string when that value name is absent.
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "").ToString();
            }
        }
        #endregion

        #region Unicorn Info
        public static class UnicornInfo
        {
            public static string GetUnicronServicePath()
            {
                string result = string.Empty;
                try
                {
                    // Returns the service's ImagePath as stored. Any failure, including an absent
                    // service key or value, yields the literal string "null" rather than a null
                    // reference.
                    using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\UnicornHttpsService"))
                    {
                        result = registryKey.GetValue("ImagePath").ToString();
                    }
                }
                catch (Exception)
                {
                    result = "null";
                }

                return result;
            }

            /// <summary>
            /// Returns every value of the UnicornHTTPS key as "name : value" lines. It returns the
            /// literal "null" when the key doesn't exist or opening it throws.
            /// </summary>
            public static string GetUnicronAppPathInfo()
            {
                RegistryKey registryKey = null;
                try
                {
                    registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\UnicornHTTPS");
                }
                catch (Exception)
                {
                    return "null";
                }

                if (registryKey == null)
                    return "null";

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                try
                {
                    foreach (var name in registryKey.GetValueNames())
                    {
                        sb.AppendLine(string.Format("{0} : {1}", name, registryKey.GetValue(name)));
                    }
                }
                catch(Exception ex)
                {
                    // An error partway through keeps the lines already written and appends the
                    // exception text after them.
                    sb.AppendLine(ex.ToString());
                }
                finally
                {
                    // The key is disposed whether the enumeration succeeded or threw.
                    registryKey.Dispose();
                }

                return sb.ToString();
            }
        }
        #endregion

    }
}
