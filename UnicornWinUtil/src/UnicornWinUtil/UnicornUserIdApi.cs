/*
 * Keeps a per-install identifier in a file. Init stores the path, makes sure the folder and file
 * exist, writes a new GUID into a missing or empty file, and then loads the trimmed contents into
 * UserId. If the folder or file cannot be made for lack of rights and isAdminRestart is set, the
 * program tries to relaunch elevated, which ends this process when the launch succeeds.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UnicornWinUtil
{
    public static class UnicornUserIdApi
    {
        public static string UserId { get; private set; }

        private static string _FilePath;

        private static bool _IsAdminRestart;

        /// <summary>
        /// Init must run before UserId is read. If setup fails, UserId keeps its earlier value,
        /// which is null on first use.
        /// </summary>
        public static void Init(string filePath, bool isAdminRestart)
        {
            _FilePath = filePath;
            _IsAdminRestart = isAdminRestart;

            if (InitDirectory() == false)
                return;

            // The file is written with WriteLine; the trailing newline is not part of the id.
            UserId = System.IO.File.ReadAllText(_FilePath).Trim();
            if (UserId == null)
                UserId = string.Empty;
        }

        /// <summary>
        /// Returns false on any failure to create the folder. A bare file name has no directory
        /// part, so creation is skipped and the file is set up in the current directory.
        /// </summary>
        private static bool InitDirectory()
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(_FilePath);
                if (string.IsNullOrEmpty(directoryPath) == false)
                    Directory.CreateDirectory(directoryPath);
            }
            catch (UnauthorizedAccessException)
            {
                if (_IsAdminRestart)
                    UnicornWinProcessApi.RestartAsAdmin();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return InitUserIdFile();
        }

        private static bool InitUserIdFile()
        {
            // An empty file is one whose GUID was never written, so it is made again.
            if (System.IO.File.Exists(_FilePath) == true && new FileInfo(_FilePath).Length > 0)
                return true;

            //file 생성
            try
            {
                // The handle from Create is disposed before StreamWriter reopens the file. Inside
                // the using block a rule is added that gives the current user full control of the
                // file.
                using (System.IO.File.Create(_FilePath))
                {
                    FileSecurity fileSecurity = System.IO.File.GetAccessControl(_FilePath);
                    SecurityIdentifier securityIdentifier = WindowsIdentity.GetCurrent().User;
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, AccessControlType.Allow));
                    System.IO.File.SetAccessControl(_FilePath, fileSecurity);
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (_IsAdminRestart)
                    UnicornWinProcessApi.RestartAsAdmin();
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            //write UUID
            try
            {
                using (StreamWriter file = new StreamWriter(_FilePath))
                {
                    file.WriteLine(Guid.NewGuid().ToString());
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
