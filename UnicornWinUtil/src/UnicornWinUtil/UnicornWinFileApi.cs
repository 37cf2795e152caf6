/*
 * Groups two Windows file helpers. Privilege formats the access rules of a file or folder as text,
 * and FileTracker asks the Restart Manager which processes have a file open. Privilege returns the
 * literal text "null" for a missing path or any error. WhoIsLocking returns a null list on failure
 * and an empty list when nothing holds the file. It opens a session, registers the path, queries
 * twice to size the buffer, and ends every session it opened.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnicornWinUtil
{
    public static class UnicornWinFileApi
    {
        public static class Privilege
        {
            /// <summary>
            /// FileInfo.Exists is false for a directory, so a folder path gives "null" here;
            /// folders go through GetDirPrivilege.
            /// </summary>
            public static string GetFilePrivilege(string filePath)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists == false)
                    return "null";
                return GetPrivilege(filePath);
            }
            public static string GetDirPrivilege(string dirPath)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dirPath);
                if (directoryInfo.Exists == false)
                    return "null";
                return GetPrivilege(dirPath);
            }
            
            /// <summary>
            /// Produces a header line "&lt;path&gt; privilege" and then one line per rule, such as
            /// "- Account : &lt;account&gt;, FullControl". Both flags passed to GetAccessRules are
            /// true, so explicit and inherited rules are both listed. Any exception, whether from
            /// reading the ACL or from translating a rule's SID to an account name, discards the
            /// partial text and gives "null".
            /// </summary>
            private static string GetPrivilege(string path)
            {
                StringBuilder sb = new StringBuilder();

                try
                {
                    //특정경로의 디렉토리 정보 얻어옴
                    DirectorySecurity dirSecurity = Directory.GetAccessControl(path);
                    if (dirSecurity == null)
                        return "null";

                    // 특정경로 디로렉토리의 DACL(Discretionary Access Control List;임의접근통제)
                    AuthorizationRuleCollection rules = dirSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                    if (rules == null)
                        return "null";

                    sb.AppendLine(path + " privilege");
                    foreach (FileSystemAccessRule rule in rules)
                    {
                        IdentityReference identity = rule.IdentityReference.Translate(typeof(NTAccount));
                        sb.AppendLine(string.Format("- Account : {0}, {1}", identity.Value, rule.FileSystemRights));
                    }
                }
                catch(Exception)
                {
                    return "null";
                }
                return sb.ToString();
            }
        }

        public static class FileTracker
        {
            /// <summary>
            /// These numeric values mirror the native application-type codes and must stay as they
            /// are for marshalling.
            /// </summary>
            enum RM_APP_TYPE
            {
                RmUnknownApp = 0,
                RmMainWindow = 1,
                RmOtherWindow = 2,
                RmService = 3,
                RmExplorer = 4,
                RmConsole = 5,
                RmCritical = 1000
            }


            private const int RmRebootReasonNone = 0;
            /// <summary>
            /// These sizes match the fixed character arrays of the native struct; the +1 below
            /// leaves room for the terminating null character.
            /// </summary>
            private const int CCH_RM_MAX_APP_NAME = 255;
            private const int CCH_RM_MAX_SVC_NAME = 63;

            /// <summary>
            /// A sequential Unicode layout lets the marshaller copy each entry of RmGetList's
            /// output array field by field into these members.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            struct RM_PROCESS_INFO
            {
                public RM_UNIQUE_PROCESS Process;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
                public string strAppName;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
                public string strServiceShortName;

                public RM_APP_TYPE ApplicationType;
                public uint AppStatus;
                public uint TSSessionId;

                [MarshalAs(UnmanagedType.Bool)]
                public bool bRestartable;
            }

            [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
            private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, [In] RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

            [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
            private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

            [DllImport("rstrtmgr.dll")]
            private static extern int RmEndSession(uint pSessionHandle);

            [DllImport("rstrtmgr.dll")]
            static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

            /// <summary>
            /// Holds a process id and start time in the native layout; only dwProcessId is read
            /// below.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            struct RM_UNIQUE_PROCESS
            {
                public int dwProcessId;
                public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
            }

            /// <summary>
            /// Returns null when the session cannot start or any call fails, an empty list when no
            /// process has the file open, and otherwise the processes found. Each call starts its
            /// own session, with a fresh GUID as the key.
            /// </summary>
            public static List<Process> WhoIsLocking(string path)
            {
                uint handle;
                string key = Guid.NewGuid().ToString();
                List<Process> processes = new List<Process>();

                // A failure here returns before the try block, so there is no session to end.
                int res = RmStartSession(out handle, 0, key);
                if (res != 0)
                {
                    return null;
                }


                try
                {
                    const int ERROR_MORE_DATA = 234;
                    uint pnProcInfoNeeded = 0,
                    pnProcInfo = 0, lpdwRebootReasons = RmRebootReasonNone;

                    string[] resources = new string[] { path }; // Just checking on one resource.

                    res = RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null);

                    if (res != 0)
                    {
                        return null;
                    }

                    // The first call passes no buffer and a count of 0. A result of 0 means
                    // nothing holds the file, while ERROR_MORE_DATA reports in pnProcInfoNeeded
                    // how many entries are needed.
                    res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, null, ref lpdwRebootReasons);

                    if (res == ERROR_MORE_DATA)
                    {
                        RM_PROCESS_INFO[] processInfo = new RM_PROCESS_INFO[pnProcInfoNeeded];
                        // For example, if 3 entries are needed, a 3-entry array is passed with
                        // pnProcInfo set to 3, and on success pnProcInfo holds the count actually
                        // filled. Any non-zero result on this second call returns null, including
                        // a second ERROR_MORE_DATA when more processes appeared between the calls.
                        pnProcInfo = pnProcInfoNeeded;
                        res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, processInfo, ref lpdwRebootReasons);
                        if (res == 0)
                        {
                            processes = new List<Process>((int)pnProcInfo);

                            for (int i = 0; i < pnProcInfo; i++)
                            {
                                try
                                {
                                    // A process that exited after the query makes GetProcessById
                                    // throw ArgumentException. It is skipped so that the remaining
                                    // processes are still returned.
                                    processes.Add(Process.GetProcessById(processInfo[i].Process.dwProcessId));
                                }
                                catch (ArgumentException)
                                {
                                }
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else if (res != 0)
                    {
                        return null;
                    }

                }
                catch (Exception )
                {
                    return null;
                }
                finally
                {
                    // Runs on every path once the session has started, including the early returns
                    // inside the try block.
                    SafeRmEndSession(handle);
                }
                return processes;

            }

            /// <summary>
            /// Ending the session is best effort: any exception is swallowed, so it cannot replace
            /// the method's result.
            /// </summary>
            private static void SafeRmEndSession(uint handle)
            {
                try
                {
                    RmEndSession(handle);
                }
                catch (Exception )
                {
                }
            }
        }


    }
}
