// Stands in for the Crownwood Magic library's docking manager: only the members that MaChat
// calls, built on Windows Forms panels, splitters and tab controls.
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.Magic.Menus;

namespace Crownwood.Magic.Docking
{
    public delegate void DockingContextMenuHandler(PopupMenu popupMenu, CancelEventArgs e);

    /// <summary>
    /// A control that the docking manager shows in a docking window under its title.
    /// </summary>
    public class Content
    {
        private Control m_control;
        private string m_strTitle;
        internal System.Windows.Forms.TabPage m_pageHost;
        internal DockingWindow m_window;
        internal Size m_sizeDocked;

        internal Content(Control control, string strTitle)
        {
            m_control = control;
            m_sizeDocked = control.Size;
            m_strTitle = strTitle;
            m_pageHost = new System.Windows.Forms.TabPage(strTitle);
            control.Dock = DockStyle.Fill;
            m_pageHost.Controls.Add(control);
        }

        public Control Control
        {
            get { return m_control; }
        }

        public string Title
        {
            get { return m_strTitle; }
        }
    }

    public class ContentCollection
    {
        private ArrayList m_arContents = new ArrayList();

        public Content Add(Control control, string strTitle)
        {
            Content content = new Content(control, strTitle);

            m_arContents.Add(content);
            return content;
        }

        public int Count
        {
            get { return m_arContents.Count; }
        }

        public Content this[int nIndex]
        {
            get { return (Content)m_arContents[nIndex]; }
        }
    }

    /// <summary>
    /// The window on one side of the host form: a caption with the shown content's title, the
    /// contents of that side as tabs below it, and a resize bar towards the middle.
    /// </summary>
    internal class DockingWindow : Panel
    {
        private DockingManager m_manager;
        private Label m_labelCaption = new Label();
        private System.Windows.Forms.TabControl m_tabContents = new System.Windows.Forms.TabControl();
        private bool m_bActive;
        internal Splitter m_splitterResize = new Splitter();

        public DockingWindow(DockingManager manager, DockStyle eSide)
        {
            m_manager = manager;
            Dock = eSide;
            m_splitterResize.Dock = eSide;

            m_tabContents.Dock = DockStyle.Fill;
            m_tabContents.Alignment = TabAlignment.Bottom;
            m_tabContents.SelectedIndexChanged += delegate { ApplyColors(); };
            m_labelCaption.Dock = DockStyle.Top;
            Controls.Add(m_tabContents);
            Controls.Add(m_labelCaption);

            m_labelCaption.MouseUp += new MouseEventHandler(OnCaptionMouseUp);
            m_tabContents.MouseUp += new MouseEventHandler(OnCaptionMouseUp);
            MouseUp += new MouseEventHandler(OnCaptionMouseUp);
        }

        private void OnCaptionMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                m_manager.ShowContextMenu(Cursor.Position);
            }
        }

        protected override void OnEnter(System.EventArgs e)
        {
            base.OnEnter(e);
            m_bActive = true;
            ApplyColors();
        }

        protected override void OnLeave(System.EventArgs e)
        {
            base.OnLeave(e);
            m_bActive = false;
            ApplyColors();
        }

        public void ShowContent(Content content, bool bShow)
        {
            if (bShow)
            {
                m_tabContents.TabPages.Add(content.m_pageHost);
            }
            else
            {
                m_tabContents.TabPages.Remove(content.m_pageHost);
            }
            Visible = m_tabContents.TabPages.Count > 0;
            m_splitterResize.Visible = Visible;
            ApplyColors();
        }

        public bool Shows(Content content)
        {
            return m_tabContents.TabPages.Contains(content.m_pageHost);
        }

        public void ApplyColors()
        {
            BackColor = m_manager.BackColor;
            m_splitterResize.BackColor = m_manager.ResizeBarColor;
            m_tabContents.Font = m_manager.TabControlFont;
            m_labelCaption.Font = m_manager.CaptionFont;
            m_labelCaption.Height = m_manager.CaptionFont.Height + 4;
            m_labelCaption.BackColor = m_bActive ? m_manager.ActiveColor : m_manager.BackColor;
            m_labelCaption.ForeColor = m_bActive ? m_manager.ActiveTextColor : m_manager.InactiveTextColor;
            m_labelCaption.Text = (m_tabContents.SelectedTab == null) ? "" : m_tabContents.SelectedTab.Text;
        }
    }

    /// <summary>
    /// Docks contents on the sides of the host form. A right-click on a docking window raises
    /// ContextMenu with a menu of the contents; unless a handler cancels, the menu shows, and
    /// choosing a content shows or hides it.
    /// </summary>
    public class DockingManager
    {
        public event DockingContextMenuHandler ContextMenu;

        private Form m_formHost;
        private ContentCollection m_arContents = new ContentCollection();
        private Hashtable m_htWindows = new Hashtable();

        private Color m_colorBack;
        private Color m_colorInactiveText;
        private Color m_colorActive;
        private Color m_colorActiveText;
        private Color m_colorResizeBar;
        private Font m_fontCaption = SystemInformation.MenuFont;
        private Font m_fontTabControl = SystemInformation.MenuFont;

        public DockingManager(Form formHost)
        {
            m_formHost = formHost;
            ResetColors();
        }

        /// <summary>
        /// Shows the content in the docking window of that side of the host form, beside the
        /// contents already there; the window takes the content's width or height.
        /// </summary>
        public void DockContent(Content content, DockStyle eSide)
        {
            DockingWindow window = (DockingWindow)m_htWindows[eSide];

            if (window == null)
            {
                window = new DockingWindow(this, eSide);
                if (eSide == DockStyle.Left || eSide == DockStyle.Right)
                {
                    window.Width = content.m_sizeDocked.Width;
                }
                else
                {
                    window.Height = content.m_sizeDocked.Height + 2 * CaptionFont.Height + 16;
                }
                m_htWindows[eSide] = window;
                m_formHost.Controls.Add(window.m_splitterResize);
                m_formHost.Controls.Add(window);
            }

            content.m_window = window;
            window.ShowContent(content, true);
        }

        internal void ShowContextMenu(Point pointScreen)
        {
            PopupMenu popupMenu = new PopupMenu();
            CancelEventArgs e = new CancelEventArgs();

            for (int i = 0; i < m_arContents.Count; i++)
            {
                Content content = m_arContents[i];

                if (content.m_window != null)
                {
                    popupMenu.MenuCommands.Add(new MenuCommand(content.Title, delegate
                    {
                        content.m_window.ShowContent(content, !content.m_window.Shows(content));
                    })).Checked = content.m_window.Shows(content);
                }
            }

            if (ContextMenu != null)
            {
                ContextMenu(popupMenu, e);
            }
            if (!e.Cancel)
            {
                popupMenu.TrackPopup(pointScreen);
            }
        }

        private void ApplyColors()
        {
            foreach (DockingWindow window in m_htWindows.Values)
            {
                window.ApplyColors();
            }
        }

        public void ResetColors()
        {
            m_colorBack = SystemColors.Control;
            m_colorInactiveText = SystemColors.ControlText;
            m_colorActive = SystemColors.ActiveCaption;
            m_colorActiveText = SystemColors.ActiveCaptionText;
            m_colorResizeBar = SystemColors.Control;
            ApplyColors();
        }

        public ContentCollection Contents
        {
            get { return m_arContents; }
        }

        public Color BackColor
        {
            get { return m_colorBack; }
            set { m_colorBack = value; ApplyColors(); }
        }

        public Color InactiveTextColor
        {
            get { return m_colorInactiveText; }
            set { m_colorInactiveText = value; ApplyColors(); }
        }

        public Color ActiveColor
        {
            get { return m_colorActive; }
            set { m_colorActive = value; ApplyColors(); }
        }

        public Color ActiveTextColor
        {
            get { return m_colorActiveText; }
            set { m_colorActiveText = value; ApplyColors(); }
        }

        public Color ResizeBarColor
        {
            get { return m_colorResizeBar; }
            set { m_colorResizeBar = value; ApplyColors(); }
        }

        public Font CaptionFont
        {
            get { return m_fontCaption; }
            set { m_fontCaption = value; ApplyColors(); }
        }

        public Font TabControlFont
        {
            get { return m_fontTabControl; }
            set { m_fontTabControl = value; ApplyColors(); }
        }
    }
}
