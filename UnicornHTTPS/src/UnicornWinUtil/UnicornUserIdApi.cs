/*
 * Keeps a per-install id in a text file. Init stores the path and the restart flag, then makes
 * sure the folder and file exist, writes a new GUID into a missing or empty file, and finally
 * loads the trimmed text into UserId. InitDirectory runs first and hands over to InitUserIdFile.
 * If either one returns false, Init returns early and leaves UserId as it was, null if it was
 * never set. When access is denied and isAdminRestart is true, the process can restart elevated.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UnicornWinUtil
{
    public static class UnicornUserIdApi
    {
        /// <summary>
        /// Stays null until an Init call gets past the file setup.
        /// </summary>
        public static string UserId { get; private set; }

        static private string _FilePath;
        static private bool _IsAdminRestart;

        public static void Init(string filePath, bool isAdminRestart)
        {
            _FilePath = filePath;
            _IsAdminRestart = isAdminRestart;

            if (!InitDirectory())
                return;
                        
            // The id is the file text without the line break that WriteLine added.
            UserId = File.ReadAllText(_FilePath).Trim();
            if(UserId == null)
                UserId = string.Empty;
        }

        // user id 파일 유무판단후 생성
        static private bool InitDirectory()
        {
            try
            {
                var dirPath = Path.GetDirectoryName(_FilePath);

                // A path without a folder part gives an empty dirPath, so nothing is created and
                // the file is used relative to the current directory.
                if (!string.IsNullOrEmpty(dirPath))
                    Directory.CreateDirectory(dirPath);
            }
            catch (UnauthorizedAccessException )
            {
                // RestartAsAdmin exits this process when the elevated start succeeds; if the start
                // fails, control comes back here and false is returned.
                if (_IsAdminRestart)
                {
                    UnicornWinProcessApi.RestartAsAdmin();
                }
                return false;
            }
            catch (Exception )
            {
                return false;
            }

            return InitUserIdFile();
        }

        static private bool InitUserIdFile()
        {
            try
            {
                // An existing file is kept as it is; only a new or empty file gets a GUID.
                if (File.Exists(_FilePath) && new FileInfo(_FilePath).Length > 0)
                    return true;

                // File.Create leaves an empty file whose stream the using closes before the GUID
                // is written. Inside the using, the current user is granted full control of the
                // new file.
                using (File.Create(_FilePath))
                {
                    FileSecurity fs = File.GetAccessControl(_FilePath);
                    var account = WindowsIdentity.GetCurrent().User;
                    fs.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl, AccessControlType.Allow));

                    File.SetAccessControl(_FilePath, fs);
                }
            }
            catch (UnauthorizedAccessException )
            {
                if (_IsAdminRestart)
                {
                    UnicornWinProcessApi.RestartAsAdmin();
                }

                return false;
            }
            catch (Exception )
            {
                return false;
            }

            try
            {
                // guid를 생성하여 파일에 저장
                using (StreamWriter writer = new StreamWriter(_FilePath))
                {
                    // The StreamWriter overwrites the empty file just created.
                    writer.WriteLine(Guid.NewGuid().ToString());
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
