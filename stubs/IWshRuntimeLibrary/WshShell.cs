// Stand-in for the COM Windows Script Host library (IWshRuntimeLibrary), which only Windows has.
// Only what InstalledProgram calls: WshShell.CreateShortcut and IWshShortcut.TargetPath. It reads the
// real .lnk file (Shell Link format) and throws on a file it cannot read, as the COM call does.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(File.ReadAllBytes(pathLink));
        }

        private class WshShortcut : IWshShortcut
        {
            private const int HeaderSize = 0x4C;
            private const uint HasLinkTargetIDList = 0x1;
            private const uint HasLinkInfo = 0x2;

            public string TargetPath { get; private set; } = string.Empty;

            public WshShortcut(byte[] data)
            {
                if (data.Length < HeaderSize || BitConverter.ToUInt32(data, 0) != HeaderSize)
                {
                    throw new InvalidDataException("Not a shell link file");
                }

                uint linkFlags = BitConverter.ToUInt32(data, 0x14);
                int offset = HeaderSize;
                if ((linkFlags & HasLinkTargetIDList) != 0)
                {
                    offset += 2 + BitConverter.ToUInt16(data, offset);
                }
                if ((linkFlags & HasLinkInfo) != 0)
                {
                    int pathStart = offset + BitConverter.ToInt32(data, offset + 16);
                    int pathEnd = Array.IndexOf(data, (byte)0, pathStart);
                    TargetPath = Encoding.Default.GetString(data, pathStart, pathEnd - pathStart);
                }
            }
        }
    }
}
