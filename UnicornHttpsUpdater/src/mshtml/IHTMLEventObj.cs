using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// Minimal COM view of a document event; srcElement is the element the event happened on.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLEventObj
    {
        [DispId(1001)]
        IHTMLElement srcElement
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
