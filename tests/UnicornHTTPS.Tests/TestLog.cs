using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using UnicornWinUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnicornHTTPS.Tests
{
    /// <summary>
    /// Points the static LogWriter at a fresh log file before each test. Under Mono the file must
    /// exist before Init (it cannot set the file's access rules), and the culture must be a real one.
    /// </summary>
    public abstract class TestLog
    {
        protected readonly string LogPath = Path.Combine(Path.GetTempPath(), "unicorn_tests", Guid.NewGuid() + ".txt");

        protected TestLog()
        {
            CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.WriteAllText(LogPath, string.Empty);
            UnicornWinLogApi.LogWriter.Init(LogPath, false);

            // Present on every Windows; the error reports read it.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Test OS");
        }

        protected string ReadLog() => File.ReadAllText(LogPath);
    }
}
