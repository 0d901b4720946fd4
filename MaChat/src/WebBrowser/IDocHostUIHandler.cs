/*
 * Declares the COM callback interface that MSHTML calls on its host for UI decisions, together
 * with native-layout copies of POINT, RECT, MSG and DOCHOSTUIINFO. A host object implementing this
 * interface is handed to MSHTML through ICustomDoc.SetUIHandler. The enums DOCHOSTUIFLAG,
 * DOCHOSTUIDBLCLK and ContextMenuConstants supply the values that travel through these methods and
 * structs.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MaChat.WebBrowser
{
    /// <summary>
    /// Because the interface is ComImport and derives from IUnknown, the order of its methods must
    /// match the native vtable slot by slot. Reordering or dropping a member would route calls to
    /// the wrong method.
    /// </summary>
    [ComImport,
    Guid("bd3f23c0-d43e-11cf-893b-00aa00bdce1a"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        /// <summary>
        /// dwID carries one of the ContextMenuConstants values, for example 1 for an image or 4 for
        /// a selection, and ppt is the screen point of the request.
        /// </summary>
        [PreserveSig]
        void ShowContextMenu([In]  uint dwID,
            [In]  tagPOINT ppt,
            [In, MarshalAs(UnmanagedType.IUnknown)]  object
            pcmdtReserved,
            [In, MarshalAs(UnmanagedType.IDispatch)]  object
            pdispReserved);

        /// <summary>
        /// DOCHOSTUIINFO is a class, so it is marshaled by reference and the implementation fills
        /// the caller's copy in place.
        /// </summary>
        [PreserveSig]
        void GetHostInfo([In] 
						   DOCHOSTUIINFO pInfo);

        /// <summary>
        /// dwID is a DOCHOSTUITYPE value: 0 for browse or 1 for author.
        /// </summary>
        [PreserveSig]
        void ShowUI([In] uint dwID,
            [In, MarshalAs(UnmanagedType.Interface)]IntPtr pActiveObject,
            [In, MarshalAs(UnmanagedType.Interface)]IntPtr pCommandTarget,
            [In, MarshalAs(UnmanagedType.Interface)]IntPtr pFrame,
            [In, MarshalAs(UnmanagedType.Interface)]IntPtr pDoc);
        [PreserveSig]
        void HideUI();

        [PreserveSig]
        void UpdateUI();

        /// <summary>
        /// The int parameters here and below stand for native BOOL values, where any nonzero value
        /// means true.
        /// </summary>
        [PreserveSig]
        void EnableModeless([In] int fEnable);

        [PreserveSig]
        void OnDocWindowActivate([In] int fActivate);

        [PreserveSig]
        void OnFrameWindowActivate([In] int fActivate);

        [PreserveSig]
        void ResizeBorder([In] tagRECT prcBorder,
            [In, MarshalAs(UnmanagedType.Interface)]IntPtr pUIWindow,
            [In] int fRameWindow);

        /// <summary>
        /// lpmsg uses the tagMSG layout below, and pguidCmdGroup is passed by ref so the native
        /// GUID is not copied into a new value.
        /// </summary>
        [PreserveSig]
        void TranslateAccelerator([In] tagMSG lpmsg,
            [In] 
			ref Guid pguidCmdGroup,
            [In] uint nCmdID);

        [PreserveSig]
        void GetOptionKeyPath([Out]
							  string pchKey, 
							  [In] uint dw);

        [PreserveSig]
        void GetDropTarget([In, MarshalAs(UnmanagedType.Interface)]IntPtr pDropTarget,
            [Out, MarshalAs(UnmanagedType.Interface)]IntPtr ppDropTarget);

        [PreserveSig]
        void GetExternal([Out]
						 object ppDispatch);

        [PreserveSig]
        void TranslateUrl([In] uint dwTranslate,
            [In]ushort
			pchURLIn,
            [Out]
			IntPtr ppchURLOut);

        [PreserveSig]
        void FilterDataObject(IDataObject pDO, IDataObject
			ppDORet);
    };

    /// <summary>
    /// The native POINT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// The native RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// The native MSG.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagMSG
    {
        /// <summary>
        /// Sequential layout keeps the fields in MSG order; the IntPtr fields take the pointer
        /// width of the running process.
        /// </summary>
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public tagPOINT pt;
    }

    /// <summary>
    /// The native DOCHOSTUIINFO. It is a class, so the viewer passes a pointer to its own copy,
    /// which GetHostInfo fills in place.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DOCHOSTUIINFO
    {
        public uint cbSize;
        /// <summary>
        /// Holds a bitwise OR of DOCHOSTUIFLAG values; for example, NO3DBORDER (4) | FLAT_SCROLLBAR
        /// (128) gives 132.
        /// </summary>
        public uint dwFlags;
        /// <summary>
        /// Takes a DOCHOSTUIDBLCLK value; 0 keeps the default double-click behavior.
        /// </summary>
        public uint dwDoubleClick;
        public IntPtr pchHostCss;
        public IntPtr pchHostNS;
    }
}
