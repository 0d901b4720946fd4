using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MaChat.WebBrowser
{
    /// <exclude/>
    /// <summary>
    /// Exposes the context menu interfaces.  These interfaces allow an 
    /// extender control to extend a container's default context menu.
    /// </summary>
    [ComImport,
    Guid("3050f3f0-98b5-11cf-bb82-00aa00bdce0b"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomDoc
    {
        /// <summary>
        /// provide an IDocHostUIHandler interface pointer to MSHTML for
        /// a callback interface.
        /// </summary>
        /// <param name="pUIHandler">
        /// Address of an IDocHostUIHandler interface pointer.
        /// </param>
        /// <remarks>
        /// The host should implement IDocHostUIHandler, and expose an IDispatch
        /// interface pointer to MSHTML to call back into to handle additional
        /// context menus (in addition to the default).  The SetUIHandler method is called
        /// by MSHTML to pass an IDocHostUIHandler pointer to the host.  To specify
        /// DHTML behaviors, visual and nonvisual objects are created first.
        /// </remarks>
        [PreserveSig]
        void SetUIHandler(IDocHostUIHandler pUIHandler);
    };
}
