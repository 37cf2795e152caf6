/*
 * Drives the service's WCF contract object directly, without a host, and checks each outcome
 * through the return value and the test log. A call returns null when it succeeds and a WcfError
 * when it fails. Other tests check how WcfError sorts core failures. The last test checks that the
 * Windows service opens its host on start and stops cleanly, calling the protected OnStart and
 * OnStop by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using unicorn_https_service;
using unicorn_https_service.WCF;
using UnicornHTTPS.Helper.Enums;
using UnicornHTTPS.WCF;
using UnicornWinUtil;
using Xunit;

namespace UnicornHTTPS.Tests
{
    public class ServiceContractTests : TestLog
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a new contract object.
        /// </summary>
        private readonly WCFUnicornHttpsServiceContract _Service = new WCFUnicornHttpsServiceContract();

        [Fact]
        public void StartsAndStopsBypassAndDnsChangeThroughTheCore()
        {
            Assert.Null(_Service.WCF_StartBypass(BypassType.ReverseFragmentation));
            Assert.Null(_Service.WCF_StartDnsChange());
            Assert.Null(_Service.WCF_StopDnsChange());
            Assert.Null(_Service.WCF_StopBypass());

            // Each of the four calls writes its own line to the log.
            string log = ReadLog();
            Assert.Contains("Start Bypass", log);
            Assert.Contains("Start DNS Change", log);
            Assert.Contains("Stop DNS Change", log);
            Assert.Contains("Stop Bypass", log);
        }

        [Fact]
        public void SetsSystemAndBypassDnsAddresses()
        {
            var ipv4 = new List<IPAddress> { IPAddress.Parse("1.1.1.1"), IPAddress.Parse("8.8.8.8") };
            var ipv6 = new List<IPAddress> { IPAddress.Parse("2606:4700:4700::1111") };

            Assert.Null(_Service.WCF_SetSystemDNSAddr(ipv4, ipv6));
            // The log tells a null list from an empty one, as the last two assertions show.
            Assert.Null(_Service.WCF_SetBypassDNSAddr(null, new List<IPAddress>()));

            string log = ReadLog();
            Assert.Contains("Set System DNS", log);
            // Each address is logged on its own line as two spaces, a dash and the address.
            Assert.Contains("  - 8.8.8.8", log);
            Assert.Contains("  - 2606:4700:4700::1111", log);
            Assert.Contains("- dns ipv4 is null", log);
            Assert.Contains("- dns ipv6 is empty", log);
        }

        [Fact]
        public void UpdatesTheProcessListAndRejectsASizeThatDoesNotMatch()
        {
            var names = new[] { "chrome.exe", "whale.exe" };

            // The size argument must match the number of names; a null list passes with size 0.
            Assert.Null(_Service.WCF_UpdateBypassFilteringList(names, names.Length));
            Assert.Null(_Service.WCF_UpdateBypassFilteringList(null, 0));

            // A size of 3 for two names fails with ArgumentOutOfRangeException. The contract
            // returns it as UNKNOWN_ERROR and logs a WCF Error line.
            WcfError error = _Service.WCF_UpdateBypassFilteringList(names, 3);
            Assert.NotNull(error);
            Assert.Equal(EnumWcfError.UNKNOWN_ERROR, error.ErrorType);
            Assert.IsType<ArgumentOutOfRangeException>(error.Ex);
            // whale.exe was logged by the first, successful update.
            Assert.Contains("- whale.exe", ReadLog());
            Assert.Contains("WCF Error", ReadLog());
        }

        [Fact]
        public void WcfErrorTypesCoreFailures()
        {
            // For core DLL failures, Ex carries a fixed message, while ErrorMsg keeps the original
            // exception's text.
            var load = new WcfError(new DllNotFoundException("UnicornHTTPS-core.dll"));
            Assert.Equal(EnumWcfError.CORE_DLL_LOAD_ERROR, load.ErrorType);
            Assert.Equal("Core DLL Load Error", load.Ex.Message);
            Assert.Equal("UnicornHTTPS-core.dll", load.ErrorMsg);

            var entry = new WcfError(new EntryPointNotFoundException("StartDNSFiltering"));
            Assert.Equal(EnumWcfError.CORE_DLL_ENTRYPOINT_ERROR, entry.ErrorType);
            Assert.Equal("Core DLL Entry Point Error", entry.Ex.Message);

            // A WinDivert error keeps the type and the error code, the code as a 64-bit unsigned
            // value, and spells out both in ErrorMsg.
            var winDivert = new WcfError(EnumWinDivertType.DNS, 5);
            Assert.Equal(EnumWcfError.WINDIVERT_OPEN_ERROR, winDivert.ErrorType);
            Assert.Equal(5UL, winDivert.WinDivertErrorCode);
            Assert.Equal("WinDivert Type : DNS, Error Code : 5", winDivert.ErrorMsg);
        }

        [Fact]
        public void ServiceOpensItsHostOnStartAndStopsTheCoreOnStop()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // On Windows the rooted ProgramData part makes Path.Combine discard baseDir. Elsewhere
            // that part is not rooted, so the path lands under baseDir. The file is emptied first
            // so the checks see only this run.
            string logPath = Path.Combine(baseDir, Path.Combine("C:\\ProgramData", "Unicorn Soft\\Unicorn HTTPS\\Log"), UnicornWinVersionApi.GetAppVersion(), "service_log.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            File.WriteAllText(logPath, string.Empty);
            string currentDir = Directory.GetCurrentDirectory();

            try
            {
                using (var service = new UnicornHttpsService())
                {
                    // An exception inside either method surfaces as a TargetInvocationException
                    // and fails the test.
                    Invoke(service, "OnStart", new object[] { new string[0] });
                    Invoke(service, "OnStop", new object[0]);
                }
            }
            finally
            {
                // Restoring the current directory keeps any change made during start or stop from
                // reaching later tests.
                Directory.SetCurrentDirectory(currentDir);
            }

            string log = File.ReadAllText(logPath);
            Assert.Contains("Start Service", log);
            Assert.Contains("Open Service Host", log);
            Assert.DoesNotContain("EXCEPTION", log);
            Assert.Contains("Stop Service", log);
        }

        private static void Invoke(object target, string method, object[] args)
        {
            // Looks up a non-public instance method by name on the runtime type and calls it with
            // the given arguments.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }
    }
}
