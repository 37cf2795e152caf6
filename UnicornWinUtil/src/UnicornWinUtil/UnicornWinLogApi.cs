using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using UnicornWinUtil;

namespace UnicornWinUtil
{
    /// <summary>
    /// Logging helpers. LogWriter writes to one file set by Init, and FilePath builds the standard
    /// paths under ProgramData.
    /// </summary>
    public static class UnicornWinLogApi
    {
        /// <summary>
        /// Fixed drive and folder. The value is not read from the environment.
        /// </summary>
        public const string ProgramDataPath = @"C:\ProgramData";

        /// <summary>
        /// The timestamped Write overloads do nothing until Init has succeeded, because
        /// _CultureInfo is set only after InitDirectory passes.
        /// </summary>
        public static class LogWriter
        {
            private static string _LogFilePath = null;
            private static CultureInfo _CultureInfo = null;
            private static bool _IsAdminRestart;

            /// <summary>
            /// If the directory or file cannot be prepared, _CultureInfo stays null and later
            /// timestamped writes are silently dropped. Calling Init again with a new path
            /// redirects the log.
            /// </summary>
            public static void Init(string logFilePath, bool isAdminRestart)
            {
                _LogFilePath = logFilePath;
                _IsAdminRestart = isAdminRestart;

                if (InitDirectory() == false)
                {
                    // Fail
                    return;
                }

                // The culture only formats timestamps. An unknown language code makes this
                // constructor throw out of Init, because nothing here catches it.
                _CultureInfo = new CultureInfo(UnicornWinVersionApi.GetLanguageCode());

                Write($"Init, Culture name is : {UnicornWinVersionApi.GetLanguageCode()}, Domain : { AppDomain.CurrentDomain.FriendlyName}");
            }

            /// <summary>
            /// Produces "INFO : &lt;time&gt; : &lt;title&gt;", then content on the next line.
            /// Content is written only when title is non-null.
            /// </summary>
            public static void Write(string title, string content)
            {
                if (_CultureInfo == null)
                {
                    return;
                }

                // This check runs on every write, so a deleted folder or log file is recreated.
                // With _IsAdminRestart set, it can also trigger an elevated restart.
                if (InitDirectory() == false)
                {
                    return;
                }

                try
                {
                    var timeStamp = DateTime.Now.ToString(_CultureInfo);
                    var stb = new StringBuilder();
                    stb.Append("INFO");
                    stb.Append(" : ");
                    stb.Append(timeStamp);

                    if (title != null)
                    {
                        stb.Append(" : ");
                        stb.AppendLine(title);

                        if (content != null)
                        {
                            stb.Append(content);
                        }
                    }

                    // The file is opened in append mode and closed on every call, so nothing is
                    // held open between writes.
                    using (StreamWriter writer = new StreamWriter(_LogFilePath, true))
                    {
                        writer.WriteLine(stb.ToString());
                    }
                }
                catch (Exception)
                {
                    // ignore this exception
                }
            }

            /// <summary>
            /// Produces "INFO : &lt;time&gt; : &lt;log&gt;". A null log writes only the prefix and
            /// timestamp.
            /// </summary>
            public static void Write(string log)
            {
                if (_CultureInfo == null)
                {
                    return;
                }

                if (InitDirectory() == false)
                {
                    return;
                }

                try
                {
                    var timeStamp = DateTime.Now.ToString(_CultureInfo);
                    var stb = new StringBuilder();
                    stb.Append("INFO");
                    stb.Append(" : ");
                    stb.Append(timeStamp);

                    if (log != null)
                    {
                        stb.Append(" : ");
                        stb.Append(log);
                    }

                    using (StreamWriter writer = new StreamWriter(_LogFilePath, true))
                    {
                        writer.WriteLine(stb.ToString());
                    }
                }
                catch (Exception)
                {
                    // ignore this exception
                }
            }

            /// <summary>
            /// This overload needs no Init and adds no prefix or timestamp. With append false, it
            /// replaces the file's contents. It does not set a file ACL.
            /// </summary>
            public static void Write(string log, string filePath, bool append)
            {
                try
                {
                    // The folder is the given file's own, not the main log's.
                    string directoryPath = Path.GetDirectoryName(filePath);
                    if (string.IsNullOrEmpty(directoryPath) == false)
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    using (StreamWriter writer = new StreamWriter(filePath, append))
                    {
                        writer.WriteLine(log);
                    }
                }
                catch (Exception)
                {
                    // ignore this exception
                }
            }

            /// <summary>
            /// The exception text, including its stack trace, starts on a new line after the
            /// header.
            /// </summary>
            public static void Write(Exception ex, string log = null)
            {
                if (_CultureInfo == null)
                {
                    return;
                }

                if (InitDirectory() == false)
                {
                    return;
                }

                try
                {
                    var timeStamp = DateTime.Now.ToString(_CultureInfo);
                    var stb = new StringBuilder();
                    stb.Append("EXCEPTION");
                    stb.Append(" : ");
                    stb.Append(timeStamp);

                    if (log != null)
                    {
                        stb.Append(" : ");
                        stb.Append(log);
                    }

                    if (ex != null)
                    {
                        stb.AppendLine();
                        stb.Append(ex.ToString());
                    }


                    using (StreamWriter writer = new StreamWriter(_LogFilePath, true))
                    {
                        writer.WriteLine(stb.ToString());
                    }
                }
                catch (Exception)
                {
                    // ignore this exception
                }
            }

            /// <summary>
            /// Content is written only when title is non-null. Because content ends with a line
            /// break and another one follows, a blank line separates it from the exception text.
            /// </summary>
            public static void Write(Exception ex, string title, string content)
            {
                if (_CultureInfo == null)
                {
                    return;
                }

                if (InitDirectory() == false)
                {
                    return;
                }

                try
                {
                    var timeStamp = DateTime.Now.ToString(_CultureInfo);
                    var stb = new StringBuilder();
                    stb.Append("EXCEPTION");
                    stb.Append(" : ");
                    stb.Append(timeStamp);

                    if (title != null)
                    {
                        stb.Append(" : ");
                        stb.AppendLine(title);

                        if (content != null)
                        {
                            stb.AppendLine(content);
                        }
                    }

                    if (ex != null)
                    {
                        stb.AppendLine();
                        stb.Append(ex.ToString());
                    }

                    using (StreamWriter writer = new StreamWriter(_LogFilePath, true))
                    {
                        writer.WriteLine(stb.ToString());
                    }
                }
                catch (Exception)
                {
                    // ignore this exception
                }
            }

            /// <summary>
            /// result must not be null: its ToString is called directly, outside any try.
            /// </summary>
            public static void LogResultError<T>(T result)
            {
                Write($"{typeof(T).Name} : {result.ToString()}");
            }

            /// <summary>
            /// Writes to the console only, never to the log file.
            /// </summary>
            public static void Error(string msg)
            {
                Console.WriteLine($"[App LOG] Fail... {msg}");
            }

            /// <summary>
            /// Same pattern as the user id file: create the folder, then the file. Access denied
            /// can restart elevated when allowed.
            /// </summary>
            private static bool InitDirectory()
            {
                try
                {
                    string directoryPath = Path.GetDirectoryName(_LogFilePath);

                    if (string.IsNullOrEmpty(directoryPath) == false)
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    if (_IsAdminRestart)
                    {
                        UnicornWinProcessApi.RestartAsAdmin();
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }

                return InitCurrentUserPermisionLogFile();
            }

            /// <summary>
            /// An existing file returns true without checking its ACL. Only a newly created file
            /// gets full control granted to the current user.
            /// </summary>
            private static bool InitCurrentUserPermisionLogFile()
            {
                // Existence alone is enough here, so an empty log file is kept as is.
                if (File.Exists(_LogFilePath) == true)
                {
                    return true; // Already Exists with permision
                }

                // Restart as Administrator, and Create Log File with Administrator 
                try
                {
                    using (File.Create(_LogFilePath))
                    {
                        FileSecurity fileSecurity = File.GetAccessControl(_LogFilePath);
                        var user = WindowsIdentity.GetCurrent().User;

                        fileSecurity.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(_LogFilePath, fileSecurity);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    if (_IsAdminRestart)
                    {
                        UnicornWinProcessApi.RestartAsAdmin();
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Writes content only when the file does not exist yet. An existing file is left
            /// unchanged and the content is dropped.
            /// </summary>
            public static void WriteFile(string filePath, string content)
            {
                try
                {
                    string directoryPath = Path.GetDirectoryName(filePath);

                    if (string.IsNullOrEmpty(directoryPath) == false)
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                }
                catch (Exception)
                {
                    return;
                }

                // This check comes after the folder is created, so a missing folder does not hide
                // an existing file.
                if (File.Exists(filePath) == true)
                {
                    return;
                }

                try
                {
                    using (File.Create(filePath))
                    {
                        FileSecurity fileSecurity = File.GetAccessControl(filePath);
                        var user = WindowsIdentity.GetCurrent().User;

                        fileSecurity.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(filePath, fileSecurity);
                    }
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    using (StreamWriter writer = new StreamWriter(filePath))
                    {
                        writer.WriteLine(content);
                    }
                }
                catch (Exception)
                {
                    // ignore this exception
                    return;
                }
            }

            /// <summary>
            /// A missing or unreadable file and an empty file all return an empty string.
            /// </summary>
            public static string ReadFile(string filePath)
            {
                string fileContent = string.Empty;

                if (File.Exists(filePath) == false)
                {
                    return fileContent;
                }

                try
                {
                    fileContent = File.ReadAllText(filePath);
                }
                catch (Exception)
                {
                    fileContent = string.Empty;
                    // ignore this exception
                }
                return fileContent;
            }
        }

        /// <summary>
        /// All values are null until Init(appName) runs. They are settable, so callers may override
        /// them afterward.
        /// </summary>
        public static class FilePath
        {
            public static string LOG_ROOT_DIRECTORY_PATH { get; set; }
            public static string LOG_DIRECTORY_PATH { get; set; }
            public static string DIAGNOSTIC_REPORT_DIRECTORY_PATH { get; set; }
            public static string DIAGNOSTIC_REPORT_ZIP_PATH { get; set; }
            public static string USER_ID_FILE_PATH { get; set; }
            public static string APP_LOG_FILE_NAME { get; set; }
            public static string SERVICE_LOG_FILE_NAME { get; set; }
            public static string UPDATER_LOG_FILE_NAME { get; set; }
            public static string SYS_INFO_FILE_NAME { get; set; }

            public static void Init(string appName)
            {
                // For appName "App", this gives C:\ProgramData\Unicorn Soft\App\Log.
                LOG_ROOT_DIRECTORY_PATH = Path.Combine(ProgramDataPath, "Unicorn Soft\\" + appName + "\\Log");
                // Each app version logs into its own subfolder, for example ...\App\Log\<version>.
                LOG_DIRECTORY_PATH = Path.Combine(LOG_ROOT_DIRECTORY_PATH, UnicornWinVersionApi.GetAppVersion());
                DIAGNOSTIC_REPORT_DIRECTORY_PATH = Path.Combine(ProgramDataPath, "Unicorn Soft\\" + appName + "\\DiagnosticReport");
                DIAGNOSTIC_REPORT_ZIP_PATH = Path.Combine(ProgramDataPath, "Unicorn Soft\\" + appName + "\\DiagnosticReport.zip");
                USER_ID_FILE_PATH = Path.Combine(ProgramDataPath, "Unicorn Soft\\" + appName + "\\user_id.txt");
                // These are bare file names, not paths. Combine them with a directory before use.
                APP_LOG_FILE_NAME = "app_log.txt";
                SERVICE_LOG_FILE_NAME = "service_log.txt";
                UPDATER_LOG_FILE_NAME = "updater_log.txt";
                SYS_INFO_FILE_NAME = "sys_info.txt";
            }
        }
    }
}
