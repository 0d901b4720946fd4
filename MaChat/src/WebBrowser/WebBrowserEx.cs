/*
 * Lets the window handle a shown page's context menus itself. Once a document completes, the
 * browser sets itself as that document's UI handler, so the document calls ShowContextMenu, which
 * raises ContextMenu with the menu kind and the point. GetHostInfo asks for a page without a 3D
 * border and with flat scroll bars, and the other handler calls do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MaChat.WebBrowser
{
    /// <summary>
    /// A WebBrowser that is its document's UI handler, so the document's context menus come to
    /// the ContextMenu event instead of the viewer's own menu.
    /// </summary>
    public class WebBrowserEx : System.Windows.Forms.WebBrowser, IDocHostUIHandler
    {
        /// <summary>
        /// Hides the ContextMenu member of the base control; raised only from ShowContextMenu.
        /// </summary>
        public new event ContextMenuEventHandler ContextMenu;

        /// <summary>
        /// Each new document gets this browser as its UI handler once it is complete.
        /// </summary>
        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            ICustomDoc customDoc = null;

            // Base first, so DocumentCompleted handlers run before the UI handler is set.
            base.OnDocumentCompleted(e);
            // The as cast gives null where the DOM document does not offer ICustomDoc, and then no
            // handler is set for that document.
            customDoc = Document.DomDocument as ICustomDoc;
            if (customDoc != null)
            {
                customDoc.SetUIHandler(this);
            }
        }

        #region IDocHostUIHandler

        public void ShowContextMenu(uint dwID, tagPOINT ppt, object pcmdtReserved, object pdispReserved)
        {
            if (ContextMenu != null)
            {
                // dwID is cast to ContextMenuConstants to tell which kind of element was clicked;
                // the point is passed on as the document gives it.
                ContextMenu(this, new ContextMenuEventArgs((ContextMenuConstants)dwID, new Point(ppt.x, ppt.y)));
            }
        }

        public void GetHostInfo(DOCHOSTUIINFO pInfo)
        {
            // Both flags are combined into one bitmask, while double-clicks keep their default
            // behaviour.
            pInfo.dwFlags = (uint)(DOCHOSTUIFLAG.DOCHOSTUIFLAG_NO3DBORDER | DOCHOSTUIFLAG.DOCHOSTUIFLAG_FLAT_SCROLLBAR);
            pInfo.dwDoubleClick = (uint)DOCHOSTUIDBLCLK.DOCHOSTUIDBLCLK_DEFAULT;
        }

        /// <summary>
        /// This and the members below are required by the interface and do nothing here.
        /// </summary>
        public void ShowUI(uint dwID, IntPtr pActiveObject, IntPtr pCommandTarget, IntPtr pFrame, IntPtr pDoc)
        {
        }

        public void HideUI()
        {
        }

        public void UpdateUI()
        {
        }

        public void EnableModeless(int fEnable)
        {
        }

        public void OnDocWindowActivate(int fActivate)
        {
        }

        public void OnFrameWindowActivate(int fActivate)
        {
        }

        public void ResizeBorder(tagRECT prcBorder, IntPtr pUIWindow, int fRameWindow)
        {
        }

        public void TranslateAccelerator(tagMSG lpmsg, ref Guid pguidCmdGroup, uint nCmdID)
        {
        }

        public void GetOptionKeyPath(string pchKey, uint dw)
        {
        }

        public void GetDropTarget(IntPtr pDropTarget, IntPtr ppDropTarget)
        {
        }

        public void GetExternal(object ppDispatch)
        {
        }

        public void TranslateUrl(uint dwTranslate, ushort pchURLIn, IntPtr ppchURLOut)
        {
        }

        public void FilterDataObject(IDataObject pDO, IDataObject ppDORet)
        {
        }

        #endregion
    }
}
