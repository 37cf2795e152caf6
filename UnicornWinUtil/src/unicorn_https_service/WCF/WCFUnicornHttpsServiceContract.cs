/*
 * Implements the contract the named-pipe host exposes, so each public method handles one client
 * request. Each method logs the request and then calls UnicornHttpsCoreApi to set DNS addresses,
 * start or stop HTTPS/HTTP or DNS filtering, or update the bypass process list; one method stops
 * the Windows service instead. Each returns a WcfError that is null on success. Exceptions are
 * caught, wrapped in a WcfError and passed to LogException, which writes the local log and sends
 * an AppCenter error report with attachments. DNS address lists are converted to int arrays and a
 * matrix, with separate counts, before the core call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net;
using System.ServiceProcess;

using UnicornWinUtil;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using unicorn_https_service.Marshalling;

namespace unicorn_https_service.WCF
{
    public class WCFUnicornHttpsServiceContract : UnicornHTTPS.WCF.IWCFUnicornHttpsServiceContract
    {
        #region ================================ Variable ================================
        /// <summary>
        /// Must equal the ServiceName set in UnicornHttpsService.InitializeComponent, or
        /// WCF_StopUnicornService will target a different service.
        /// </summary>
        private const string _ServiceName = "UnicornHttpsService";
        #endregion


        #region ================================ UnicornHTTPS ================================
        // ====================================================================================================
        // Set up system DNS ip address.
        // ====================================================================================================
        private void AppendDNSLog(StringBuilder stb, List<IPAddress> dnsipv4, List<IPAddress> dnsipv6)
        {
            // IPv4
            if (dnsipv4 == null)
            {
                // A null list, an empty list and a filled list are logged differently, so the log
                // can tell a missing argument from an empty one.
                stb.AppendLine("- dns ipv4 is null");
            }
            else if (dnsipv4.Count < 1)
            {
                stb.AppendLine("- dns ipv4 is empty");
            }
            else
            {
                stb.AppendLine("- dns ipv4 list");
                foreach (var ip in dnsipv4)
                {
                    if (ip == null)
                    {
                        // Null entries are marked in place, which keeps their position visible in
                        // the logged list.
                        stb.AppendLine("  - ip is null");
                        continue;
                    }

                    stb.AppendLine(string.Format("  - {0}", ip));
                }
            }

            // IPv6
            if (dnsipv6 == null)
            {
                // The IPv6 list follows the same null, empty and per-entry rules as the IPv4 list.
                stb.AppendLine("- dns ipv6 is null");
            }
            else if (dnsipv6.Count < 1)
            {
                stb.AppendLine("- dns ipv6 is empty");
            }
            else
            {
                stb.AppendLine("- dns ipv6 list");
                foreach (var ip in dnsipv6)
                {
                    if (ip == null)
                    {
                        stb.AppendLine("  - ip is null");
                        continue;
                    }

                    stb.AppendLine(string.Format("  - {0}", ip));
                }
            }
        }

        private void LogException(UnicornHTTPS.WCF.WcfError wcfError, string appendLog = null)
        {
            // A null error means the call succeeded, so every WCF method can call this
            // unconditionally and nothing is logged or reported.
            if (wcfError == null) { return; }
            
            StringBuilder sysInfoSb = new StringBuilder();

            sysInfoSb.AppendLine(UnicornAppCenterApi.GetSystemInfoLog());
            
            if (appendLog != null)
            {
                // The WCF methods pass an empty string instead of null when there is nothing
                // extra, and that adds only a blank line here.
                sysInfoSb.AppendLine(appendLog);
            }

            string dllDepLog = string.Empty;

            // The error type picks the extra detail. WINDIVERT_OPEN_ERROR adds its message to the
            // system info, and CORE_DLL_LOAD_ERROR collects the dependency log. Any other type
            // adds neither, so dllDepLog stays empty.
            switch (wcfError.ErrorType)
            {
                case UnicornHTTPS.WCF.EnumWcfError.WINDIVERT_OPEN_ERROR:
                    sysInfoSb.AppendLine(wcfError.ErrorMsg);
                    break;
                case UnicornHTTPS.WCF.EnumWcfError.CORE_DLL_LOAD_ERROR:
                    dllDepLog = UnicornAppCenterApi.GetUnicornHttpsCoreDllDepDllLog();
                    break;
            }

            string sysConfig = UnicornAppCenterApi.GetFileConfigurationLog();

            // The attachments are built before sysConfig and dllDepLog are appended below.
            // SysInfo.txt therefore holds only the system info, the extra text and any WinDivert
            // message, while the local log gets everything.
            ErrorAttachmentLog[] attachedLogs = new ErrorAttachmentLog[] {
                ErrorAttachmentLog.AttachmentWithText(sysInfoSb.ToString(), "SysInfo.txt"),
                ErrorAttachmentLog.AttachmentWithText(sysConfig, "fileConfigurationInfo.txt"),
                ErrorAttachmentLog.AttachmentWithText(dllDepLog, "dllDepLog.txt"),
                ErrorAttachmentLog.AttachmentWithText(wcfError.StractTrace, "stackTrace"),
            };

            sysInfoSb.AppendLine(sysConfig);
            sysInfoSb.AppendLine(dllDepLog);

            // The same exception goes to the local log file and to AppCenter, with matching
            // properties and attachments.
            UnicornWinLogApi.LogWriter.Write(wcfError.Ex, "WCF Error", sysInfoSb.ToString());
            Crashes.TrackError(wcfError.Ex, UnicornAppCenterApi.AppCenterProperty, attachedLogs);
        }

        public UnicornHTTPS.WCF.WcfError WCF_SetSystemDNSAddr(List<IPAddress> sysDNSipv4, List<IPAddress> sysDNSipv6)
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            // Filled only on a NullReferenceException, so the DNS arguments are written again next
            // to the error report.
            StringBuilder nullErrorSb = new StringBuilder();

            try
            {
                // Set System DNS ip address.
                StringBuilder stb = new StringBuilder();
                stb.AppendLine("Set System DNS");

                AppendDNSLog(stb, sysDNSipv4, sysDNSipv6);
                UnicornWinLogApi.LogWriter.Write(stb.ToString());
                
                // IPv4
                List<int> sysIPv4 = new List<int>();
                // A null list is treated like an empty one, giving a count of zero for the core
                // call.
                if (sysDNSipv4 != null)
                {
                    foreach (var addr in sysDNSipv4)
                    {
                        sysIPv4.Add(BitConverter.ToInt32(addr.GetAddressBytes(), 0));
                    }
                }

                // IPv6
                List<int[]> sysIPv6 = new List<int[]>();
                if (sysDNSipv6 != null)
                {
                    foreach (var addr in sysDNSipv6)
                    {
                        // Each IPv6 address is turned into an int array by the network API, which
                        // defines its layout.
                        sysIPv6.Add(UnicornWinNetworkApi.GetIPv6Address(addr));
                    }
                }

                int[] sysDNSipv4Array = sysIPv4.ToArray();
                // The per-address arrays are packed into one two-dimensional array for the core
                // call, and the list counts are passed with it.
                int[,] sysDNSipv6Matrix = UnicornWinNetworkApi.GetIPv6AddressMatrix(sysIPv6);

                // Set
                UnicornHttpsCoreApi.SetSystemDNSAddr(sysDNSipv4Array, sysIPv4.Count, sysDNSipv6Matrix, sysIPv6.Count);
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);

                // On a null reference, the parameters are logged again under a heading, so the
                // report shows which list or entry was null.
                if (ex is NullReferenceException)
                {
                    nullErrorSb.AppendLine("System DNS Paramter");
                    AppendDNSLog(nullErrorSb, sysDNSipv4, sysDNSipv6);
                }
            }

            // This runs after the try for both success and failure; a null wcfError makes
            // LogException return at once.
            LogException(wcfError, nullErrorSb.ToString());
            
            return wcfError;
        }

        // ====================================================================================================
        // Set up bypass DNS ip address.
        // ====================================================================================================
        public UnicornHTTPS.WCF.WcfError WCF_SetBypassDNSAddr(List<IPAddress> bypassDNSipv4, List<IPAddress> bypassDNSipv6)
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            StringBuilder nullErrorSb = new StringBuilder();

            try
            {
                // Set Bypass DNS ip address.
                StringBuilder stb = new StringBuilder();
                stb.AppendLine("Set Bypass DNS");

                AppendDNSLog(stb, bypassDNSipv4, bypassDNSipv6);
                // The bypass lists are logged before conversion, so the arguments are recorded
                // even if conversion throws.
                UnicornWinLogApi.LogWriter.Write(stb.ToString());

                // IPv4
                List<int> bypassIPv4 = new List<int>();
                if (bypassDNSipv4 != null)
                {
                    foreach (var addr in bypassDNSipv4)
                    {
                        // Uses the same IPv4 byte-order conversion as WCF_SetSystemDNSAddr, and
                        // null entries throw the same way.
                        bypassIPv4.Add(BitConverter.ToInt32(addr.GetAddressBytes(), 0));
                    }
                }

                // IPv6
                List<int[]> bypassIPv6 = new List<int[]>();
                if (bypassDNSipv6 != null)
                {
                    foreach (var addr in bypassDNSipv6)
                    {
                        bypassIPv6.Add(UnicornWinNetworkApi.GetIPv6Address(addr));
                    }
                }

                int[] bypassDNSipv4Array = bypassIPv4.ToArray();
                int[,] bypassDNSipv6Matrix = UnicornWinNetworkApi.GetIPv6AddressMatrix(bypassIPv6);

                // Same shape as the system DNS call: flat IPv4 ints, an IPv6 matrix and a count
                // for each.
                UnicornHttpsCoreApi.SetBypassDNSAddr(bypassDNSipv4Array, bypassIPv4.Count, bypassDNSipv6Matrix, bypassIPv6.Count);
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);

                if (ex is NullReferenceException)
                {
                    nullErrorSb.AppendLine("Bypass DNS Paramter");
                    AppendDNSLog(nullErrorSb, bypassDNSipv4, bypassDNSipv6);
                }
            }

            LogException(wcfError, nullErrorSb.ToString());
            
            return wcfError;
        }

        // ====================================================================================================
        // Start bypass with preset configurations.
        // ====================================================================================================
        public UnicornHTTPS.WCF.WcfError WCF_StartBypass(UnicornHTTPS.Helper.Enums.BypassType bypassType)
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            UnicornWinLogApi.LogWriter.Write("Start Bypass");

            try
            {
                // HTTPS filtering starts first, and HTTP is attempted only if HTTPS succeeded. If
                // HTTP then fails, HTTPS filtering stays started and the error names HTTP.
                if (UnicornHttpsCoreApi.StartHTTPSFiltering((int)bypassType) == false)
                {
                    // The WinDivert open error code is read right after the failed start and
                    // stored in the WcfError together with the filter type.
                    UInt64 gleErrorCode = UnicornHttpsCoreApi.GetHTTPSWinDivertOpenError();
                    wcfError = new UnicornHTTPS.WCF.WcfError(UnicornHTTPS.WCF.EnumWinDivertType.HTTPS, gleErrorCode);
                }
                else if (UnicornHttpsCoreApi.StartHTTPFiltering((int)bypassType) == false)
                {
                    UInt64 gleErrorCode = UnicornHttpsCoreApi.GetHTTPWinDivertOpenError();
                    wcfError = new UnicornHTTPS.WCF.WcfError(UnicornHTTPS.WCF.EnumWinDivertType.HTTP, gleErrorCode);
                }
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);
            }

            LogException(wcfError);
            
            return wcfError;
        }

        // ====================================================================================================
        // Stop bypass.
        // ====================================================================================================
        public UnicornHTTPS.WCF.WcfError WCF_StopBypass()
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            UnicornWinLogApi.LogWriter.Write("Stop Bypass");

            try
            {
                // Only HTTPS and HTTP filtering stop here; DNS filtering keeps running until
                // WCF_StopDnsChange or service stop.
                UnicornHttpsCoreApi.StopHTTPSFiltering();
                UnicornHttpsCoreApi.StopHTTPFiltering();
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);
            }

            LogException(wcfError);
            
            return wcfError;
        }

        // ====================================================================================================
        // Start DNS change with preset configurations.
        // ====================================================================================================
        public UnicornHTTPS.WCF.WcfError WCF_StartDnsChange()
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            UnicornWinLogApi.LogWriter.Write("Start DNS Change");

            try
            {
                // DNS filtering starts on its own, separate from the bypass filters, and a failure
                // records the DNS WinDivert open error.
                if (UnicornHttpsCoreApi.StartDNSFiltering() == false)
                {
                    UInt64 gleErrorCode = UnicornHttpsCoreApi.GetDNSWinDivertOpenError();
                    wcfError = new UnicornHTTPS.WCF.WcfError(UnicornHTTPS.WCF.EnumWinDivertType.DNS, gleErrorCode);
                }
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);
            }

            LogException(wcfError);
            
            return wcfError;
        }

        // ====================================================================================================
        // Stop DNS change.
        // ====================================================================================================
        public UnicornHTTPS.WCF.WcfError WCF_StopDnsChange()
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            UnicornWinLogApi.LogWriter.Write("Stop DNS Change");

            try
            {
                UnicornHttpsCoreApi.StopDNSFiltering();
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);
            }

            LogException(wcfError);
            
            return wcfError;
        }

        public UnicornHTTPS.WCF.WcfError WCF_StopUnicornService()
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;
            UnicornWinLogApi.LogWriter.Write("Stop Service");

            try
            {
                // Asks the service control manager to stop this same service, which leads to
                // OnStop closing the host that serves this request.
                using (ServiceController ctl = new ServiceController(_ServiceName))
                {
                    ctl.Stop();
                }
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);
            }

            LogException(wcfError);
            
            return wcfError;
        }

        // ====================================================================================================
        // Update bypass filtering list.
        // ====================================================================================================
        public UnicornHTTPS.WCF.WcfError WCF_UpdateBypassFilteringList(string[] processMemberNames, int listSize)
        {
            UnicornHTTPS.WCF.WcfError wcfError = null;

            StringBuilder stb = new StringBuilder();
            stb.AppendLine("Update Bypass Process List");

            if (processMemberNames != null)
            {
                foreach (var memberName in processMemberNames)
                {
                    // Names are logged before validation, so a rejected list still appears in the
                    // log.
                    stb.AppendLine("- " + memberName);
                }
            }
            UnicornWinLogApi.LogWriter.Write(stb.ToString());
            
            try
            {
                // A null array counts as zero names, so only a listSize of 0 is accepted for it.
                int memberCount = (processMemberNames == null) ? 0 : processMemberNames.Length;
                // listSize must lie between 0 and the number of names. With 3 names, a listSize of
                // 4 throws and is returned as an error without reaching the core.
                if (listSize < 0 || listSize > memberCount)
                {
                    throw new ArgumentOutOfRangeException("listSize", listSize, "List size does not match the number of process member names.");
                }

                // The array is passed with its validated count, which may be smaller than its
                // length.
                UnicornHttpsCoreApi.UpdateBypassFilteringList(processMemberNames, listSize);
            }
            catch (Exception ex)
            {
                wcfError = new UnicornHTTPS.WCF.WcfError(ex);
            }

            // Validation errors and core failures both reach this point as a WcfError and are
            // reported like any other failure.
            LogException(wcfError);
            
            return wcfError;
        }

        #endregion
    }
}
