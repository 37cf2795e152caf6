/*
 * Gives each installation a persistent identifier stored in a file. Init records the path and the
 * restart flag, makes sure the directory and file exist, and then reads the file's trimmed text
 * into UserId. When the file is missing or empty, it is created, the current Windows user is
 * granted full control of it, and a new GUID is written to it. If creating the directory or the
 * file is denied and the restart flag is set, RestartAsAdmin is called; any setup failure returns
 * before UserId is assigned.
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
        /// Holds null until the first Init that gets through directory and file setup.
        /// </summary>
        public static string UserId { get; private set; }
        private static string _FilePath;
        private static bool _IsAdminRestart;

        public static void Init(string filePath, bool isAdminRestart)
        {
            _FilePath = filePath;
            _IsAdminRestart = isAdminRestart;

            // An earlier successful value of UserId is kept when setup fails on a later call.
            if (!InitDirectory())
            {
                return;
            }

            // The trailing newline written by WriteLine is trimmed; this can throw if the file is
            // unreadable.
            UserId = File.ReadAllText(_FilePath).Trim();
            if (UserId == null)
            {
                UserId = string.Empty;
            }
        }

        private static bool InitDirectory()
        {
            try
            {
                var dirPath = Path.GetDirectoryName(_FilePath);
                // A bare file name yields an empty directory, so nothing is created and the
                // current directory is used.
                if (!string.IsNullOrEmpty(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (_IsAdminRestart)
                {
                    UnicornWinProcessApi.RestartAsAdmin(null);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            // The file can only be created once its directory exists.
            return InitUserIdFile();
        }

        private static bool InitUserIdFile()
        {
            // An existing file is taken as already initialised unless it is empty, as a file
            // whose GUID was never written is.
            if (File.Exists(_FilePath) && new FileInfo(_FilePath).Length > 0)
            {
                return true;
            }
            
            // Initialize user ID file
            try
            {
                // The Create stream stays open while the access rule is applied, and it is
                // disposed before the StreamWriter below reopens the file for writing.
                using (File.Create(_FilePath))
                {
                    var accessControl = File.GetAccessControl(_FilePath);
                    var id = WindowsIdentity.GetCurrent().User;
                    accessControl.AddAccessRule(new FileSystemAccessRule(id, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(_FilePath, accessControl);
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (_IsAdminRestart)
                {
                    UnicornWinProcessApi.RestartAsAdmin(null);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                // The StreamWriter overwrites the empty file created above with the GUID text.
                using (var stream = new StreamWriter(_FilePath))
                {
                    stream.WriteLine(Guid.NewGuid().ToString());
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
