using System;
using System.Drawing;
using System.Windows.Forms;

namespace MaChat.WebBrowser
{
    /// <summary>
    /// Defines the delegate for context menu events.
    /// </summary>
    public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);

    /// <summary>
    /// The context of a context menu event and the point on the screen where it was asked for.
    /// </summary>
    public class ContextMenuEventArgs : EventArgs
    {
        private ContextMenuConstants m_eContext;
        private Point m_point;

        public ContextMenuEventArgs(ContextMenuConstants eContext, Point point)
        {
            m_eContext = eContext;
            m_point = point;
        }

        public ContextMenuConstants Context
        {
            get
            {
                return m_eContext;
            }
        }

        public Point Point
        {
            get
            {
                return m_point;
            }
        }
    }

    /// <summary>
    /// Specifies the context of the context menu event.
    /// </summary>
    /// <remarks>
    /// See the 
    /// <a href="ms-help://MS.MSDNQTR.2003FEB.1033/shdoclc/webcustomize_of_the_default_context_menu.htm">
    /// Customize the Default Context Menu
    /// </a>
    /// page in the <b>
    /// Internet Controls API Reference
    /// </b> for more details on context menus and how to extend them.
    /// </remarks>
    public enum ContextMenuConstants : int
    {
        /// <summary>
        /// The right-click occurred on an image
        /// </summary>
        Image = 1,
        /// <summary>
        /// The right-click occurred on a control, such as textbox or button.
        /// </summary>
        Control = 2,
        /// <summary>
        /// The right-click didn't originate over the document (frame, window or
        /// topmost window).
        /// </summary>
        Table = 3,
        /// <summary>
        /// The right-click occurred on a selection.
        /// </summary>
        Selection = 4,
        /// <summary>
        /// The right-click occurred on an anchor.
        /// </summary>
        Anchor = 5,
        /// <summary>
        /// The right-click is unknown.  Applets have this context, for
        /// example.
        /// </summary>
        Unknown = 6,
        /// <summary>
        /// The right-click occurred in the vertical scrollbar.
        /// </summary>
        VScroll = 10,
        /// <summary>
        /// The right-click occurred in the horizontal scrollbar.
        /// </summary>
        HScroll = 11,
        /// <summary>
        /// The right-click occurred on an element that is not one of
        /// the other values in the enumeration.
        /// </summary>
        Default = 0,
    }

    /// <summary>
    /// Specifies the command state of the WebBrowser process.
    /// </summary>
    public enum CommandStateChangeConstants : int
    {
        /// <summary>
        /// The command for navigating forward is to be updated.
        /// </summary>
        CSC_NAVIGATEFORWARD = 1,
        /// <summary>
        /// The command for navigating back is to be updated.
        /// </summary>
        CSC_NAVIGATEBACK = 2,
        /// <summary>
        /// The command states are to be updated.
        /// </summary>
        CSC_UPDATECOMMANDS = -1
    }

    /// <summary>
    /// Defined by DOCHOSTUIFLAG.
    /// </summary>
    /// <exclude/>
    public enum DOCHOSTUIFLAG
    {
        /// <summary>
        /// These values are bit flags and can be combined with OR; the numbers must stay the same
        /// as the MSHTML DOCHOSTUIFLAG values passed to the viewer.
        /// </summary>
        DOCHOSTUIFLAG_DIALOG = 1,
        DOCHOSTUIFLAG_DISABLE_HELP_MENU = 2,
        DOCHOSTUIFLAG_NO3DBORDER = 4,
        DOCHOSTUIFLAG_SCROLL_NO = 8,
        DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE = 16,
        DOCHOSTUIFLAG_OPENNEWWIN = 32,
        DOCHOSTUIFLAG_DISABLE_OFFSCREEN = 64,
        DOCHOSTUIFLAG_FLAT_SCROLLBAR = 128,
        DOCHOSTUIFLAG_DIV_BLOCKDEFAULT = 256,
        DOCHOSTUIFLAG_ACTIVATE_CLIENTHIT_ONLY = 512,
        DOCHOSTUIFLAG_OVERRIDEBEHAVIORFACTORY = 1024,
        DOCHOSTUIFLAG_CODEPAGELINKEDFONTS = 2048,
        DOCHOSTUIFLAG_URL_ENCODING_DISABLE_UTF8 = 4096,
        DOCHOSTUIFLAG_URL_ENCODING_ENABLE_UTF8 = 8192,
        DOCHOSTUIFLAG_ENABLE_FORMS_AUTOCOMPLETE = 16384,
        /// <summary>
        /// 32768 has no member here, so this value is not one step up from the previous one.
        /// </summary>
        DOCHOSTUIFLAG_ENABLE_INPLACE_NAVIGATION = 65536,
        DOCHOSTUIFLAG_IME_ENABLE_RECONVERSION = 131072,
        DOCHOSTUIFLAG_THEME = 262144,
        DOCHOSTUIFLAG_NOTHEME = 524288,
        DOCHOSTUIFLAG_NOPICS = 1048576,
        DOCHOSTUIFLAG_NO3DOUTERBORDER = 2097152,
        DOCHOSTUIFLAG_DELEGATESIDOFDISPATCH = 4194304
    }

    /// <summary>
    /// Defined by DOCHOSTUITYPE.
    /// </summary>
    /// <exclude/>
    public enum DOCHOSTUITYPE 
    {
        /// <summary>
        /// The numbers must stay the same as the native DOCHOSTUITYPE values.
        /// </summary>
        DOCHOSTUITYPE_BROWSE = 0,
        DOCHOSTUITYPE_AUTHOR = 1
    }

    /// <exclude/>
    public enum DOCHOSTUIDBLCLK 
    { 
        /// <summary>
        /// The numbers must stay the same as the native DOCHOSTUIDBLCLK values that the viewer
        /// returns in its host info.
        /// </summary>
        DOCHOSTUIDBLCLK_DEFAULT        = 0, 
        DOCHOSTUIDBLCLK_SHOWPROPERTIES = 1, 
        DOCHOSTUIDBLCLK_SHOWCODE       = 2
     } 

    /// <summary>
    /// Defines the options for refreshing the document.
    /// </summary>
    public enum RefreshConstants : int
    {
        /// <summary>
        /// Download the top level page when you refresh, even if it's in the cache. If
        /// there are frames in the page, this refreshes only the top level frameset
        /// page and then refreshes the frames individually depending on how they are
        /// marked.
        /// </summary>
        REFRESH_NORMAL = 0,
        /// <summary>
        /// Open a page if its most recent copy in cache has expired, according to any
        /// Expires headers included in the page. If an Expires header is missing or
        /// invalid, or if the page has no content, the page is not refreshed.
        /// </summary>
        REFRESH_IFEXPIRED = 1,
        /// <summary>
        /// Reload the top level page and all its frames.
        /// </summary>
        REFRESH_CONTINUE = 2,
        /// <summary>
        /// Opens the page from the cache without checking for a newer version.
        /// </summary>
        REFRESH_COMPLETELY = 3
    }
}
