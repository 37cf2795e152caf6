/*
 * Builds plain-text diagnostic reports about the installed program and the machine it runs on.
 * Each public method gathers its facts, writes them line by line into its own local StringBuilder,
 * and returns the text. The reports cover the versions of the shipped binaries, WMI display
 * hardware data, a dump file that is read once and then deleted, whether a fixed list of system
 * libraries can be found, which processes hold a file open, and general system facts. The methods
 * share no state; AppCenterProperty is the only static data, and none of them reads it. File
 * checks use bare file names, so their results depend on the process's current directory.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

#endregion

namespace UnicornWinUtil
{
    /// <summary>
    /// Static helpers. Each report is built in a local StringBuilder, so separate calls never mix
    /// their output.
    /// </summary>
    public static class UnicornAppCenterApi
    {
        /// <summary>
        /// Mutable static dictionary, preset with the single pair "process" → "application". The
        /// public setter lets callers swap the whole dictionary, and nothing in this class reads
        /// it.
        /// </summary>
        public static Dictionary<string, string> AppCenterProperty { get; set; } =
            new Dictionary<string, string>
                {
                    { "process", "application" },
                };

        #region Public Methods and Operators

        /// <summary>
        /// Writes a header that includes the platform version. Then it writes one line per shipped
        /// file, giving either its FileVersion or a "not exists" note, and finally the privilege
        /// text for the service executable. Bare names resolve against the current working
        /// directory, not the application's base directory. If the process was started from another
        /// folder, every file can be reported missing even when it is installed.
        /// </summary>
        public static string GetFileConfigurationLog()
        {
            StringBuilder stb = new StringBuilder();
            stb.AppendLine("- File Configuration : " + UnicornWinVersionApi.GetPlatformVersion());
            // The lambda captures stb, so each check appends to the same builder, in the order the
            // checks are called.
            Action<string> check = (fileName) =>
                {
                    if (File.Exists(fileName))
                    {
                        // FileVersion is null for a file with no version resource. Concatenating
                        // null gives an empty string, so such a file shows as "name : " with
                        // nothing after it.
                        stb.AppendLine(fileName + " : " + FileVersionInfo.GetVersionInfo(fileName).FileVersion);
                    }
                    else { stb.AppendLine(fileName + " is not exists"); }
                };

            // The order of these calls is the order of the lines in the report.
            check("unicorn-https-service.exe");
            check("UnicornHTTPS-core.dll");
            check("UnicornHttpsUpdater.exe");
            check("WinDivert.dll");
            check("WinDivert32.sys");
            check("WinDivert64.sys");
            // This line is appended whether or not the executable exists. What GetFilePrivilege
            // writes for a missing file is decided inside that method.
            stb.AppendLine(UnicornWinFileApi.Privilege.GetFilePrivilege("unicorn-https-service.exe"));

            return stb.ToString();
        }

        public static string GetIncorrectVersionFileList()
        {
            var appVersion = UnicornWinVersionApi.GetAppVersion();
            var stb = new StringBuilder();
            stb.AppendLine(" App Version : " + appVersion);

            // The lambda sets this flag through its closure. The flag is read only after all three
            // checks have run, so one bad file is enough to return the whole list.
            bool isIncoreect = false;

            Action<string> check = (fileName) =>
            {
                if (File.Exists(fileName))
                {
                    var ver = FileVersionInfo.GetVersionInfo(fileName).FileVersion;
                    // A file that exists but has no version string is skipped entirely: it is
                    // neither listed nor flagged.
                    if (string.IsNullOrEmpty(ver))
                    {
                        return;
                    }

                    if (ver != appVersion)
                    {
                        stb.AppendLine(" " + fileName + " : " + ver);
                        isIncoreect = true;
                    }
                }
                else
                {
                    // A missing file is always listed and always sets the flag.
                    stb.AppendLine(" " + fileName + " : not exists...");
                    isIncoreect = true;
                }
            };

            check("unicorn-https-service.exe");
            check("UnicornHttpsUpdater.exe");
            check("UnicornHTTPS-core.dll");

            // The header is never returned on its own. Callers can treat an empty result as "all
            // versions consistent".
            if (isIncoreect) { return stb.ToString(); }

            return string.Empty;
        }

        /// <summary>
        /// Runs three WMI queries: video controllers, display controller configurations and desktop
        /// monitors. Each section starts with a header. For every instance it writes the named
        /// properties followed by a dashed separator, and each section ends with a blank line. A
        /// query that finds no instances yields just its header and the blank line. Only the
        /// property reads are guarded; an exception from running a query reaches the caller.
        /// </summary>
        public static string GetDisplayInfoLog()
        {
            var displayInfoStb = new StringBuilder();

            // Reading a property name that the WMI class does not define throws, and the catch
            // turns that into "key is NULL". A property that exists but holds null is different:
            // interpolation prints it as an empty value, giving "key : ".
            Action<System.Management.ManagementObject, string> showInfo = (row, key) =>
                {
                    try
                    {
                        displayInfoStb.AppendLine(
                            $"{key} : {row.Properties[key].Value}");
                    }
                    catch (Exception)
                    {
                        displayInfoStb.AppendLine($"{key} is NULL");
                    }
                };

            displayInfoStb.AppendLine("==> Win32_VideoController");
            // Get() runs the query when it is called. The foreach then casts each result to
            // ManagementObject.
            var searcher = new System.Management.ManagementObjectSearcher(
                "select * from Win32_VideoController");
            foreach (System.Management.ManagementObject row in searcher.Get())
            {
                showInfo(row, "Name");
                showInfo(row, "Description");

                showInfo(row, "CurrentBitsPerPixel");
                showInfo(row, "CurrentHorizontalResolution");
                showInfo(row, "CurrentVerticalResolution");
                // DriverDate is printed exactly as WMI returns it, which is its CIM datetime
                // string, not a converted date.
                showInfo(row, "DriverDate");
                showInfo(row, "DriverVersion");
                showInfo(row, "InstalledDisplayDrivers");
                showInfo(row, "VideoArchitecture");
                showInfo(row, "VideoMemoryType");
                showInfo(row, "VideoMode");
                showInfo(row, "VideoModeDescription");
                showInfo(row, "VideoProcessor");
                // The separator ends each instance's block, so several adapters appear as separate
                // groups.
                displayInfoStb.AppendLine("----------------------------");
            }

            displayInfoStb.AppendLine();
            // Sections are written in a fixed order: video controllers, then display
            // configurations, then monitors.
            displayInfoStb.AppendLine("==> Win32_DisplayControllerConfiguration");
            var searcher2 = new System.Management.ManagementObjectSearcher(
                "select * from Win32_DisplayControllerConfiguration");
            foreach (System.Management.ManagementObject row in searcher2.Get())
            {
                showInfo(row, "Name");
                showInfo(row, "Description");
                showInfo(row, "HorizontalResolution");
                showInfo(row, "VerticalResolution");
                showInfo(row, "VideoMode");
                showInfo(row, "BitsPerPixel");
                displayInfoStb.AppendLine("----------------------------");
            }

            displayInfoStb.AppendLine();
            displayInfoStb.AppendLine("==> Win32_DesktopMonitor");
            var searcher3 = new System.Management.ManagementObjectSearcher(
                "select * from Win32_DesktopMonitor");
            // Win32_DesktopMonitor can list several entries on a machine with more than one
            // display path. Each entry gets its own block.
            foreach (System.Management.ManagementObject row in searcher3.Get())
            {
                showInfo(row, "Name");
                showInfo(row, "Description");
                showInfo(row, "PNPDeviceID");
                showInfo(row, "MonitorManufacturer");
                showInfo(row, "MonitorType");
                displayInfoStb.AppendLine("----------------------------");
            }
            displayInfoStb.AppendLine();

            return displayInfoStb.ToString();
        }

        /// <summary>
        /// Returns the file's content as read by LogWriter.ReadFile, then deletes the file. This
        /// way a later call will not report the same dump again.
        /// </summary>
        public static string GetDumpFileLog(string filePath)
        {
            string rt = UnicornWinLogApi.LogWriter.ReadFile(filePath);
            // The existence check comes after the read. The content is already captured before any
            // deletion is tried.
            if (File.Exists(filePath))
            {
                try
                {
                    // Deleting before reading would lose the content. That is why ReadFile runs
                    // first.
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    // A failed delete, for example because another process holds the file, is
                    // logged and not rethrown. The caller still receives the content that was
                    // read.
                    UnicornWinLogApi.LogWriter.Write(e, "Delete File : " + filePath);
                }
            }
            return rt;
        }

        /// <summary>
        /// Checks that each named system library can be found by the search in
        /// GetNativeDllPath. Only the missing ones are listed, so a healthy system yields
        /// just the header line.
        /// </summary>
        public static string GetUnicornHttpsCoreDllDepDllLog()
        {
            var log = new StringBuilder();
            log.AppendLine("- UnicornHTTPS-core.dll dependency");

            var nativeDlls = new List<string>();

            // The list is chosen by the bitness of the operating system, not of the process. The
            // 32-bit list lacks several entries that the 64-bit one has, such as CHAKRA.DLL,
            // EDGEISO.DLL, ICUIN.DLL and WPAXHOLDER.DLL. For a 32-bit process on 64-bit Windows,
            // WOW64 file system redirection sends the System32 lookup in GetNativeDllPath to
            // SysWOW64.
            if (Environment.Is64BitOperatingSystem)
            {
                nativeDlls.Add("SHCORE.DLL");
                nativeDlls.Add("SHLWAPI.DLL");
                nativeDlls.Add("IEFRAME.DLL");
                // WINDIVERT.DLL is looked up the same way as the system libraries. It counts as
                // found if it is in the current directory, a system folder or any PATH entry.
                nativeDlls.Add("WINDIVERT.DLL");
                nativeDlls.Add("ADVAPI32.DLL");
                nativeDlls.Add("COMBASE.DLL");
                nativeDlls.Add("IPHLPAPI.DLL");
                nativeDlls.Add("KERNEL32.DLL");
                nativeDlls.Add("KERNELBASE.DLL");
                nativeDlls.Add("MSVCRT.DLL");
                nativeDlls.Add("NTDLL.DLL");
                nativeDlls.Add("RPCRT4.DLL");
                nativeDlls.Add("SECHOST.DLL");
                nativeDlls.Add("WS2_32.DLL");
                nativeDlls.Add("ACLUI.DLL");
                nativeDlls.Add("ACTIVEDS.DLL");
                nativeDlls.Add("ADSLDPC.DLL");
                nativeDlls.Add("ADVPACK.DLL");
                nativeDlls.Add("AEPIC.DLL");
                nativeDlls.Add("APPHELP.DLL");
                nativeDlls.Add("AUTHZ.DLL");
                nativeDlls.Add("BCD.DLL");
                nativeDlls.Add("BCP47LANGS.DLL");
                nativeDlls.Add("BCP47MRM.DLL");
                nativeDlls.Add("BCRYPT.DLL");
                nativeDlls.Add("BCRYPTPRIMITIVES.DLL");
                nativeDlls.Add("BROWCLI.DLL");
                nativeDlls.Add("CABINET.DLL");
                nativeDlls.Add("CERTCA.DLL");
                nativeDlls.Add("CERTENROLL.DLL");
                nativeDlls.Add("CFGMGR32.DLL");
                nativeDlls.Add("CHAKRA.DLL");
                nativeDlls.Add("CHARTV.DLL");
                nativeDlls.Add("CLDAPI.DLL");
                nativeDlls.Add("COMDLG32.DLL");
                nativeDlls.Add("COML2.DLL");
                nativeDlls.Add("CONTACTACTIVATION.DLL");
                nativeDlls.Add("COREMESSAGING.DLL");
                nativeDlls.Add("COREUICOMPONENTS.DLL");
                nativeDlls.Add("CREDUI.DLL");
                nativeDlls.Add("CRYPT32.DLL");
                nativeDlls.Add("CRYPTBASE.DLL");
                nativeDlls.Add("CRYPTNET.DLL");
                nativeDlls.Add("CRYPTNGC.DLL");
                nativeDlls.Add("CRYPTSP.DLL");
                nativeDlls.Add("CRYPTTPMEKSVC.DLL");
                nativeDlls.Add("CRYPTUI.DLL");
                nativeDlls.Add("CRYPTXML.DLL");
                nativeDlls.Add("CSCAPI.DLL");
                nativeDlls.Add("D2D1.DLL");
                nativeDlls.Add("D3D11.DLL");
                nativeDlls.Add("D3D11ON12.DLL");
                nativeDlls.Add("D3D12.DLL");
                nativeDlls.Add("D3DSCACHE.DLL");
                nativeDlls.Add("DAVHLPR.DLL");
                nativeDlls.Add("DBGCORE.DLL");
                nativeDlls.Add("DBGENG.DLL");
                nativeDlls.Add("DBGHELP.DLL");
                nativeDlls.Add("DBGMODEL.DLL");
                nativeDlls.Add("DCOMP.DLL");
                nativeDlls.Add("DEVMGR.DLL");
                nativeDlls.Add("DEVOBJ.DLL");
                nativeDlls.Add("DEVRTL.DLL");
                nativeDlls.Add("DFSCLI.DLL");
                nativeDlls.Add("DHCPCSVC.DLL");
                nativeDlls.Add("DHCPCSVC6.DLL");
                nativeDlls.Add("DMCMNUTILS.DLL");
                nativeDlls.Add("DMENTERPRISEDIAGNOSTICS.DLL");
                nativeDlls.Add("DMPUSHPROXY.DLL");
                nativeDlls.Add("DNSAPI.DLL");
                nativeDlls.Add("DPAPI.DLL");
                nativeDlls.Add("DRVSETUP.DLL");
                nativeDlls.Add("DRVSTORE.DLL");
                nativeDlls.Add("DSCLIENT.DLL");
                nativeDlls.Add("DSPARSE.DLL");
                nativeDlls.Add("DSREG.DLL");
                nativeDlls.Add("DSROLE.DLL");
                nativeDlls.Add("DUI70.DLL");
                nativeDlls.Add("DUSER.DLL");
                nativeDlls.Add("DWMAPI.DLL");
                nativeDlls.Add("DWRITE.DLL");
                nativeDlls.Add("DXGI.DLL");
                nativeDlls.Add("DXILCONV.DLL");
                nativeDlls.Add("EAPPCFG.DLL");
                nativeDlls.Add("EAPPPRXY.DLL");
                nativeDlls.Add("EDGEISO.DLL");
                nativeDlls.Add("EDPAUDITAPI.DLL");
                nativeDlls.Add("EDPUTIL.DLL");
                nativeDlls.Add("EFSADU.DLL");
                nativeDlls.Add("EFSCORE.DLL");
                nativeDlls.Add("EFSUTIL.DLL");
                nativeDlls.Add("EFSWRT.DLL");
                nativeDlls.Add("ELSCORE.DLL");
                nativeDlls.Add("ESENT.DLL");
                nativeDlls.Add("FECLIENT.DLL");
                nativeDlls.Add("FIREWALLAPI.DLL");
                nativeDlls.Add("FLTLIB.DLL");
                nativeDlls.Add("FMS.DLL");
                nativeDlls.Add("FVEAPI.DLL");
                nativeDlls.Add("FVECERTS.DLL");
                nativeDlls.Add("FVESKYBACKUP.DLL");
                nativeDlls.Add("FWBASE.DLL");
                nativeDlls.Add("FWPOLICYIOMGR.DLL");
                nativeDlls.Add("GDI32.DLL");
                nativeDlls.Add("HID.DLL");
                nativeDlls.Add("HTTPAPI.DLL");
                nativeDlls.Add("ICU.DLL");
                nativeDlls.Add("ICUIN.DLL");
                nativeDlls.Add("ICUUC.DLL");
                nativeDlls.Add("IEADVPACK.DLL");
                nativeDlls.Add("IEAPFLTR.DLL");
                nativeDlls.Add("IERTUTIL.DLL");
                nativeDlls.Add("IEUI.DLL");
                nativeDlls.Add("IMAGEHLP.DLL");
                nativeDlls.Add("IMGUTIL.DLL");
                nativeDlls.Add("IMM32.DLL");
                nativeDlls.Add("INETCOMM.DLL");
                nativeDlls.Add("IRI.DLL");
                nativeDlls.Add("LINKINFO.DLL");
                nativeDlls.Add("LOGONCLI.DLL");
                nativeDlls.Add("MDMREGISTRATION.DLL");
                nativeDlls.Add("MFC42U.DLL");
                nativeDlls.Add("MI.DLL");
                nativeDlls.Add("MIUTILS.DLL");
                nativeDlls.Add("MLANG.DLL");
                nativeDlls.Add("MMDEVAPI.DLL");
                nativeDlls.Add("MPR.DLL");
                nativeDlls.Add("MPRMSG.DLL");
                nativeDlls.Add("MRMCORER.DLL");
                nativeDlls.Add("MSASN1.DLL");
                nativeDlls.Add("MSCTF.DLL");
                nativeDlls.Add("MSFEEDS.DLL");
                nativeDlls.Add("MSHTML.DLL");
                nativeDlls.Add("MSI.DLL");
                nativeDlls.Add("MSILTCFG.DLL");
                nativeDlls.Add("MSIMG32.DLL");
                nativeDlls.Add("MSISO.DLL");
                nativeDlls.Add("MSLS31.DLL");
                nativeDlls.Add("MSOERT2.DLL");
                nativeDlls.Add("MSVCP110_WIN.DLL");
                nativeDlls.Add("MSVCP_WIN.DLL");
                nativeDlls.Add("NCRYPT.DLL");
                nativeDlls.Add("NETAPI32.DLL");
                nativeDlls.Add("NETUTILS.DLL");
                nativeDlls.Add("NEWDEV.DLL");
                nativeDlls.Add("NGCRECOVERY.DLL");
                nativeDlls.Add("NSI.DLL");
                nativeDlls.Add("NTASN1.DLL");
                nativeDlls.Add("NTDSAPI.DLL");
                nativeDlls.Add("NTSHRUI.DLL");
                nativeDlls.Add("OCCACHE.DLL");
                nativeDlls.Add("OLE32.DLL");
                nativeDlls.Add("OLEACC.DLL");
                nativeDlls.Add("OLEAUT32.DLL");
                nativeDlls.Add("OLEDLG.DLL");
                nativeDlls.Add("OMADMAPI.DLL");
                nativeDlls.Add("ONEX.DLL");
                nativeDlls.Add("POLICYMANAGER.DLL");
                nativeDlls.Add("POWRPROF.DLL");
                nativeDlls.Add("PRINTUI.DLL");
                nativeDlls.Add("PROFAPI.DLL");
                nativeDlls.Add("PROPSYS.DLL");
                nativeDlls.Add("PUIAPI.DLL");
                nativeDlls.Add("RASAPI32.DLL");
                nativeDlls.Add("RASMAN.DLL");
                nativeDlls.Add("REGAPI.DLL");
                nativeDlls.Add("RMCLIENT.DLL");
                nativeDlls.Add("RTUTILS.DLL");
                nativeDlls.Add("SAMCLI.DLL");
                nativeDlls.Add("SAMLIB.DLL");
                nativeDlls.Add("SCECLI.DLL");
                nativeDlls.Add("SECUR32.DLL");
                nativeDlls.Add("SETUPAPI.DLL");
                nativeDlls.Add("SHDOCVW.DLL");
                nativeDlls.Add("SHELL32.DLL");
                nativeDlls.Add("SLC.DLL");
                nativeDlls.Add("SPFILEQ.DLL");
                nativeDlls.Add("SPINF.DLL");
                nativeDlls.Add("SPPC.DLL");
                nativeDlls.Add("SRPAPI.DLL");
                nativeDlls.Add("SRVCLI.DLL");
                nativeDlls.Add("SSPICLI.DLL");
                nativeDlls.Add("TBS.DLL");
                nativeDlls.Add("TEXTINPUTFRAMEWORK.DLL");
                nativeDlls.Add("TEXTSHAPING.DLL");
                nativeDlls.Add("TOKENBINDING.DLL");
                nativeDlls.Add("TPMCOREPROVISIONING.DLL");
                nativeDlls.Add("TWINAPI.APPCORE.DLL");
                nativeDlls.Add("TWINAPI.DLL");
                nativeDlls.Add("UIAUTOMATIONCORE.DLL");
                nativeDlls.Add("UMPDC.DLL");
                nativeDlls.Add("URLMON.DLL");
                nativeDlls.Add("USER32.DLL");
                nativeDlls.Add("USERDATATYPEHELPERUTIL.DLL");
                nativeDlls.Add("USERENV.DLL");
                nativeDlls.Add("UXTHEME.DLL");
                nativeDlls.Add("VAULTCLI.DLL");
                nativeDlls.Add("VERSION.DLL");
                nativeDlls.Add("VIRTDISK.DLL");
                nativeDlls.Add("W32TOPL.DLL");
                nativeDlls.Add("WEBAUTHN.DLL");
                nativeDlls.Add("WEBIO.DLL");
                nativeDlls.Add("WEBSERVICES.DLL");
                nativeDlls.Add("WEBSOCKET.DLL");
                nativeDlls.Add("WER.DLL");
                nativeDlls.Add("WEVTAPI.DLL");
                nativeDlls.Add("WFDSCONMGR.DLL");
                nativeDlls.Add("WIN32U.DLL");
                nativeDlls.Add("WINBRAND.DLL");
                nativeDlls.Add("WINDOWSCODECS.DLL");
                nativeDlls.Add("WINDOWSPERFORMANCERECORDERCONTROL.DLL");
                nativeDlls.Add("WINHTTP.DLL");
                nativeDlls.Add("WININET.DLL");
                nativeDlls.Add("WINIPCFILE.DLL");
                nativeDlls.Add("WINMM.DLL");
                nativeDlls.Add("WINMMBASE.DLL");
                nativeDlls.Add("WINMSIPC.DLL");
                nativeDlls.Add("WINNSI.DLL");
                // The extension is part of the name and is matched as written. WINSPOOL.DRV is
                // therefore checked as a .DRV file, not as a .DLL.
                nativeDlls.Add("WINSPOOL.DRV");
                nativeDlls.Add("WINSTA.DLL");
                nativeDlls.Add("WINTRUST.DLL");
                nativeDlls.Add("WKSCLI.DLL");
                nativeDlls.Add("WLANAPI.DLL");
                nativeDlls.Add("WLDAP32.DLL");
                nativeDlls.Add("WLDP.DLL");
                nativeDlls.Add("WMICLNT.DLL");
                nativeDlls.Add("WPAXHOLDER.DLL");
                nativeDlls.Add("WTSAPI32.DLL");
                nativeDlls.Add("WUCEFFECTS.DLL");
                nativeDlls.Add("XMLLITE.DLL");
                nativeDlls.Add("COMCTL32.DLL");
                nativeDlls.Add("COMCTL32.DLL");
                nativeDlls.Add("GDIPLUS.DLL");
            }
            else
            {
                nativeDlls.Add("SHCORE.DLL");
                nativeDlls.Add("SHLWAPI.DLL");
                nativeDlls.Add("IEFRAME.DLL");
                nativeDlls.Add("ADVAPI32.DLL");
                nativeDlls.Add("COMBASE.DLL");
                nativeDlls.Add("IPHLPAPI.DLL");
                nativeDlls.Add("KERNEL32.DLL");
                nativeDlls.Add("KERNELBASE.DLL");
                nativeDlls.Add("MSVCRT.DLL");
                nativeDlls.Add("NTDLL.DLL");
                nativeDlls.Add("RPCRT4.DLL");
                nativeDlls.Add("SECHOST.DLL");
                nativeDlls.Add("WS2_32.DLL");
                nativeDlls.Add("WINDIVERT.DLL");
                nativeDlls.Add("ACLUI.DLL");
                nativeDlls.Add("ACTIVEDS.DLL");
                nativeDlls.Add("ADSLDPC.DLL");
                nativeDlls.Add("ADVPACK.DLL");
                nativeDlls.Add("AEPIC.DLL");
                nativeDlls.Add("APPHELP.DLL");
                nativeDlls.Add("AUTHZ.DLL");
                nativeDlls.Add("BCD.DLL");
                nativeDlls.Add("BCP47LANGS.DLL");
                nativeDlls.Add("BCP47MRM.DLL");
                nativeDlls.Add("BCRYPT.DLL");
                nativeDlls.Add("BCRYPTPRIMITIVES.DLL");
                nativeDlls.Add("BROWCLI.DLL");
                nativeDlls.Add("CABINET.DLL");
                nativeDlls.Add("CERTCA.DLL");
                nativeDlls.Add("CERTENROLL.DLL");
                nativeDlls.Add("CFGMGR32.DLL");
                nativeDlls.Add("CHARTV.DLL");
                nativeDlls.Add("CLDAPI.DLL");
                nativeDlls.Add("COMDLG32.DLL");
                nativeDlls.Add("COML2.DLL");
                nativeDlls.Add("CONTACTACTIVATION.DLL");
                nativeDlls.Add("COREMESSAGING.DLL");
                nativeDlls.Add("COREUICOMPONENTS.DLL");
                nativeDlls.Add("CREDUI.DLL");
                nativeDlls.Add("CRYPT32.DLL");
                nativeDlls.Add("CRYPTBASE.DLL");
                nativeDlls.Add("CRYPTNET.DLL");
                nativeDlls.Add("CRYPTNGC.DLL");
                nativeDlls.Add("CRYPTSP.DLL");
                nativeDlls.Add("CRYPTTPMEKSVC.DLL");
                nativeDlls.Add("CRYPTUI.DLL");
                nativeDlls.Add("CRYPTXML.DLL");
                nativeDlls.Add("CSCAPI.DLL");
                nativeDlls.Add("D2D1.DLL");
                nativeDlls.Add("D3D11.DLL");
                nativeDlls.Add("D3D11ON12.DLL");
                nativeDlls.Add("D3D12.DLL");
                nativeDlls.Add("D3DSCACHE.DLL");
                nativeDlls.Add("DAVHLPR.DLL");
                nativeDlls.Add("DBGCORE.DLL");
                nativeDlls.Add("DBGENG.DLL");
                nativeDlls.Add("DBGHELP.DLL");
                nativeDlls.Add("DBGMODEL.DLL");
                nativeDlls.Add("DCOMP.DLL");
                nativeDlls.Add("DEVMGR.DLL");
                nativeDlls.Add("DEVOBJ.DLL");
                nativeDlls.Add("DEVRTL.DLL");
                nativeDlls.Add("DFSCLI.DLL");
                nativeDlls.Add("DHCPCSVC.DLL");
                nativeDlls.Add("DHCPCSVC6.DLL");
                nativeDlls.Add("DMCMNUTILS.DLL");
                nativeDlls.Add("DMPUSHPROXY.DLL");
                nativeDlls.Add("DNSAPI.DLL");
                nativeDlls.Add("DPAPI.DLL");
                nativeDlls.Add("DRVSETUP.DLL");
                nativeDlls.Add("DRVSTORE.DLL");
                nativeDlls.Add("DSCLIENT.DLL");
                nativeDlls.Add("DSPARSE.DLL");
                nativeDlls.Add("DSREG.DLL");
                nativeDlls.Add("DSROLE.DLL");
                nativeDlls.Add("DUI70.DLL");
                nativeDlls.Add("DUSER.DLL");
                nativeDlls.Add("DWMAPI.DLL");
                nativeDlls.Add("DWRITE.DLL");
                nativeDlls.Add("DXGI.DLL");
                nativeDlls.Add("DXILCONV.DLL");
                nativeDlls.Add("EAPPCFG.DLL");
                nativeDlls.Add("EAPPPRXY.DLL");
                nativeDlls.Add("EDPAUDITAPI.DLL");
                nativeDlls.Add("EDPUTIL.DLL");
                nativeDlls.Add("EFSADU.DLL");
                nativeDlls.Add("EFSUTIL.DLL");
                nativeDlls.Add("EFSWRT.DLL");
                nativeDlls.Add("ELSCORE.DLL");
                nativeDlls.Add("ESENT.DLL");
                nativeDlls.Add("FECLIENT.DLL");
                nativeDlls.Add("FIREWALLAPI.DLL");
                nativeDlls.Add("FLTLIB.DLL");
                nativeDlls.Add("FMS.DLL");
                nativeDlls.Add("FVEAPI.DLL");
                nativeDlls.Add("FVECERTS.DLL");
                nativeDlls.Add("FWBASE.DLL");
                nativeDlls.Add("FWPOLICYIOMGR.DLL");
                nativeDlls.Add("GDI32.DLL");
                nativeDlls.Add("HID.DLL");
                nativeDlls.Add("HTTPAPI.DLL");
                nativeDlls.Add("ICU.DLL");
                nativeDlls.Add("IEADVPACK.DLL");
                nativeDlls.Add("IEAPFLTR.DLL");
                nativeDlls.Add("IERTUTIL.DLL");
                nativeDlls.Add("IEUI.DLL");
                nativeDlls.Add("IMAGEHLP.DLL");
                nativeDlls.Add("IMGUTIL.DLL");
                nativeDlls.Add("IMM32.DLL");
                nativeDlls.Add("INETCOMM.DLL");
                nativeDlls.Add("IRI.DLL");
                nativeDlls.Add("LINKINFO.DLL");
                nativeDlls.Add("LOGONCLI.DLL");
                nativeDlls.Add("MDMREGISTRATION.DLL");
                nativeDlls.Add("MFC42U.DLL");
                nativeDlls.Add("MI.DLL");
                nativeDlls.Add("MIUTILS.DLL");
                nativeDlls.Add("MLANG.DLL");
                nativeDlls.Add("MMDEVAPI.DLL");
                nativeDlls.Add("MPR.DLL");
                nativeDlls.Add("MPRMSG.DLL");
                nativeDlls.Add("MRMCORER.DLL");
                nativeDlls.Add("MSASN1.DLL");
                nativeDlls.Add("MSCTF.DLL");
                nativeDlls.Add("MSFEEDS.DLL");
                nativeDlls.Add("MSHTML.DLL");
                nativeDlls.Add("MSI.DLL");
                nativeDlls.Add("MSILTCFG.DLL");
                nativeDlls.Add("MSIMG32.DLL");
                nativeDlls.Add("MSISO.DLL");
                nativeDlls.Add("MSLS31.DLL");
                nativeDlls.Add("MSOERT2.DLL");
                nativeDlls.Add("MSVCP110_WIN.DLL");
                nativeDlls.Add("MSVCP_WIN.DLL");
                nativeDlls.Add("NCRYPT.DLL");
                nativeDlls.Add("NETAPI32.DLL");
                nativeDlls.Add("NETUTILS.DLL");
                nativeDlls.Add("NEWDEV.DLL");
                nativeDlls.Add("NSI.DLL");
                nativeDlls.Add("NTASN1.DLL");
                nativeDlls.Add("NTDSAPI.DLL");
                nativeDlls.Add("NTSHRUI.DLL");
                nativeDlls.Add("OCCACHE.DLL");
                nativeDlls.Add("OLE32.DLL");
                nativeDlls.Add("OLEACC.DLL");
                nativeDlls.Add("OLEAUT32.DLL");
                nativeDlls.Add("OLEDLG.DLL");
                nativeDlls.Add("OMADMAPI.DLL");
                nativeDlls.Add("ONEX.DLL");
                nativeDlls.Add("POLICYMANAGER.DLL");
                nativeDlls.Add("POWRPROF.DLL");
                nativeDlls.Add("PRINTUI.DLL");
                nativeDlls.Add("PROFAPI.DLL");
                nativeDlls.Add("PROPSYS.DLL");
                nativeDlls.Add("PUIAPI.DLL");
                nativeDlls.Add("RASAPI32.DLL");
                nativeDlls.Add("RASMAN.DLL");
                nativeDlls.Add("REGAPI.DLL");
                nativeDlls.Add("RMCLIENT.DLL");
                nativeDlls.Add("RTUTILS.DLL");
                nativeDlls.Add("SAMCLI.DLL");
                nativeDlls.Add("SAMLIB.DLL");
                nativeDlls.Add("SCECLI.DLL");
                nativeDlls.Add("SECUR32.DLL");
                nativeDlls.Add("SETUPAPI.DLL");
                nativeDlls.Add("SHDOCVW.DLL");
                nativeDlls.Add("SHELL32.DLL");
                nativeDlls.Add("SLC.DLL");
                nativeDlls.Add("SPFILEQ.DLL");
                nativeDlls.Add("SPINF.DLL");
                nativeDlls.Add("SPPC.DLL");
                nativeDlls.Add("SRPAPI.DLL");
                nativeDlls.Add("SRVCLI.DLL");
                nativeDlls.Add("SSPICLI.DLL");
                nativeDlls.Add("TBS.DLL");
                nativeDlls.Add("TEXTINPUTFRAMEWORK.DLL");
                nativeDlls.Add("TEXTSHAPING.DLL");
                nativeDlls.Add("TOKENBINDING.DLL");
                nativeDlls.Add("TPMCOREPROVISIONING.DLL");
                nativeDlls.Add("TWINAPI.APPCORE.DLL");
                nativeDlls.Add("TWINAPI.DLL");
                nativeDlls.Add("UIAUTOMATIONCORE.DLL");
                nativeDlls.Add("UMPDC.DLL");
                nativeDlls.Add("URLMON.DLL");
                nativeDlls.Add("USER32.DLL");
                nativeDlls.Add("USERDATATYPEHELPERUTIL.DLL");
                nativeDlls.Add("USERENV.DLL");
                nativeDlls.Add("UXTHEME.DLL");
                nativeDlls.Add("VAULTCLI.DLL");
                nativeDlls.Add("VERSION.DLL");
                nativeDlls.Add("VIRTDISK.DLL");
                nativeDlls.Add("W32TOPL.DLL");
                nativeDlls.Add("WEBAUTHN.DLL");
                nativeDlls.Add("WEBIO.DLL");
                nativeDlls.Add("WEBSERVICES.DLL");
                nativeDlls.Add("WEBSOCKET.DLL");
                nativeDlls.Add("WER.DLL");
                nativeDlls.Add("WEVTAPI.DLL");
                nativeDlls.Add("WIN32U.DLL");
                nativeDlls.Add("WINBRAND.DLL");
                nativeDlls.Add("WINDOWSCODECS.DLL");
                nativeDlls.Add("WINDOWSPERFORMANCERECORDERCONTROL.DLL");
                nativeDlls.Add("WINHTTP.DLL");
                nativeDlls.Add("WININET.DLL");
                nativeDlls.Add("WINMM.DLL");
                nativeDlls.Add("WINMMBASE.DLL");
                nativeDlls.Add("WINNSI.DLL");
                nativeDlls.Add("WINSPOOL.DRV");
                nativeDlls.Add("WINSTA.DLL");
                nativeDlls.Add("WINTRUST.DLL");
                nativeDlls.Add("WKSCLI.DLL");
                nativeDlls.Add("WLANAPI.DLL");
                nativeDlls.Add("WLDAP32.DLL");
                nativeDlls.Add("WLDP.DLL");
                nativeDlls.Add("WMICLNT.DLL");
                nativeDlls.Add("WTSAPI32.DLL");
                nativeDlls.Add("WUCEFFECTS.DLL");
                nativeDlls.Add("XMLLITE.DLL");
                nativeDlls.Add("COMCTL32.DLL");
                nativeDlls.Add("GDIPLUS.DLL");
            }

            // PATH is read and split once, and the resulting array is reused for every name.
            // Calling Split on the raw value assumes PATH is set. A doubled or trailing separator
            // produces empty entries, which GetNativeDllPath skips.
            var envPaths = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator);

            foreach (var dllDesc in nativeDlls)
            {
                // Only a null result is logged. The path that was found is thrown away, because
                // the report lists only missing libraries.
                if (GetNativeDllPath(dllDesc, envPaths) == null)
                {
                    log.AppendLine(dllDesc + " is not exists...");
                }
            }

            return log.ToString();
        }

        /// <summary>
        /// Returns the first existing path for dllName, or null if there is none. It checks, in
        /// order: the name as given (which resolves against the current directory), the system
        /// directory, the Windows folder, then each PATH entry. Example: KERNEL32.DLL is not in the
        /// working folder, so the second check returns it from the system directory. The
        /// application's base directory is searched only when it is also the current directory.
        /// </summary>
        private static string GetNativeDllPath(string dllName, string[] envPaths)
        {
            // Check if it exists as a full or relative path.
            string fullPath = dllName;
            // A bare name passed to File.Exists is taken relative to the working directory, so a
            // copy placed next to the current directory wins over the system ones.
            if (File.Exists(fullPath))
            {
                return fullPath;
            }

            // Check the System32 folder.
            string system32 = Path.Combine(Environment.SystemDirectory, dllName);
            if (File.Exists(system32))
            {
                return system32;
            }

            // Check the Windows folder.
            string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // The Windows folder is probed after the system directory, so a library present in
            // both places is reported from the system directory.
            if (windowsFolder != null)
            {
                string winSys = Path.Combine(windowsFolder, dllName);
                if (File.Exists(winSys))
                {
                    return winSys;
                }
            }

            // Check environment paths.
            if (envPaths != null)
            {
                // Left null unless some entry holds the file. It therefore doubles as the "not
                // found on PATH" signal checked below.
                string foundPath = null;

                foreach (var envPath in envPaths)
                {
                    // Empty segments come from ";;" or a trailing separator. Skipping them avoids
                    // combining an empty directory with the name.
                    if (string.IsNullOrEmpty(envPath))
                    {
                        continue;
                    }

                    // PATH entries can contain %VAR% references, and expanding them here turns
                    // them into real folders. Variables that are not defined are left as written,
                    // and the probe then simply fails.
                    var expandedPath = Environment.ExpandEnvironmentVariables(envPath);
                    if (string.IsNullOrEmpty(expandedPath))
                    {
                        continue;
                    }

                    var path = Path.Combine(expandedPath, dllName);
                    if (File.Exists(path))
                    {
                        foundPath = path;
                        // Stopping at the first match means earlier PATH entries take precedence,
                        // the same ordering a PATH search follows.
                        break;
                    }
                }

                if (foundPath != null)
                {
                    return foundPath;
                }
            }

            // If we cannot find the DLL anywhere, return null.
            return null;
        }

        /// <summary>
        /// A null list from WhoIsLocking produces a failure line. Otherwise the method writes a
        /// header and one "- name" line per process; an empty list leaves just the header. The
        /// existence note is appended in every case, so a report can say the lookup worked and also
        /// that the file is absent.
        /// </summary>
        public static string GetWhoIsLokingFileLog(string filePath)
        {
            var stb = new StringBuilder();

            var list = UnicornWinFileApi.FileTracker.WhoIsLocking(filePath);
            if (list == null) { stb.AppendLine(filePath + " : Fail WhoIsLocking..."); }
            else
            {
                stb.AppendLine(filePath + " : WhoIsLocking");
                foreach (var process in list)
                {
                    try
                    {
                        // ProcessName throws if the process has exited since the list was built.
                        // The catch writes a placeholder so the remaining processes are still
                        // listed.
                        stb.AppendLine("- " + process.ProcessName);
                    }
                    catch (Exception)
                    {
                        stb.AppendLine("- Fail ProcessName");
                    }
                }
            }

            // This is checked after the lookup, so the note reflects whether the file exists at
            // the moment the report is built.
            if (!File.Exists(filePath)) { stb.AppendLine("- not exists"); }

            return stb.ToString();
        }

        /// <summary>
        /// Returns true only when WhoIsLocking lists at least one process, and in that case fills
        /// log with the process names. Example: if two processes hold the file, the log is the "is
        /// locked" line plus two "- name" lines. A null list and an empty list both return false
        /// with an empty log, so a failed lookup looks the same as an unlocked file.
        /// </summary>
        public static bool GetFileIsLocking(string filePath, out string log)
        {
            // The out parameter has to be assigned on every path. Setting it first gives both
            // early returns an empty log.
            log = string.Empty;
            var list = UnicornWinFileApi.FileTracker.WhoIsLocking(filePath);
            if (list == null) { return false; }
            if (list.Count < 1) { return false; }

            var stb = new StringBuilder();
            stb.AppendLine(filePath + " is locked");
            // As in GetWhoIsLokingFileLog, a process that exits mid-enumeration throws on
            // ProcessName and is listed as a failure.
            foreach (var process in list)
            {
                try { stb.AppendLine("- " + process.ProcessName); }
                catch (Exception) { stb.AppendLine("- Fail ProcessName"); }
            }

            log = stb.ToString();
            return true;
        }

        /// <summary>
        /// Writes a fixed sequence of labelled facts about the app, the OS, the CPU and the
        /// registered paths. A Windows 7 line is added only on Windows 7. Both the base directory
        /// and the working directory are shown; the working directory is the one that the relative
        /// file checks elsewhere in this class depend on.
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
            stb.AppendLine(
                "Current directory : " + AppDomain.CurrentDomain.BaseDirectory);
            // This can differ from the base directory on the line before, for example when the
            // program is launched from a shortcut or by the service manager.
            stb.AppendLine(
                "Working directory : " + Directory.GetCurrentDirectory());
            stb.AppendLine(
                "CPU Product : " + UnicornWinHardwareApi.GetCpuProductName());

            stb.AppendLine("App Path : ");
            // The value is appended as its own line, separate from its label, exactly as the
            // registry helper returns it.
            stb.AppendLine(
                UnicornWinRegistryApi.UnicornInfo.GetUnicronAppPathInfo());

            stb.AppendLine("Service Path : ");
            stb.AppendLine(
                UnicornWinRegistryApi.UnicornInfo.GetUnicronServicePath());

            // The update check runs only on Windows 7; on any other system the line is left out.
            if (UnicornWinVersionApi.IsWin7())
            {
                stb.AppendLine("Win7 : " + GetKB3033929Log());
            }

            return stb.ToString();
        }

        /// <summary>
        /// Returns one of two fixed sentences, depending on whether the update is installed. It is
        /// called from GetSystemInfoLog on Windows 7 and can also be called directly.
        /// </summary>
        public static string GetKB3033929Log()
        {
            if (UnicornWinVersionApi.IsKB3033929Installed())
            {
                return "KB3033929 is exists";
            }
            else
            {
                return "KB3033929 is not exists";
            }
        }

        #endregion
    }
}
