/*
 * Collects paths of executables found under four user and system folders. It keeps .exe files as
 * found, and .lnk shortcuts only when they point at an existing .exe under a Program Files folder.
 * GetInstalledAppPath scans the four roots in parallel, each through the recursive
 * ProcessDirectory, which resolves shortcuts with GetShortcutTargetFile. All threads append to one
 * shared list under a static lock. Folders that cannot be listed and shortcuts that fail to load
 * are skipped silently, and a cancelled scan returns whatever was gathered so far.
 */
using IWshRuntimeLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UnicornWinUtil
{
    public static class UnicornWinProgramApi
    {
        public static class InstalledProgram
        {
            #region field

            private const string exeFileExtends = ".exe";

            private const string lnkFileExtends = ".lnk";

            /// <summary>
            /// Lowercased once so the prefix test on the lowercased shortcut target folder ignores
            /// case, e.g. "C:\Program Files" becomes "c:\program files".
            /// </summary>
            static string programInstallDirPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower();

            static string program32InstallDirPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86).ToLower();

            /// <summary>
            /// Guards fileList, because Parallel.ForEach runs the root folders on several threads
            /// and List is not thread-safe.
            /// </summary>
            static object lockObj = new object();

            #endregion

            /// <summary>
            /// A null source means the scan runs to completion. The result can hold duplicates,
            /// such as two shortcuts to one exe, and its order depends on thread scheduling.
            /// </summary>
            public static IEnumerable<string> GetInstalledAppPath(CancellationTokenSource cancellationTokenSource = null)
            {
                string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string appLocalDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string startMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
                string windowsAppsDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WindowsApps");

                List<string> searchDirList = new List<string>();
                searchDirList.Add(appDataDir);
                searchDirList.Add(appLocalDataDir);
                searchDirList.Add(startMenuDir);
                searchDirList.Add(windowsAppsDir);

                List<string> fileList = new List<string>();

                // Blocks until every root has finished or stopped, so the list is not changed
                // after it is returned.
                Parallel.ForEach(searchDirList, directoryPath =>
                {
                    if (!Directory.Exists(directoryPath))
                    {
                        return;
                    }
                    ProcessDirectory(directoryPath, ref fileList, cancellationTokenSource);
                });
                return fileList.AsEnumerable();
            }

            static void ProcessDirectory(string targetDirectory, ref List<string> fileList, CancellationTokenSource cancellationTokenSource)
            {
                IEnumerable<string> fileEntries;
                try
                {
                    // GetFiles reads eagerly, so listing errors surface inside this try; the
                    // extension match is case-sensitive, so "APP.EXE" is not picked up.
                    fileEntries = Directory.GetFiles(targetDirectory).Where(s => s.EndsWith(exeFileExtends) || s.EndsWith(lnkFileExtends));
                }
                catch (Exception)
                {
                    return;
                }
                foreach (string fileName in fileEntries)
                {
                    if (cancellationTokenSource != null)
                    {
                        // Stops reading this folder's files; the subfolder loop checks the same
                        // token, so recursion ends too.
                        if (cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    string targetPath = fileName;

                    // case .lnk file
                    if (fileName.EndsWith(lnkFileExtends))
                    {
                        // The shortcut is replaced by its target; plain .exe files skip these
                        // checks and are kept wherever they are.
                        targetPath = GetShortcutTargetFile(fileName);
                        // Also drops shortcuts that failed to load, which return an empty string,
                        // and targets that are not .exe by case-sensitive match.
                        if (string.IsNullOrEmpty(targetPath) || !targetPath.EndsWith(exeFileExtends))
                        {
                            continue;
                        }
                        if (!File.Exists(targetPath))
                        {
                            continue;
                        }
                        // E.g. "C:\Program Files\App\app.exe" gives "c:\program files\app", which
                        // matches the prefix and is kept; a target under AppData is dropped.
                        string shortcutTargetDir = Path.GetDirectoryName(targetPath).ToLower();
                        if (!(shortcutTargetDir.StartsWith(programInstallDirPath) || shortcutTargetDir.StartsWith(program32InstallDirPath)))
                        {
                            continue;
                        }
                    }

                    lock (lockObj)
                    {
                        fileList.Add(targetPath);
                    }
                }

                //Recurse into subdirectories of this directory.
                string[] subdirectoryEntries;
                try
                {
                    subdirectoryEntries = Directory.GetDirectories(targetDirectory);
                }
                catch (Exception)
                {
                    // A folder that vanished or denies listing its subfolders is skipped too.
                    return;
                }
                foreach (string subdirectory in subdirectoryEntries)
                {
                    if (cancellationTokenSource != null)
                    {
                        if (cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    // Depth-first; each subfolder gets its own try, so one unreadable branch does
                    // not stop its siblings.
                    ProcessDirectory(subdirectory, ref fileList, cancellationTokenSource);
                }
            }

            static string GetShortcutTargetFile(string shortcutFilename)
            {
                // A new shell COM object is created for every shortcut resolved.
                var shell = new IWshRuntimeLibrary.WshShell();
                IWshShortcut shortcut;
                try
                {
                    // Any failure to open the shortcut becomes an empty string, which
                    // ProcessDirectory treats as "skip".
                    shortcut = (IWshShortcut)shell.CreateShortcut(shortcutFilename);
                }
                catch(Exception)
                {
                    return string.Empty;
                }
                return shortcut.TargetPath;
            }
        }
    }
}
