/*
 * Builds plain-text diagnostic reports about the installed program and the machine it runs on.
 * Each public method collects one kind of fact into a StringBuilder and returns the text: file
 * versions, version mismatches, display hardware read through WMI, a dump file's contents, native
 * DLLs that cannot be found, the processes that lock a file, and system details. The methods share
 * no state except the static AppCenterProperty dictionary, and none of them needs another to run
 * first. Several checks pass bare file names to File.Exists, so those names resolve against the
 * process's current working directory rather than the executable's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;

namespace UnicornWinUtil
{
    /// <summary>
    /// Stateless helper whose methods each return a log string. Callers can join these strings into
    /// a single report in any order.
    /// </summary>
    public static class UnicornAppCenterApi
    {
        /// <summary>
        /// Public, settable and static, so every caller shares one dictionary. Replacing it or
        /// adding entries changes what all later readers see. By default it holds a single pair,
        /// "process" mapped to "application".
        /// </summary>
        public static Dictionary<string, string> AppCenterProperty { get; set; } = new Dictionary<string, string>()
        {
            { "process", "application" }
        };

        /// <summary>
        /// Returns a header line with the platform version, then one line for each of six fixed
        /// file names, then the privilege text for the service executable. The names have no
        /// folder, so File.Exists and GetVersionInfo look in the current working directory. If that
        /// differs from the install folder, every file shows as missing.
        /// </summary>
        public static string GetFileConfigurationLog()
        {
            var stb = new StringBuilder();
            stb.AppendLine("- File Configuration : " + UnicornWinVersionApi.GetPlatformVersion());

            // The lambda appends to the captured builder, so each call adds one line, in the order
            // the calls appear below.
            Action<string> logFile = (fileName) => 
            {
                if(File.Exists(fileName))
                {
                    // FileVersion can be null when the file has no version resource. In that case
                    // the line ends right after the colon, with no version text and no error.
                    stb.AppendLine(fileName + " : " + FileVersionInfo.GetVersionInfo(fileName).FileVersion);
                }
                else
                {
                    stb.AppendLine(fileName + " is not exists");
                }
            };

            // The output lists files in the order of these calls, and a missing file does not stop
            // the remaining checks.
            logFile("unicorn-https-service.exe");
            logFile("UnicornHTTPS-core.dll");
            logFile("UnicornHttpsUpdater.exe");
            logFile("WinDivert.dll");
            logFile("WinDivert32.sys");
            logFile("WinDivert64.sys");

            // The privilege report always comes last, whether or not the executable exists; the
            // result is whatever the file API returns for that name.
            stb.AppendLine(UnicornWinFileApi.Privilege.GetFilePrivilege("unicorn-https-service.exe"));

            return stb.ToString();
        }

        public static string GetIncorrectVersionFileList()
        {
            // The lambda captures this value once, so all three files are compared against the
            // same application version.
            string appVersion = UnicornWinVersionApi.GetAppVersion();

            var stb = new StringBuilder();
            stb.AppendLine(" App Version : " + appVersion);

            // The lambda sets this flag whenever it appends a problem line. It decides whether the
            // builder, which always starts with the App Version line, is returned at all.
            bool isIncoreect = false;
            Action<string> logFile = (fileName) =>
            {
                if (File.Exists(fileName))
                {
                    var version = FileVersionInfo.GetVersionInfo(fileName).FileVersion;
                    // A file that exists but reports a null or empty version is skipped silently.
                    // It adds no line and does not set the flag, so it never makes the report
                    // non-empty on its own.
                    if(string.IsNullOrEmpty(version))
                    {
                        return;
                    }

                    // Only mismatches are written. A file whose version equals the app version
                    // adds nothing to the report.
                    if(version != appVersion)
                    {
                        stb.AppendLine(" " + fileName + " : " + version);
                        isIncoreect = true;
                    }
                }
                else
                {
                    // A missing file counts as a problem in the same way a version mismatch does.
                    stb.AppendLine(" " + fileName + " : not exists...");
                    isIncoreect = true;
                }
            };

            logFile("unicorn-https-service.exe");
            logFile("UnicornHttpsUpdater.exe");
            logFile("UnicornHTTPS-core.dll");

            // Example: if all three files exist and report exactly the app version, the flag stays
            // false. The header line that was built is then discarded, and an empty string is
            // returned.
            if (isIncoreect)
            {
                return stb.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Queries three WMI classes one after another: video controllers, display controller
        /// configurations and desktop monitors. For each instance it writes a fixed list of
        /// property lines, followed by a dashed separator. A section with no instances writes only
        /// its heading and a blank line. Any single property that cannot be read becomes a marker
        /// line instead of ending the report.
        /// </summary>
        public static string GetDisplayInfoLog()
        {
            var displayInfoStb = new StringBuilder();
         
            // Shared by all three loops, so every property is written in the same "key : value"
            // shape with the same error handling.
            Action<ManagementObject, string> logItem = (row, key) =>
            {
                try
                {
                    // A property that exists but holds null is formatted as an empty value, giving
                    // "key : " with nothing after the colon, not the NULL marker.
                    displayInfoStb.AppendLine(string.Format("{0} : {1}", key, row.Properties[key].Value));
                }
                catch(Exception)
                {
                    // Reached when reading the property throws, for example when the WMI class has
                    // no property with that name. Only this one line is lost; the rest of the row
                    // is still written.
                    displayInfoStb.AppendLine(key + " is NULL");
                }
            };

            displayInfoStb.AppendLine("==> Win32_VideoController");
            // The query runs when Get() is enumerated. A WMI failure there is not caught, so it
            // leaves the method as an exception rather than becoming a line in the log.
            var q1 = new ManagementObjectSearcher("select * from Win32_VideoController");
            foreach (ManagementObject row in q1.Get())
            {
                logItem(row, "Name");
                logItem(row, "Description");
                logItem(row, "CurrentBitsPerPixel");
                logItem(row, "CurrentHorizontalResolution");
                logItem(row, "CurrentVerticalResolution");
                logItem(row, "DriverDate");
                logItem(row, "DriverVersion");
                logItem(row, "InstalledDisplayDrivers");
                logItem(row, "VideoArchitecture");
                logItem(row, "VideoMemoryType");
                logItem(row, "VideoMode");
                logItem(row, "VideoModeDescription");
                logItem(row, "VideoProcessor");
                // The separator keeps the property blocks apart when a machine has several
                // adapters or monitors.
                displayInfoStb.AppendLine("----------------------------");
            }

            displayInfoStb.AppendLine();
            displayInfoStb.AppendLine("==> Win32_DisplayControllerConfiguration");
            var q2 = new ManagementObjectSearcher("select * from Win32_DisplayControllerConfiguration");
            foreach (ManagementObject row in q2.Get())
            {
                logItem(row, "Name");
                logItem(row, "Description");
                logItem(row, "HorizontalResolution");
                logItem(row, "VerticalResolution");
                logItem(row, "VideoMode");
                logItem(row, "BitsPerPixel");
                displayInfoStb.AppendLine("----------------------------");
            }

            displayInfoStb.AppendLine();
            displayInfoStb.AppendLine("==> Win32_DesktopMonitor");
            var q3 = new ManagementObjectSearcher("select * from Win32_DesktopMonitor");
            foreach (ManagementObject row in q3.Get())
            {
                logItem(row, "Name");
                logItem(row, "Description");
                logItem(row, "PNPDeviceID");
                logItem(row, "MonitorManufacturer");
                logItem(row, "MonitorType");
                displayInfoStb.AppendLine("----------------------------");
            }
            displayInfoStb.AppendLine();
            var displayInfoLog = displayInfoStb.ToString();

            return displayInfoLog;
        }

        /// <summary>
        /// Returns the file's contents and then deletes the file, so each dump is reported only
        /// once. The read must happen before the delete; reversing them would lose the content. If
        /// the delete fails, the exception is logged and the content read earlier is still
        /// returned.
        /// </summary>
        public static string GetDumpFileLog(string filePath)
        {
            // The read is done before the existence check, so a missing path is handled entirely
            // by ReadFile, and whatever it returns is passed back.
            var log = UnicornWinLogApi.LogWriter.ReadFile(filePath);

            if(File.Exists(filePath))
            {
                try
                {
                    // The file may still be in use by the process that wrote it. Deleting it can
                    // fail, which is why the call is wrapped here.
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    // The failure is recorded through the shared log writer instead of being
                    // rethrown, so a caller asking for the dump text never fails because of
                    // cleanup.
                    UnicornWinLogApi.LogWriter.Write(ex, "Delete File : " + filePath);
                }
            }

            return log;
        }

        /// <summary>
        /// Checks a fixed list of DLL names and reports only those that cannot be found. The result
        /// always starts with the dependency heading line. If every name is found, that heading is
        /// the only line returned. Which list is used depends on whether the operating system is
        /// 64-bit, not on the bitness of this process.
        /// </summary>
        public static string GetUnicornHttpsCoreDllDepDllLog()
        {
            const string TITLE = "UnicornHTTPS-core.dll";
            var sb = new StringBuilder();
            sb.AppendLine("- " + TITLE + " dependency");

            var dependencyDllFileNames = new List<string>();
            // The two lists are largely the same. The 64-bit list has some extra names, such as
            // CHAKRA.DLL, ICUIN.DLL and WINDOWSPERFORMANCERECORDERCONTROL.DLL, and the order of
            // some entries differs. The output follows list order, so reordering entries changes
            // the report.
            if (Environment.Is64BitOperatingSystem)
            {
                dependencyDllFileNames.Add("SHCORE.DLL");
                dependencyDllFileNames.Add("SHLWAPI.DLL");
                dependencyDllFileNames.Add("IEFRAME.DLL");
                dependencyDllFileNames.Add("WINDIVERT.DLL");
                dependencyDllFileNames.Add("ADVAPI32.DLL");
                dependencyDllFileNames.Add("COMBASE.DLL");
                dependencyDllFileNames.Add("IPHLPAPI.DLL");
                dependencyDllFileNames.Add("KERNEL32.DLL");
                dependencyDllFileNames.Add("KERNELBASE.DLL");
                dependencyDllFileNames.Add("MSVCRT.DLL");
                dependencyDllFileNames.Add("NTDLL.DLL");
                dependencyDllFileNames.Add("RPCRT4.DLL");
                dependencyDllFileNames.Add("SECHOST.DLL");
                dependencyDllFileNames.Add("WS2_32.DLL");
                dependencyDllFileNames.Add("ACLUI.DLL");
                dependencyDllFileNames.Add("ACTIVEDS.DLL");
                dependencyDllFileNames.Add("ADSLDPC.DLL");
                dependencyDllFileNames.Add("ADVPACK.DLL");
                dependencyDllFileNames.Add("AEPIC.DLL");
                dependencyDllFileNames.Add("APPHELP.DLL");
                dependencyDllFileNames.Add("AUTHZ.DLL");
                dependencyDllFileNames.Add("BCD.DLL");
                dependencyDllFileNames.Add("BCP47LANGS.DLL");
                dependencyDllFileNames.Add("BCP47MRM.DLL");
                dependencyDllFileNames.Add("BCRYPT.DLL");
                dependencyDllFileNames.Add("BCRYPTPRIMITIVES.DLL");
                dependencyDllFileNames.Add("BROWCLI.DLL");
                dependencyDllFileNames.Add("CABINET.DLL");
                dependencyDllFileNames.Add("CERTCA.DLL");
                dependencyDllFileNames.Add("CERTENROLL.DLL");
                dependencyDllFileNames.Add("CFGMGR32.DLL");
                dependencyDllFileNames.Add("CHAKRA.DLL");
                dependencyDllFileNames.Add("CHARTV.DLL");
                dependencyDllFileNames.Add("CLDAPI.DLL");
                dependencyDllFileNames.Add("COMDLG32.DLL");
                dependencyDllFileNames.Add("COML2.DLL");
                dependencyDllFileNames.Add("CONTACTACTIVATION.DLL");
                dependencyDllFileNames.Add("COREMESSAGING.DLL");
                dependencyDllFileNames.Add("COREUICOMPONENTS.DLL");
                dependencyDllFileNames.Add("CREDUI.DLL");
                dependencyDllFileNames.Add("CRYPT32.DLL");
                dependencyDllFileNames.Add("CRYPTBASE.DLL");
                dependencyDllFileNames.Add("CRYPTNET.DLL");
                dependencyDllFileNames.Add("CRYPTNGC.DLL");
                dependencyDllFileNames.Add("CRYPTSP.DLL");
                dependencyDllFileNames.Add("CRYPTTPMEKSVC.DLL");
                dependencyDllFileNames.Add("CRYPTUI.DLL");
                dependencyDllFileNames.Add("CRYPTXML.DLL");
                dependencyDllFileNames.Add("CSCAPI.DLL");
                dependencyDllFileNames.Add("D2D1.DLL");
                dependencyDllFileNames.Add("D3D11.DLL");
                dependencyDllFileNames.Add("D3D11ON12.DLL");
                dependencyDllFileNames.Add("D3D12.DLL");
                dependencyDllFileNames.Add("D3DSCACHE.DLL");
                dependencyDllFileNames.Add("DAVHLPR.DLL");
                dependencyDllFileNames.Add("DBGCORE.DLL");
                dependencyDllFileNames.Add("DBGENG.DLL");
                dependencyDllFileNames.Add("DBGHELP.DLL");
                dependencyDllFileNames.Add("DBGMODEL.DLL");
                dependencyDllFileNames.Add("DCOMP.DLL");
                dependencyDllFileNames.Add("DEVMGR.DLL");
                dependencyDllFileNames.Add("DEVOBJ.DLL");
                dependencyDllFileNames.Add("DEVRTL.DLL");
                dependencyDllFileNames.Add("DFSCLI.DLL");
                dependencyDllFileNames.Add("DHCPCSVC.DLL");
                dependencyDllFileNames.Add("DHCPCSVC6.DLL");
                dependencyDllFileNames.Add("DMCMNUTILS.DLL");
                dependencyDllFileNames.Add("DMENTERPRISEDIAGNOSTICS.DLL");
                dependencyDllFileNames.Add("DMPUSHPROXY.DLL");
                dependencyDllFileNames.Add("DNSAPI.DLL");
                dependencyDllFileNames.Add("DPAPI.DLL");
                dependencyDllFileNames.Add("DRVSETUP.DLL");
                dependencyDllFileNames.Add("DRVSTORE.DLL");
                dependencyDllFileNames.Add("DSCLIENT.DLL");
                dependencyDllFileNames.Add("DSPARSE.DLL");
                dependencyDllFileNames.Add("DSREG.DLL");
                dependencyDllFileNames.Add("DSROLE.DLL");
                dependencyDllFileNames.Add("DUI70.DLL");
                dependencyDllFileNames.Add("DUSER.DLL");
                dependencyDllFileNames.Add("DWMAPI.DLL");
                dependencyDllFileNames.Add("DWRITE.DLL");
                dependencyDllFileNames.Add("DXGI.DLL");
                dependencyDllFileNames.Add("DXILCONV.DLL");
                dependencyDllFileNames.Add("EAPPCFG.DLL");
                dependencyDllFileNames.Add("EAPPPRXY.DLL");
                dependencyDllFileNames.Add("EDGEISO.DLL");
                dependencyDllFileNames.Add("EDPAUDITAPI.DLL");
                dependencyDllFileNames.Add("EDPUTIL.DLL");
                dependencyDllFileNames.Add("EFSADU.DLL");
                dependencyDllFileNames.Add("EFSCORE.DLL");
                dependencyDllFileNames.Add("EFSUTIL.DLL");
                dependencyDllFileNames.Add("EFSWRT.DLL");
                dependencyDllFileNames.Add("ELSCORE.DLL");
                dependencyDllFileNames.Add("ESENT.DLL");
                dependencyDllFileNames.Add("FECLIENT.DLL");
                dependencyDllFileNames.Add("FIREWALLAPI.DLL");
                dependencyDllFileNames.Add("FLTLIB.DLL");
                dependencyDllFileNames.Add("FMS.DLL");
                dependencyDllFileNames.Add("FVEAPI.DLL");
                dependencyDllFileNames.Add("FVECERTS.DLL");
                dependencyDllFileNames.Add("FVESKYBACKUP.DLL");
                dependencyDllFileNames.Add("FWBASE.DLL");
                dependencyDllFileNames.Add("FWPOLICYIOMGR.DLL");
                dependencyDllFileNames.Add("GDI32.DLL");
                dependencyDllFileNames.Add("HID.DLL");
                dependencyDllFileNames.Add("HTTPAPI.DLL");
                dependencyDllFileNames.Add("ICU.DLL");
                dependencyDllFileNames.Add("ICUIN.DLL");
                dependencyDllFileNames.Add("ICUUC.DLL");
                dependencyDllFileNames.Add("IEADVPACK.DLL");
                dependencyDllFileNames.Add("IEAPFLTR.DLL");
                dependencyDllFileNames.Add("IERTUTIL.DLL");
                dependencyDllFileNames.Add("IEUI.DLL");
                dependencyDllFileNames.Add("IMAGEHLP.DLL");
                dependencyDllFileNames.Add("IMGUTIL.DLL");
                dependencyDllFileNames.Add("IMM32.DLL");
                dependencyDllFileNames.Add("INETCOMM.DLL");
                dependencyDllFileNames.Add("IRI.DLL");
                dependencyDllFileNames.Add("LINKINFO.DLL");
                dependencyDllFileNames.Add("LOGONCLI.DLL");
                dependencyDllFileNames.Add("MDMREGISTRATION.DLL");
                dependencyDllFileNames.Add("MFC42U.DLL");
                dependencyDllFileNames.Add("MI.DLL");
                dependencyDllFileNames.Add("MIUTILS.DLL");
                dependencyDllFileNames.Add("MLANG.DLL");
                dependencyDllFileNames.Add("MMDEVAPI.DLL");
                dependencyDllFileNames.Add("MPR.DLL");
                dependencyDllFileNames.Add("MPRMSG.DLL");
                dependencyDllFileNames.Add("MRMCORER.DLL");
                dependencyDllFileNames.Add("MSASN1.DLL");
                dependencyDllFileNames.Add("MSCTF.DLL");
                dependencyDllFileNames.Add("MSFEEDS.DLL");
                dependencyDllFileNames.Add("MSHTML.DLL");
                dependencyDllFileNames.Add("MSI.DLL");
                dependencyDllFileNames.Add("MSILTCFG.DLL");
                dependencyDllFileNames.Add("MSIMG32.DLL");
                dependencyDllFileNames.Add("MSISO.DLL");
                dependencyDllFileNames.Add("MSLS31.DLL");
                dependencyDllFileNames.Add("MSOERT2.DLL");
                dependencyDllFileNames.Add("MSVCP110_WIN.DLL");
                dependencyDllFileNames.Add("MSVCP_WIN.DLL");
                dependencyDllFileNames.Add("NCRYPT.DLL");
                dependencyDllFileNames.Add("NETAPI32.DLL");
                dependencyDllFileNames.Add("NETUTILS.DLL");
                dependencyDllFileNames.Add("NEWDEV.DLL");
                dependencyDllFileNames.Add("NGCRECOVERY.DLL");
                dependencyDllFileNames.Add("NSI.DLL");
                dependencyDllFileNames.Add("NTASN1.DLL");
                dependencyDllFileNames.Add("NTDSAPI.DLL");
                dependencyDllFileNames.Add("NTSHRUI.DLL");
                dependencyDllFileNames.Add("OCCACHE.DLL");
                dependencyDllFileNames.Add("OLE32.DLL");
                dependencyDllFileNames.Add("OLEACC.DLL");
                dependencyDllFileNames.Add("OLEAUT32.DLL");
                dependencyDllFileNames.Add("OLEDLG.DLL");
                dependencyDllFileNames.Add("OMADMAPI.DLL");
                dependencyDllFileNames.Add("ONEX.DLL");
                dependencyDllFileNames.Add("POLICYMANAGER.DLL");
                dependencyDllFileNames.Add("POWRPROF.DLL");
                dependencyDllFileNames.Add("PRINTUI.DLL");
                dependencyDllFileNames.Add("PROFAPI.DLL");
                dependencyDllFileNames.Add("PROPSYS.DLL");
                dependencyDllFileNames.Add("PUIAPI.DLL");
                dependencyDllFileNames.Add("RASAPI32.DLL");
                dependencyDllFileNames.Add("RASMAN.DLL");
                dependencyDllFileNames.Add("REGAPI.DLL");
                dependencyDllFileNames.Add("RMCLIENT.DLL");
                dependencyDllFileNames.Add("RTUTILS.DLL");
                dependencyDllFileNames.Add("SAMCLI.DLL");
                dependencyDllFileNames.Add("SAMLIB.DLL");
                dependencyDllFileNames.Add("SCECLI.DLL");
                dependencyDllFileNames.Add("SECUR32.DLL");
                dependencyDllFileNames.Add("SETUPAPI.DLL");
                dependencyDllFileNames.Add("SHDOCVW.DLL");
                dependencyDllFileNames.Add("SHELL32.DLL");
                dependencyDllFileNames.Add("SLC.DLL");
                dependencyDllFileNames.Add("SPFILEQ.DLL");
                dependencyDllFileNames.Add("SPINF.DLL");
                dependencyDllFileNames.Add("SPPC.DLL");
                dependencyDllFileNames.Add("SRPAPI.DLL");
                dependencyDllFileNames.Add("SRVCLI.DLL");
                dependencyDllFileNames.Add("SSPICLI.DLL");
                dependencyDllFileNames.Add("TBS.DLL");
                dependencyDllFileNames.Add("TEXTINPUTFRAMEWORK.DLL");
                dependencyDllFileNames.Add("TEXTSHAPING.DLL");
                dependencyDllFileNames.Add("TOKENBINDING.DLL");
                dependencyDllFileNames.Add("TPMCOREPROVISIONING.DLL");
                dependencyDllFileNames.Add("TWINAPI.APPCORE.DLL");
                dependencyDllFileNames.Add("TWINAPI.DLL");
                dependencyDllFileNames.Add("UIAUTOMATIONCORE.DLL");
                dependencyDllFileNames.Add("UMPDC.DLL");
                dependencyDllFileNames.Add("URLMON.DLL");
                dependencyDllFileNames.Add("USER32.DLL");
                dependencyDllFileNames.Add("USERDATATYPEHELPERUTIL.DLL");
                dependencyDllFileNames.Add("USERENV.DLL");
                dependencyDllFileNames.Add("UXTHEME.DLL");
                dependencyDllFileNames.Add("VAULTCLI.DLL");
                dependencyDllFileNames.Add("VERSION.DLL");
                dependencyDllFileNames.Add("VIRTDISK.DLL");
                dependencyDllFileNames.Add("W32TOPL.DLL");
                dependencyDllFileNames.Add("WEBAUTHN.DLL");
                dependencyDllFileNames.Add("WEBIO.DLL");
                dependencyDllFileNames.Add("WEBSERVICES.DLL");
                dependencyDllFileNames.Add("WEBSOCKET.DLL");
                dependencyDllFileNames.Add("WER.DLL");
                dependencyDllFileNames.Add("WEVTAPI.DLL");
                dependencyDllFileNames.Add("WFDSCONMGR.DLL");
                dependencyDllFileNames.Add("WIN32U.DLL");
                dependencyDllFileNames.Add("WINBRAND.DLL");
                dependencyDllFileNames.Add("WINDOWSCODECS.DLL");
                dependencyDllFileNames.Add("WINDOWSPERFORMANCERECORDERCONTROL.DLL");
                dependencyDllFileNames.Add("WINHTTP.DLL");
                dependencyDllFileNames.Add("WININET.DLL");
                dependencyDllFileNames.Add("WINIPCFILE.DLL");
                dependencyDllFileNames.Add("WINMM.DLL");
                dependencyDllFileNames.Add("WINMMBASE.DLL");
                dependencyDllFileNames.Add("WINMSIPC.DLL");
                dependencyDllFileNames.Add("WINNSI.DLL");
                dependencyDllFileNames.Add("WINSPOOL.DRV");
                dependencyDllFileNames.Add("WINSTA.DLL");
                dependencyDllFileNames.Add("WINTRUST.DLL");
                dependencyDllFileNames.Add("WKSCLI.DLL");
                dependencyDllFileNames.Add("WLANAPI.DLL");
                dependencyDllFileNames.Add("WLDAP32.DLL");
                dependencyDllFileNames.Add("WLDP.DLL");
                dependencyDllFileNames.Add("WMICLNT.DLL");
                dependencyDllFileNames.Add("WPAXHOLDER.DLL");
                dependencyDllFileNames.Add("WTSAPI32.DLL");
                dependencyDllFileNames.Add("WUCEFFECTS.DLL");
                dependencyDllFileNames.Add("XMLLITE.DLL");
                dependencyDllFileNames.Add("COMCTL32.DLL");
                dependencyDllFileNames.Add("COMCTL32.DLL");
                dependencyDllFileNames.Add("GDIPLUS.DLL");
            }
            else // 32bit
            {
                dependencyDllFileNames.Add("SHCORE.DLL");
                dependencyDllFileNames.Add("SHLWAPI.DLL");
                dependencyDllFileNames.Add("IEFRAME.DLL");
                dependencyDllFileNames.Add("ADVAPI32.DLL");
                dependencyDllFileNames.Add("COMBASE.DLL");
                dependencyDllFileNames.Add("IPHLPAPI.DLL");
                dependencyDllFileNames.Add("KERNEL32.DLL");
                dependencyDllFileNames.Add("KERNELBASE.DLL");
                dependencyDllFileNames.Add("MSVCRT.DLL");
                dependencyDllFileNames.Add("NTDLL.DLL");
                dependencyDllFileNames.Add("RPCRT4.DLL");
                dependencyDllFileNames.Add("SECHOST.DLL");
                dependencyDllFileNames.Add("WS2_32.DLL");
                dependencyDllFileNames.Add("WINDIVERT.DLL");
                dependencyDllFileNames.Add("ACLUI.DLL");
                dependencyDllFileNames.Add("ACTIVEDS.DLL");
                dependencyDllFileNames.Add("ADSLDPC.DLL");
                dependencyDllFileNames.Add("ADVPACK.DLL");
                dependencyDllFileNames.Add("AEPIC.DLL");
                dependencyDllFileNames.Add("APPHELP.DLL");
                dependencyDllFileNames.Add("AUTHZ.DLL");
                dependencyDllFileNames.Add("BCD.DLL");
                dependencyDllFileNames.Add("BCP47LANGS.DLL");
                dependencyDllFileNames.Add("BCP47MRM.DLL");
                dependencyDllFileNames.Add("BCRYPT.DLL");
                dependencyDllFileNames.Add("BCRYPTPRIMITIVES.DLL");
                dependencyDllFileNames.Add("BROWCLI.DLL");
                dependencyDllFileNames.Add("CABINET.DLL");
                dependencyDllFileNames.Add("CERTCA.DLL");
                dependencyDllFileNames.Add("CERTENROLL.DLL");
                dependencyDllFileNames.Add("CFGMGR32.DLL");
                dependencyDllFileNames.Add("CHARTV.DLL");
                dependencyDllFileNames.Add("CLDAPI.DLL");
                dependencyDllFileNames.Add("COMDLG32.DLL");
                dependencyDllFileNames.Add("COML2.DLL");
                dependencyDllFileNames.Add("CONTACTACTIVATION.DLL");
                dependencyDllFileNames.Add("COREMESSAGING.DLL");
                dependencyDllFileNames.Add("COREUICOMPONENTS.DLL");
                dependencyDllFileNames.Add("CREDUI.DLL");
                dependencyDllFileNames.Add("CRYPT32.DLL");
                dependencyDllFileNames.Add("CRYPTBASE.DLL");
                dependencyDllFileNames.Add("CRYPTNET.DLL");
                dependencyDllFileNames.Add("CRYPTNGC.DLL");
                dependencyDllFileNames.Add("CRYPTSP.DLL");
                dependencyDllFileNames.Add("CRYPTTPMEKSVC.DLL");
                dependencyDllFileNames.Add("CRYPTUI.DLL");
                dependencyDllFileNames.Add("CRYPTXML.DLL");
                dependencyDllFileNames.Add("CSCAPI.DLL");
                dependencyDllFileNames.Add("D2D1.DLL");
                dependencyDllFileNames.Add("D3D11.DLL");
                dependencyDllFileNames.Add("D3D11ON12.DLL");
                dependencyDllFileNames.Add("D3D12.DLL");
                dependencyDllFileNames.Add("D3DSCACHE.DLL");
                dependencyDllFileNames.Add("DAVHLPR.DLL");
                dependencyDllFileNames.Add("DBGCORE.DLL");
                dependencyDllFileNames.Add("DBGENG.DLL");
                dependencyDllFileNames.Add("DBGHELP.DLL");
                dependencyDllFileNames.Add("DBGMODEL.DLL");
                dependencyDllFileNames.Add("DCOMP.DLL");
                dependencyDllFileNames.Add("DEVMGR.DLL");
                dependencyDllFileNames.Add("DEVOBJ.DLL");
                dependencyDllFileNames.Add("DEVRTL.DLL");
                dependencyDllFileNames.Add("DFSCLI.DLL");
                dependencyDllFileNames.Add("DHCPCSVC.DLL");
                dependencyDllFileNames.Add("DHCPCSVC6.DLL");
                dependencyDllFileNames.Add("DMCMNUTILS.DLL");
                dependencyDllFileNames.Add("DMPUSHPROXY.DLL");
                dependencyDllFileNames.Add("DNSAPI.DLL");
                dependencyDllFileNames.Add("DPAPI.DLL");
                dependencyDllFileNames.Add("DRVSETUP.DLL");
                dependencyDllFileNames.Add("DRVSTORE.DLL");
                dependencyDllFileNames.Add("DSCLIENT.DLL");
                dependencyDllFileNames.Add("DSPARSE.DLL");
                dependencyDllFileNames.Add("DSREG.DLL");
                dependencyDllFileNames.Add("DSROLE.DLL");
                dependencyDllFileNames.Add("DUI70.DLL");
                dependencyDllFileNames.Add("DUSER.DLL");
                dependencyDllFileNames.Add("DWMAPI.DLL");
                dependencyDllFileNames.Add("DWRITE.DLL");
                dependencyDllFileNames.Add("DXGI.DLL");
                dependencyDllFileNames.Add("DXILCONV.DLL");
                dependencyDllFileNames.Add("EAPPCFG.DLL");
                dependencyDllFileNames.Add("EAPPPRXY.DLL");
                dependencyDllFileNames.Add("EDPAUDITAPI.DLL");
                dependencyDllFileNames.Add("EDPUTIL.DLL");
                dependencyDllFileNames.Add("EFSADU.DLL");
                dependencyDllFileNames.Add("EFSUTIL.DLL");
                dependencyDllFileNames.Add("EFSWRT.DLL");
                dependencyDllFileNames.Add("ELSCORE.DLL");
                dependencyDllFileNames.Add("ESENT.DLL");
                dependencyDllFileNames.Add("FECLIENT.DLL");
                dependencyDllFileNames.Add("FIREWALLAPI.DLL");
                dependencyDllFileNames.Add("FLTLIB.DLL");
                dependencyDllFileNames.Add("FMS.DLL");
                dependencyDllFileNames.Add("FVEAPI.DLL");
                dependencyDllFileNames.Add("FVECERTS.DLL");
                dependencyDllFileNames.Add("FWBASE.DLL");
                dependencyDllFileNames.Add("FWPOLICYIOMGR.DLL");
                dependencyDllFileNames.Add("GDI32.DLL");
                dependencyDllFileNames.Add("HID.DLL");
                dependencyDllFileNames.Add("HTTPAPI.DLL");
                dependencyDllFileNames.Add("ICU.DLL");
                dependencyDllFileNames.Add("IEADVPACK.DLL");
                dependencyDllFileNames.Add("IEAPFLTR.DLL");
                dependencyDllFileNames.Add("IERTUTIL.DLL");
                dependencyDllFileNames.Add("IEUI.DLL");
                dependencyDllFileNames.Add("IMAGEHLP.DLL");
                dependencyDllFileNames.Add("IMGUTIL.DLL");
                dependencyDllFileNames.Add("IMM32.DLL");
                dependencyDllFileNames.Add("INETCOMM.DLL");
                dependencyDllFileNames.Add("IRI.DLL");
                dependencyDllFileNames.Add("LINKINFO.DLL");
                dependencyDllFileNames.Add("LOGONCLI.DLL");
                dependencyDllFileNames.Add("MDMREGISTRATION.DLL");
                dependencyDllFileNames.Add("MFC42U.DLL");
                dependencyDllFileNames.Add("MI.DLL");
                dependencyDllFileNames.Add("MIUTILS.DLL");
                dependencyDllFileNames.Add("MLANG.DLL");
                dependencyDllFileNames.Add("MMDEVAPI.DLL");
                dependencyDllFileNames.Add("MPR.DLL");
                dependencyDllFileNames.Add("MPRMSG.DLL");
                dependencyDllFileNames.Add("MRMCORER.DLL");
                dependencyDllFileNames.Add("MSASN1.DLL");
                dependencyDllFileNames.Add("MSCTF.DLL");
                dependencyDllFileNames.Add("MSFEEDS.DLL");
                dependencyDllFileNames.Add("MSHTML.DLL");
                dependencyDllFileNames.Add("MSI.DLL");
                dependencyDllFileNames.Add("MSILTCFG.DLL");
                dependencyDllFileNames.Add("MSIMG32.DLL");
                dependencyDllFileNames.Add("MSISO.DLL");
                dependencyDllFileNames.Add("MSLS31.DLL");
                dependencyDllFileNames.Add("MSOERT2.DLL");
                dependencyDllFileNames.Add("MSVCP110_WIN.DLL");
                dependencyDllFileNames.Add("MSVCP_WIN.DLL");
                dependencyDllFileNames.Add("NCRYPT.DLL");
                dependencyDllFileNames.Add("NETAPI32.DLL");
                dependencyDllFileNames.Add("NETUTILS.DLL");
                dependencyDllFileNames.Add("NEWDEV.DLL");
                dependencyDllFileNames.Add("NSI.DLL");
                dependencyDllFileNames.Add("NTASN1.DLL");
                dependencyDllFileNames.Add("NTDSAPI.DLL");
                dependencyDllFileNames.Add("NTSHRUI.DLL");
                dependencyDllFileNames.Add("OCCACHE.DLL");
                dependencyDllFileNames.Add("OLE32.DLL");
                dependencyDllFileNames.Add("OLEACC.DLL");
                dependencyDllFileNames.Add("OLEAUT32.DLL");
                dependencyDllFileNames.Add("OLEDLG.DLL");
                dependencyDllFileNames.Add("OMADMAPI.DLL");
                dependencyDllFileNames.Add("ONEX.DLL");
                dependencyDllFileNames.Add("POLICYMANAGER.DLL");
                dependencyDllFileNames.Add("POWRPROF.DLL");
                dependencyDllFileNames.Add("PRINTUI.DLL");
                dependencyDllFileNames.Add("PROFAPI.DLL");
                dependencyDllFileNames.Add("PROPSYS.DLL");
                dependencyDllFileNames.Add("PUIAPI.DLL");
                dependencyDllFileNames.Add("RASAPI32.DLL");
                dependencyDllFileNames.Add("RASMAN.DLL");
                dependencyDllFileNames.Add("REGAPI.DLL");
                dependencyDllFileNames.Add("RMCLIENT.DLL");
                dependencyDllFileNames.Add("RTUTILS.DLL");
                dependencyDllFileNames.Add("SAMCLI.DLL");
                dependencyDllFileNames.Add("SAMLIB.DLL");
                dependencyDllFileNames.Add("SCECLI.DLL");
                dependencyDllFileNames.Add("SECUR32.DLL");
                dependencyDllFileNames.Add("SETUPAPI.DLL");
                dependencyDllFileNames.Add("SHDOCVW.DLL");
                dependencyDllFileNames.Add("SHELL32.DLL");
                dependencyDllFileNames.Add("SLC.DLL");
                dependencyDllFileNames.Add("SPFILEQ.DLL");
                dependencyDllFileNames.Add("SPINF.DLL");
                dependencyDllFileNames.Add("SPPC.DLL");
                dependencyDllFileNames.Add("SRPAPI.DLL");
                dependencyDllFileNames.Add("SRVCLI.DLL");
                dependencyDllFileNames.Add("SSPICLI.DLL");
                dependencyDllFileNames.Add("TBS.DLL");
                dependencyDllFileNames.Add("TEXTINPUTFRAMEWORK.DLL");
                dependencyDllFileNames.Add("TEXTSHAPING.DLL");
                dependencyDllFileNames.Add("TOKENBINDING.DLL");
                dependencyDllFileNames.Add("TPMCOREPROVISIONING.DLL");
                dependencyDllFileNames.Add("TWINAPI.APPCORE.DLL");
                dependencyDllFileNames.Add("TWINAPI.DLL");
                dependencyDllFileNames.Add("UIAUTOMATIONCORE.DLL");
                dependencyDllFileNames.Add("UMPDC.DLL");
                dependencyDllFileNames.Add("URLMON.DLL");
                dependencyDllFileNames.Add("USER32.DLL");
                dependencyDllFileNames.Add("USERDATATYPEHELPERUTIL.DLL");
                dependencyDllFileNames.Add("USERENV.DLL");
                dependencyDllFileNames.Add("UXTHEME.DLL");
                dependencyDllFileNames.Add("VAULTCLI.DLL");
                dependencyDllFileNames.Add("VERSION.DLL");
                dependencyDllFileNames.Add("VIRTDISK.DLL");
                dependencyDllFileNames.Add("W32TOPL.DLL");
                dependencyDllFileNames.Add("WEBAUTHN.DLL");
                dependencyDllFileNames.Add("WEBIO.DLL");
                dependencyDllFileNames.Add("WEBSERVICES.DLL");
                dependencyDllFileNames.Add("WEBSOCKET.DLL");
                dependencyDllFileNames.Add("WER.DLL");
                dependencyDllFileNames.Add("WEVTAPI.DLL");
                dependencyDllFileNames.Add("WIN32U.DLL");
                dependencyDllFileNames.Add("WINBRAND.DLL");
                dependencyDllFileNames.Add("WINDOWSCODECS.DLL");
                dependencyDllFileNames.Add("WINDOWSPERFORMANCERECORDERCONTROL.DLL");
                dependencyDllFileNames.Add("WINHTTP.DLL");
                dependencyDllFileNames.Add("WININET.DLL");
                dependencyDllFileNames.Add("WINMM.DLL");
                dependencyDllFileNames.Add("WINMMBASE.DLL");
                dependencyDllFileNames.Add("WINNSI.DLL");
                dependencyDllFileNames.Add("WINSPOOL.DRV");
                dependencyDllFileNames.Add("WINSTA.DLL");
                dependencyDllFileNames.Add("WINTRUST.DLL");
                dependencyDllFileNames.Add("WKSCLI.DLL");
                dependencyDllFileNames.Add("WLANAPI.DLL");
                dependencyDllFileNames.Add("WLDAP32.DLL");
                dependencyDllFileNames.Add("WLDP.DLL");
                dependencyDllFileNames.Add("WMICLNT.DLL");
                dependencyDllFileNames.Add("WTSAPI32.DLL");
                dependencyDllFileNames.Add("WUCEFFECTS.DLL");
                dependencyDllFileNames.Add("XMLLITE.DLL");
                dependencyDllFileNames.Add("COMCTL32.DLL");
                dependencyDllFileNames.Add("GDIPLUS.DLL");
            }

            // PATH is read once and split on the platform path separator, ';' on Windows. The same
            // array is then reused for every DLL lookup instead of being parsed again for each
            // name.
            var pathVariable = Environment.GetEnvironmentVariable("PATH");
            var envPaths = pathVariable.Split(new char[] { Path.PathSeparator });
            foreach (var fileName in dependencyDllFileNames.AsEnumerable())
            {
                // Only a null result, meaning not found in any searched location, produces a line.
                // Example: KERNEL32.DLL is normally present in the system directory, so it is
                // found and writes nothing.
                if ( GetNativeDllPath(fileName, envPaths) == null )
                {
                    sb.AppendLine(fileName + " is not exists...");
                }
            }

            return sb.ToString();
        }
  
        /// <summary>
        /// Searches for a DLL file by name in a fixed order and returns the first full or relative
        /// path that exists, or null if none does. The order is the current working directory, the
        /// system directory, the Windows directory, then each PATH entry in sequence. This only
        /// checks that a file exists; it does not load the DLL or inspect its architecture.
        /// </summary>
        private static string GetNativeDllPath(string dllName, string[] envPaths)
        {
            // 1. 현재 디렉토리에서 검색
            string workingDirDllPath = dllName;
            // A bare file name makes File.Exists resolve against the process's current working
            // directory. On a hit, the relative name itself is returned, not a full path.
            if (File.Exists(workingDirDllPath))
            {
                return workingDirDllPath;
            }

            // 2. System 디렉토리에서 검색 (System32)
            string systemDirDllPath = Path.Combine(Environment.SystemDirectory, dllName);
            // The system directory is checked before the Windows directory. A DLL present in both
            // is therefore reported from the system directory.
            if (File.Exists(systemDirDllPath))
            {
                return systemDirDllPath;
            }

            // 3. Windows 디렉토리에서 검색 (Windows)
            string windowsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Guards against an unavailable folder value before it is combined into a path, so the
            // search simply moves on to PATH.
            if (windowsDirectory != null)
            {
                var windowsDirDllPath = Path.Combine(windowsDirectory, dllName);
                if (File.Exists(windowsDirDllPath))
                {
                    return windowsDirDllPath;
                }
            }

            // 4. PATH 환경 변수에 있는 디렉토리에서 검색
            if (envPaths != null)
            {
                string pathFilePath = null;
                foreach (var envPath in envPaths)
                {
                    // Empty entries come from separators with nothing between them. For example,
                    // "C:\a;;C:\b" splits into "C:\a", an empty string and "C:\b".
                    if (string.IsNullOrEmpty(envPath))
                    {
                        continue;
                    }

                    // PATH entries can contain variables such as %SystemRoot%. They are expanded
                    // so the combined path points at a real folder rather than a literal
                    // percent-sign string.
                    var fullPath = Environment.ExpandEnvironmentVariables(envPath);
                    if (string.IsNullOrEmpty(fullPath))
                    {
                        continue;
                    }

                    var envPathFileName = Path.Combine(fullPath, dllName);
                    if (File.Exists(envPathFileName))
                    {
                        pathFilePath = envPathFileName;
                        // Stopping at the first hit means earlier PATH entries take precedence
                        // when the same DLL appears in several folders.
                        break; // 첫 번째로 발견된 위치를 사용
                    }
                }

                if(pathFilePath != null)
                {
                    return pathFilePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Always returns text, unlike GetFileIsLocking. A null process list writes a failure line,
        /// and an empty list writes only the heading. Separately, a "not exists" line is appended
        /// when the path is missing. A missing path can therefore show both the WhoIsLocking result
        /// and the "not exists" line.
        /// </summary>
        public static string GetWhoIsLokingFileLog(string filePath)
        {
            var stb = new StringBuilder();

            // Null from the tracker is treated as "the lookup itself failed", which is different
            // from an empty list meaning "nobody holds the file".
            var procList = UnicornWinFileApi.FileTracker.WhoIsLocking(filePath);
            if (procList == null)
            {
                stb.AppendLine(filePath + " : Fail WhoIsLocking...");
            }
            else
            {
                stb.AppendLine(filePath + " : WhoIsLocking");
                foreach (var proc in procList)
                {
                    try
                    {
                        // Each process name is read inside its own try block, so one process that
                        // cannot be queried yields a placeholder line and the rest are still
                        // listed.
                        stb.AppendLine("- " + proc.ProcessName);
                    }
                    catch (Exception)
                    {
                        stb.AppendLine("- Fail ProcessName");
                    }
                }
            }

            // The existence check runs after the locking query and does not depend on it, so its
            // line always comes last.
            if (!File.Exists(filePath))
            {
                stb.AppendLine("- not exists");
            }

            return stb.ToString();
        }

        /// <summary>
        /// Returns true and fills log only when at least one process holds the file. A failed
        /// lookup (null) and an empty list both return false and leave log empty. The caller
        /// therefore cannot tell "lookup failed" apart from "not locked" using this method alone.
        /// </summary>
        public static bool GetFileIsLocking(string filePath, out string log)
        {
            log = string.Empty;
            var procList = UnicornWinFileApi.FileTracker.WhoIsLocking(filePath);
            // log was already set to empty above, so the out parameter is assigned on every return
            // path.
            if (procList == null)
            {
                return false;
            }
            else if(procList.Count < 1)
            {
                return false;
            }
            else
            {
                StringBuilder stb = new StringBuilder();
                stb.AppendLine(filePath + " is locked");

                foreach (var proc in procList)
                {
                    // A process that has exited meanwhile throws on ProcessName.
                    try
                    {
                        stb.AppendLine("- " + proc.ProcessName);
                    }
                    catch (Exception)
                    {
                        stb.AppendLine("- Fail ProcessName");
                    }
                }

                // The text starts with the "is locked" line, followed by one line per process in
                // the order the tracker returned them.
                log = stb.ToString();
                return true;
            }
        }

        /// <summary>
        /// Collects version, OS, directory, CPU and registered path details into one block. Both
        /// the base directory and the working directory are written because they can differ. The
        /// bare file names used by the other checks in this class resolve against the working
        /// directory. The KB line is added only when the version API reports Windows 7.
        /// </summary>
        public static string GetSystemInfoLog()
        {
            var stb = new StringBuilder();
            stb.AppendLine("- System Information");
            stb.AppendLine("App Version : " + UnicornWinVersionApi.GetAppVersion());
            stb.AppendLine("OS Product Name : " + UnicornWinRegistryApi.OsInfo.GetOsProductName());
            stb.AppendLine("OS Version : " + UnicornWinVersionApi.GetOsVersion());
            stb.AppendLine("OS Platform : " + UnicornWinVersionApi.GetPlatformVersion());
            stb.AppendLine("App Platform : " + UnicornWinVersionApi.GetAppPlatformVersion());
            // AppDomain.CurrentDomain.BaseDirectory is the folder the assemblies were loaded from.
            // Directory.GetCurrentDirectory on the next line can be different, for example when
            // the program is started from another folder.
            stb.AppendLine("Current directory : " + AppDomain.CurrentDomain.BaseDirectory);
            stb.AppendLine("Working directory : " + Directory.GetCurrentDirectory());
            stb.AppendLine("CPU Product : " + UnicornWinHardwareApi.GetCpuProductName());
            stb.AppendLine("App Path : ");
            stb.AppendLine(UnicornWinRegistryApi.UnicornInfo.GetUnicronAppPathInfo());
            stb.AppendLine("Service Path : ");
            stb.AppendLine(UnicornWinRegistryApi.UnicornInfo.GetUnicronServicePath());

            // On any other OS the KB3033929 check is skipped entirely, and no line about it
            // appears.
            if(UnicornWinVersionApi.IsWin7())
            {
                stb.AppendLine("Win7 : " + GetKB3033929Log());
            }

            return stb.ToString();
        }

        /// <summary>
        /// Turns the result of the version API's installed-update check into one of two fixed
        /// sentences.
        /// </summary>
        public static string GetKB3033929Log()
        {
            if(UnicornWinVersionApi.IsKB3033929Installed())
            {
                return "KB3033929 is exists";
            }

            return "KB3033929 is not exists";
        }
    }
}
