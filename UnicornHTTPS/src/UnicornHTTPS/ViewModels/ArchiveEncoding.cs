/*
 * A UTF-8 encoding that turns every backslash into a forward slash before encoding a whole string.
 */
using System.Text;

namespace UnicornHTTPS.ViewModels
{
    class ArchiveEncoding : UTF8Encoding
    {
        public ArchiveEncoding() : base() { }
        public override byte[] GetBytes(string s)
        {
            s = s.Replace("\\", "/");
            return base.GetBytes(s);
        }
    }
}
