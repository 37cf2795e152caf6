/*
 * Tests two program helpers: recovery from a corrupt user settings file, and the search for
 * installed programs. The first test corrupts the config file, then checks that the error and the
 * file's text are reported and the file is removed. The second builds a per-user data folder of
 * executables and Shell Link shortcuts, the shortcuts written by ShellLink, and checks which
 * targets the search returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnicornWinUtil;
using Xunit;

namespace UnicornHTTPS.Tests
{
    public class ProgramTests : TestLog
    {
        [Fact]
        public void OpenPropertiesFileReportsAndDeletesACorruptUserConfig()
        {
            // With no broken file, the first call only yields the config path and reports no
            // error.
            string path = UnicornSettingsApi.OpenPropertiesFile(out var openEx, out var deleteEx, out var content);
            Assert.Null(openEx);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<configuration><broken");

            string reported = UnicornSettingsApi.OpenPropertiesFile(out openEx, out deleteEx, out content);

            Assert.NotNull(openEx);
            Assert.Equal(path, reported);
            // The reported content ends with a line break, although none was written to the file.
            Assert.Equal("<configuration><broken" + Environment.NewLine, content);
            Assert.Null(deleteEx);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void InstalledProgramFindsExecutablesAndShortcutsToThem()
        {
            string root = Path.Combine(Path.GetTempPath(), "unicorn_tests", Guid.NewGuid().ToString());
            string appData = Path.Combine(root, "AppData");
            string target = Path.Combine(root, "Programs", "Viewer", "viewer.exe");
            Directory.CreateDirectory(Path.Combine(appData, "Tool"));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(Path.Combine(appData, "Tool", "tool.exe"), string.Empty);
            File.WriteAllText(Path.Combine(appData, "notes.txt"), string.Empty);
            File.WriteAllText(target, string.Empty);
            // Only Viewer.lnk leads to an existing executable. Gone.lnk points at a missing file,
            // Broken.lnk cannot be parsed as a link, and notes.txt is not an executable, so none
            // of these may appear in the result.
            File.WriteAllBytes(Path.Combine(appData, "Viewer.lnk"), ShellLink(target));
            File.WriteAllBytes(Path.Combine(appData, "Gone.lnk"), ShellLink(Path.Combine(root, "gone.exe")));
            File.WriteAllText(Path.Combine(appData, "Broken.lnk"), "not a link");

            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The expected results lie under appData, so these variables decide which folders the
            // search walks.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "Local"));
            try
            {
                var found = UnicornWinProgramApi.InstalledProgram.GetInstalledAppPath().OrderBy(p => p).ToList();
                Assert.Equal(new[] { Path.Combine(appData, "Tool", "tool.exe"), target }.OrderBy(p => p), found);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            }
        }

        /// <summary>A minimal Shell Link file: header, no ID list, a LinkInfo with a local base path.</summary>
        private static byte[] ShellLink(string targetPath)
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // Header: size 0x4C, then 16 bytes of class ID, then the link flags at offset 0x14 set
            // to HasLinkInfo only, then zero padding up to 0x4C.
            writer.Write(0x4C);
            writer.Write(new byte[16]);
            writer.Write(0x2);
            writer.Write(new byte[0x4C - 0x18]);
            byte[] path = Encoding.UTF8.GetBytes(targetPath + "\0");
            // LinkInfo is seven ints (28 bytes): total size, header size 28, flags 1 for a local
            // volume, no volume ID, the local base path at offset 28, and two unused offsets. A
            // reader finds 28 at LinkInfo start + 16, so the path begins at 0x4C + 28 = 104 and
            // ends at its zero byte.
            writer.Write(28 + path.Length);
            writer.Write(28);
            writer.Write(1);
            writer.Write(0);
            writer.Write(28);
            writer.Write(0);
            writer.Write(0);
            writer.Write(path);
            return data.ToArray();
        }
    }
}
