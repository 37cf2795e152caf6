/*
 * Process helpers that detect another instance by process name, list running processes with one
 * entry per name, check the admin role and relaunch the current executable elevated.
 * RestartAsAdmin builds its start info with GetAdminRestartProcInfo and exits this process once
 * the new one has started. UnicornUserIdApi calls it when file access is denied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace UnicornWinUtil
{
    public static class UnicornWinProcessApi
    {
        static public bool CheckCurrentProcessIsRun()
        {
            // The count includes this process, so more than one means another process with the
            // same name is running, wherever its file is.
            return (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Count() > 1);
        }

        static public Dictionary<string, string> GetProcessList()
        {
            var dic = new Dictionary<string, string>();

            Process[] proclist = Process.GetProcesses();
            HashSet<string> procNameSet = new HashSet<string>();

            // Only the first process of each name, in GetProcesses order, is kept. It is keyed by
            // its PID as text, which keeps the keys unique.
            foreach (Process p in proclist)
            {
                //엑셀 프로세스는 프로세스는 여러개가 올라오는데, 이름은 같다보니 일단 임시 조치로 프로세스명을 체크하도록 한다
                if (procNameSet.Contains(p.ProcessName))
                    continue;

                dic.Add(p.Id.ToString(), p.ProcessName);
                procNameSet.Add(p.ProcessName);
            }

            return dic;
        }

        static public string GetProcessListContent()
        {           
            var dic = GetProcessList();
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("==> Process List");

            // Only names are written, not ids.
            foreach (var proc in dic.Values)
                builder.AppendLine(proc);

            return builder.ToString();
        }

        static public bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            return (identity != null && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator));
        }

        static public bool RestartAsAdmin(string arguments = null)
        {
            var sInfo = GetAdminRestartProcInfo(arguments);
            try
            {
                // When the elevated start is refused or fails, Process.Start throws, false is
                // returned and this process keeps running.
                Process.Start(sInfo);
            }
            catch (Exception)
            {
                return false;
            }

            // Exit ends this process, so a caller regains control only when the start failed.
            Environment.Exit(0);

            return true;
        }

        static public ProcessStartInfo GetAdminRestartProcInfo(string arguments = null)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo();

            sInfo.UseShellExecute = true;
            // The executable's folder need not be the current directory.
            sInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
            // Uses the current directory at call time, not the executable's folder.
            sInfo.WorkingDirectory = Environment.CurrentDirectory;
            sInfo.Verb = "runas";

            if (!string.IsNullOrEmpty(arguments))
                sInfo.Arguments = sInfo.Arguments + arguments;

            return sInfo;
        }


    }
}
