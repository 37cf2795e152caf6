/*
 * Builds and persists the list of programs whose traffic the service bypasses.
 * InitProcessFilterList merges installed browsers, which default to enabled, with the saved
 * entries. A saved flag overrides a browser's default, and saved non-browser entries are kept only
 * if their file still exists. The names of enabled entries are then sent to the service. Saved
 * entries are stored as "path,flag" strings: GetProcessList parses them, and WriteFilteringList
 * writes them back and saves. Entries are matched by file name ignoring case, so two paths with
 * the same file name count as one program.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnicornWinUtil;
using UW = UnicornHTTPS.WCF.UnicornHttpsServiceClient;

namespace UnicornHTTPS.Helper
{
    public class ProcessFilterManager
    {
        /// <summary>
        /// 프로세스 필터 리스트 초기화
        /// </summary>
        public static void InitProcessFilterList()
        {
            var procFilterPairList = new List<ProcFilterPair>();
            // Keyed by file name ignoring case, so a saved entry can update a browser even when it
            // was found under a different path.
            var procFilterDic = new Dictionary<string, ProcFilterPair>(System.StringComparer.OrdinalIgnoreCase);

            // install browser
            var browserPathList = UnicornWinRegistryApi.WebBrowserInfo.GetBrowserFilePathList();

            foreach (var item in browserPathList)
            {
                var procFilterPair = new ProcFilterPair(item, true);

                // When two browser paths share a file name, the first path found is kept.
                if (!procFilterDic.ContainsKey(procFilterPair.FileName))
                {
                    procFilterDic.Add(procFilterPair.FileName, procFilterPair);
                    procFilterPairList.Add(procFilterPair);
                }
            }

            // confguration
            foreach (var item in GetProcessList())
            {
                if (procFilterDic.ContainsKey(item.FileName))
                {
                    // The saved flag replaces the default true, so a user can turn a detected
                    // browser off.
                    procFilterDic[item.FileName].IsSet = item.IsSet;
                }
                else
                {
                    // Saved programs whose file no longer exists are left out for this run but
                    // stay in the saved list.
                    if (File.Exists(item.FilePath))
                    {
                        procFilterPairList.Add(item);
                    }
                }
            }

            // Send BypassProcessList
            var bypassList = procFilterPairList.Where(item => item.IsSet).Select(item => item.FileName).ToArray();

            var processNameLog = new StringBuilder();
            processNameLog.AppendLine("Update Bypass Process List - on init");

            // Write log - BypassProcList
            if (bypassList != null)
            {
                // Logs each enabled file name, one per line, under the header line.
                foreach (var item in bypassList)
                {
                    processNameLog.AppendLine($"- {item}");
                }
            }
            UnicornWinLogApi.LogWriter.Write(processNameLog.ToString());

            // Only file names are sent, for example "chrome.exe", not full paths.
            UW.UpdateBypassProcessList(bypassList);
        }

        /// <summary>
        /// 콘피그를 ProcFilterPair 리스트로 변환하여 리턴
        /// </summary>
        /// <returns>ProcFilterPair 리스트</returns>
        public static List<ProcFilterPair> GetProcessList()
        {
            var procFilterPairList = new List<ProcFilterPair>();

            if (ParamAccessor.FilteringList == null)
            {
                // A missing list is replaced with an empty collection, which WriteFilteringList
                // can then clear and fill.
                ParamAccessor.FilteringList = new System.Collections.Specialized.StringCollection();
                return procFilterPairList;
            }

            var fileNameSet = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

            foreach (var item in ParamAccessor.FilteringList)
            {
                string filePath;
                bool httpsBypassEnable;

                // Lines that do not split into exactly two parts are skipped.
                if (ConvertParameterFromLine(item, out filePath, out httpsBypassEnable))
                {
                    var procFilterPair = new ProcFilterPair(filePath, httpsBypassEnable);

                    // For a repeated file name, the first saved entry wins.
                    if (!fileNameSet.Contains(procFilterPair.FileName))
                    {
                        fileNameSet.Add(procFilterPair.FileName);
                        procFilterPairList.Add(procFilterPair);
                    }
                }
            }

            return procFilterPairList;
        }

        /// <summary>
        /// Config 에 ProcFilterPair 리스트를 저장
        /// </summary>
        /// <param name="procFilterPairs">ProcFilterPair 리스트</param>
        public static void WriteFilteringList(List<ProcFilterPair> procFilterPairs)
        {
            // Clear needs FilteringList to be non-null, which GetProcessList ensures when it has
            // run. The whole list is rewritten from the given pairs.
            ParamAccessor.FilteringList.Clear();

            foreach (var item in procFilterPairs)
            {
                var line = ConvertParameterToLine(item.FilePath, item.IsSet);
                ParamAccessor.FilteringList.Add(line);
            }

            ParamAccessor.Save();
        }

        /// <summary>
        /// Config 파라메터를 문자열로 변환
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="httpsBypassEnable"></param>
        /// <returns></returns>
        private static string ConvertParameterToLine(string filePath, bool httpsBypassEnable)
        {
            StringBuilder sb = new StringBuilder(filePath);
            sb.Append(",");
            // A bool appends as "True" or "False", which matches bool.TrueString on read. For
            // example, x.exe with true becomes "x.exe,True".
            sb.Append(httpsBypassEnable);

            return sb.ToString();
        }

        /// <summary>
        /// 문자열을 Config 파라메터로 변환
        /// </summary>
        /// <param name="line"></param>
        /// <param name="filePath"></param>
        /// <param name="httpsBypassEnable"></param>
        /// <returns></returns>
        private static bool ConvertParameterFromLine(string line, out string filePath, out bool httpsBypassEnable)
        {
            // A path that contains a comma splits into more than two parts, and the line is
            // rejected.
            var values = line.Split(',');

            if (values.Length != 2)
            {
                filePath = string.Empty;
                httpsBypassEnable = false;
                return false;
            }

            filePath = values[0];
            // Any text other than exactly "True" reads as false.
            httpsBypassEnable = values[1] == bool.TrueString;

            return true;
        }
    }

    /// <summary>
    /// 프로그램 있는 경로를 파일명으로 변환하여 저장하기 위한 목적
    /// </summary>
    public class ProcFilterPair
    {
        public string FilePath { get; set; }

        public string FileName { get; set; }

        public bool IsSet { get; set; }

        public ProcFilterPair(string filePath, bool isSet)
        {
            this.FilePath = filePath;
            this.FileName = Path.GetFileName(this.FilePath);
            // The comparison ignores case through ToLower. A launcher.exe path is filed, matched
            // and sent as opera.exe.
            if (this.FileName.ToLower() == "launcher.exe")
            {
                this.FileName = "opera.exe";
            }
            this.IsSet = isSet;
        }
    }
}
