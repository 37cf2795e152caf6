/*
 * Exercises the UnicornWinUtil helpers one at a time against real files, registry keys and named
 * events. Each test writes to a fresh log set up by TestLog and, where it needs files, to its own
 * temporary folder. Several tests move the current directory or add registry keys and restore them
 * in finally blocks, so a failed assertion does not carry state into the next test. That shared
 * state also relies on tests running one after another.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using UnicornWinUtil;
using Xunit;

namespace UnicornHTTPS.Tests
{
    public class LibraryTests : TestLog
    {
        /// <summary>
        /// A GUID-named folder per instance keeps files from different tests apart; xUnit builds a
        /// new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string _TempDir = Path.Combine(Path.GetTempPath(), "unicorn_tests", Guid.NewGuid().ToString());

        public LibraryTests()
        {
            Directory.CreateDirectory(_TempDir);
        }

        [Fact]
        public void LogWriterWritesInfoAndExceptionEntries()
        {
            UnicornWinLogApi.LogWriter.Write("hello");
            UnicornWinLogApi.LogWriter.Write(new InvalidOperationException("boom"), "Title", "content");

            string[] lines = File.ReadAllLines(LogPath);
            Assert.StartsWith("INFO : ", lines[0]);
            Assert.Contains(": Init, Culture name is : ko", lines[0]);
            Assert.StartsWith("INFO : ", lines[1]);
            Assert.EndsWith(" : hello", lines[1]);
            // An exception entry takes at least two lines: a header ending in the title, then the
            // content on a line of its own. The exception's type and message appear elsewhere in
            // the log.
            Assert.StartsWith("EXCEPTION : ", lines[2]);
            Assert.EndsWith(" : Title", lines[2]);
            Assert.Equal("content", lines[3]);
            Assert.Contains("System.InvalidOperationException: boom", ReadLog());

            // A report file goes where it is told, into a folder made for it.
            string reportPath = Path.Combine(_TempDir, "Log", "procListContent.txt");
            // With a path and false, the file holds just the text and a line break, with no INFO
            // prefix, and the missing Log folder is created.
            UnicornWinLogApi.LogWriter.Write("process list", reportPath, false);
            Assert.Equal("process list" + Environment.NewLine, File.ReadAllText(reportPath));
        }

        [Fact]
        public void UserIdApiReadsTheIdWithoutItsLineBreakAndRenewsAnEmptyFile()
        {
            string idPath = Path.Combine(_TempDir, "user_id.txt");
            string id = Guid.NewGuid().ToString();
            File.WriteAllText(idPath, id + Environment.NewLine);
            // The line break written after the id must not end up in UserId.
            UnicornUserIdApi.Init(idPath, false);
            Assert.Equal(id, UnicornUserIdApi.UserId);

            // An empty file is what a failed first write leaves behind; it holds no id.
            File.WriteAllText(idPath, string.Empty);
            // Init on an empty file yields a new id rather than an empty one; the test checks only
            // that the id is not empty.
            UnicornUserIdApi.Init(idPath, false);
            Assert.NotEqual(string.Empty, UnicornUserIdApi.UserId);
        }

        [Fact]
        public void AdminRestartStartsTheExecutableFromItsOwnFolder()
        {
            string currentDir = Directory.GetCurrentDirectory();
            // The current directory is moved to the temporary folder, so the assertion shows that
            // the path comes from the application's base directory and not from the current
            // directory.
            Directory.SetCurrentDirectory(_TempDir);
            try
            {
                var startInfo = UnicornWinProcessApi.GetAdminRestartProcInfo("/adminRestart");
                // BaseDirectory ends with a separator and GetDirectoryName returns the folder
                // without one, hence the TrimEnd.
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(startInfo.FileName));
                Assert.Equal("/adminRestart", startInfo.Arguments);
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDir);
            }
        }

        [Fact]
        public void ProcessRunEventWaiterWakesTheOtherWaiterOfTheSameName()
        {
            string name = "unicorn_test_" + Guid.NewGuid().ToString("N");
            // Two waiters share one name. The second reports the event open only after the first
            // has called OpenEvent, and SetEvent on the first runs the callback passed to
            // WaitEvent on the second.
            using (var owner = new ProcessRunEventWaiter(name))
            using (var other = new ProcessRunEventWaiter(name))
            {
                Assert.False(other.IsOpen());

                owner.OpenEvent();
                Assert.True(other.IsOpen());

                var called = new ManualResetEventSlim();
                other.WaitEvent(() => called.Set());
                owner.SetEvent();
                // The five-second bound makes a missed wake-up fail the test instead of hanging
                // it.
                Assert.True(called.Wait(5000));
            }
        }

        [Fact]
        public void NetworkApiConvertsIPv6AndAddressLists()
        {
            // Each int packs four address bytes in little-endian order. 2001:db8::1 starts with 20
            // 01 0d b8, read as 0xb80d0120, and ends with 00 00 00 01, read as 0x01000000. An IPv4
            // address gives four zeros.
            Assert.Equal(new[] { unchecked((int)0xb80d0120), 0, 0, 0x01000000 }, UnicornWinNetworkApi.GetIPv6Address(IPAddress.Parse("2001:db8::1")));
            Assert.Equal(new int[4], UnicornWinNetworkApi.GetIPv6Address(IPAddress.Parse("1.1.1.1")));

            // Each four-int array becomes one row, so matrix[1, 2] is the third int of the second
            // array, 7.
            int[,] matrix = UnicornWinNetworkApi.GetIPv6AddressMatrix(new List<int[]> { new[] { 1, 2, 3, 4 }, new[] { 5, 6, 7, 8 } });
            Assert.Equal(2, matrix.GetLength(0));
            Assert.Equal(7, matrix[1, 2]);

            // Strings that do not parse as addresses are dropped, and the rest keep their order.
            var strings = new StringCollection { "1.1.1.1", "not an ip", "::1" };
            Assert.Equal(new[] { IPAddress.Parse("1.1.1.1"), IPAddress.IPv6Loopback }, UnicornWinNetworkApi.GetIPAddresses(strings));
        }

        [Fact]
        public void RegistryApiKeepsTheAutoStartEntry()
        {
            // Creating the Run key first means the test does not depend on the key already
            // existing.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Dispose();
            const string appName = "Unicorn HTTPS Test";

            UnicornWinRegistryApi.AutoStart.Register(appName, "\"app.exe\" /autostart");
            Assert.True(UnicornWinRegistryApi.AutoStart.IsRegistered(appName));
            // The command line is stored exactly as given, quotes included, in a value named after
            // the app.
            Assert.Equal("\"app.exe\" /autostart", Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", appName, null));

            UnicornWinRegistryApi.AutoStart.UnRegister(appName);
            Assert.False(UnicornWinRegistryApi.AutoStart.IsRegistered(appName));
        }

        [Fact]
        public void RegistryApiListsInstalledBrowsersFromStartMenuInternet()
        {
            string browser = Path.Combine(_TempDir, "testbrowser.exe");
            File.WriteAllText(browser, string.Empty);
            // Naming the key after the GUID folder keeps it from clashing with real browser
            // entries.
            string keyPath = @"SOFTWARE\Clients\StartMenuInternet\" + Path.GetFileName(_TempDir);
            using (var command = Registry.CurrentUser.CreateSubKey(keyPath + @"\shell\open\command"))
            {
                // The default (unnamed) value holds the quoted command, but the list must hold the
                // bare path. The second key's target file is never created, so that entry must be
                // left out.
                command.SetValue(string.Empty, "\"" + browser + "\"");
            }
            using (var missing = Registry.CurrentUser.CreateSubKey(keyPath + "-missing" + @"\shell\open\command"))
            {
                missing.SetValue(string.Empty, "\"" + Path.Combine(_TempDir, "missing.exe") + "\"");
            }

            try
            {
                var browsers = UnicornWinRegistryApi.WebBrowserInfo.GetBrowserFilePathList().ToList();
                Assert.Contains(browser, browsers);
                Assert.DoesNotContain(Path.Combine(_TempDir, "missing.exe"), browsers);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyPath);
                Registry.CurrentUser.DeleteSubKeyTree(keyPath + "-missing");
            }
        }

        [Fact]
        public void AppCenterApiReportsFileVersionsAndReadsDumpFilesOnce()
        {
            string currentDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_TempDir);
            try
            {
                // None of the product files exist in the temporary folder, so both reports list
                // them as missing. Changing the current directory changes the result, which shows
                // the checks look relative to it.
                string incorrect = UnicornAppCenterApi.GetIncorrectVersionFileList();
                Assert.Contains(" UnicornHttpsUpdater.exe : not exists...", incorrect);
                Assert.Contains("unicorn-https-service.exe is not exists", UnicornAppCenterApi.GetFileConfigurationLog());

                // Files without a version resource count as matching.
                foreach (var name in new[] { "unicorn-https-service.exe", "UnicornHttpsUpdater.exe", "UnicornHTTPS-core.dll" })
                {
                    File.WriteAllText(name, string.Empty);
                }
                Assert.Equal(string.Empty, UnicornAppCenterApi.GetIncorrectVersionFileList());
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDir);
            }

            // GetDumpFileLog returns the dump's text and deletes the file, so a second call finds
            // nothing and returns an empty string.
            string dump = Path.Combine(_TempDir, "proc_list.txt");
            File.WriteAllText(dump, "process list");
            Assert.Equal("process list", UnicornAppCenterApi.GetDumpFileLog(dump));
            Assert.False(File.Exists(dump));
            Assert.Equal(string.Empty, UnicornAppCenterApi.GetDumpFileLog(dump));
        }
    }
}
