/*
 * Process-level helpers: detecting a second copy of this program, listing running process names,
 * checking administrator membership, and relaunching the program elevated through the shell's
 * runas verb. RestartAsAdmin builds its launch settings with GetAdminRestartProcInfo and ends the
 * current process once the launch succeeds.
 */
using System;
using System.Security.Principal;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnicornWinUtil
{
    public static class UnicornWinProcessApi
    {
        /// <summary>
        /// Counts processes that share this process's name, itself included, so true means at least
        /// one other instance is running under that name.
        /// </summary>
        public static bool CheckCurrentProcessIsRun()
        {
            var processList = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            return processList.Length > 1;
        }

        #region : Process List

        /// <summary>
        /// The result is keyed by process id as text and holds one entry per distinct name. The
        /// first process seen with a name is kept and later ones are skipped, so three processes
        /// with the same name give one entry.
        /// </summary>
        public static Dictionary<string,string> GetProcessList()
        {
            var processList = new Dictionary<string,string>();

            Process[] nowProcessList = Process.GetProcesses();
            HashSet<string> alreadyProcessList = new HashSet<string>();
            foreach (Process proc in nowProcessList)
            {
                if (alreadyProcessList.Contains(proc.ProcessName))
                    continue;

                processList.Add(proc.Id.ToString(),proc.ProcessName);
                alreadyProcessList.Add(proc.ProcessName);
            }

            return processList;
        }

        public static string GetProcessListContent()
        {
            var processList = GetProcessList();
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("==> Process List");
            foreach(var item in processList.Values)
            {
                stringBuilder.AppendLine(item);
            }
            return stringBuilder.ToString();
        }

        #endregion

        #region : Admin privilege

        public static bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity); return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return false;
        }

        //관리자 권한으로 시작
        public static bool RestartAsAdmin(string arguments = null)
        {
            // Returns false if the launch fails, as when the user declines the elevation prompt.
            // On success, Environment.Exit(0) ends this process, so a caller never receives true.
            ProcessStartInfo restartAdmin = GetAdminRestartProcInfo(arguments);

            //관리자 권한 실행 시도
            try
            {
                Process.Start(restartAdmin);
            }
            catch (Exception)
            {
                return false;
            }
            Environment.Exit(0);
            return true;
        }
        public static ProcessStartInfo GetAdminRestartProcInfo(string arguments = null)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            // The runas verb takes effect only through the shell, which is why UseShellExecute is
            // set.
            processStartInfo.UseShellExecute = true;
            // FriendlyName is the executable file name; it is joined to the executable's folder,
            // which need not be the current directory.
            processStartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
            processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
            processStartInfo.Verb = "runas";
            if (string.IsNullOrEmpty(arguments) == false)
            {
                // Arguments starts out empty, so this simply sets the given arguments.
                processStartInfo.Arguments += arguments;
            }

            return processStartInfo;
        }
        #endregion
    }
}
