using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// The document's source (event) dispinterface; only onclick is declared, with its DispId.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocumentEvents2
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-600)]
        bool onclick([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
    }

    /// <summary>
    /// Event view of HTMLDocumentEvents2. A handler is attached through ComAwareEventInfo, which
    /// reads the source interface's GUID and DispId from here.
    /// </summary>
    [ComEventInterface(typeof(HTMLDocumentEvents2), typeof(HTMLDocumentEvents2))]
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_Event")]
    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onclickEventHandler onclick;
    }
}
