// Stands in for the Crownwood Magic library's menu bar: only the members that MaChat calls,
// built on the Windows Forms menu strip.
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.Magic.Menus
{
    /// <summary>
    /// The form's menu bar: shows its commands, opens their sub-commands and runs their Click
    /// handlers, all drawn with the bar's colours.
    /// </summary>
    public class MenuControl : MenuStrip
    {
        private MenuRenderer m_renderer = new MenuRenderer();
        private MenuCommandCollection m_arCommands;

        public MenuControl()
        {
            m_arCommands = new MenuCommandCollection(Items);
            Renderer = m_renderer;
            ResetColors();
        }

        /// <summary>
        /// The drop-down of each command is painted by the bar's renderer as well.
        /// </summary>
        protected override void OnItemAdded(ToolStripItemEventArgs e)
        {
            base.OnItemAdded(e);
            ((ToolStripMenuItem)e.Item).DropDown.Renderer = m_renderer;
        }

        public void ResetColors()
        {
            m_renderer.ResetColors();
            Invalidate();
        }

        public MenuCommandCollection MenuCommands
        {
            get
            {
                return m_arCommands;
            }
        }

        public Color TextColor
        {
            get { return m_renderer.TextColor; }
            set { m_renderer.TextColor = value; Invalidate(); }
        }

        public new Color BackColor
        {
            get { return m_renderer.BackColor; }
            set { m_renderer.BackColor = value; Invalidate(); }
        }

        public Color SelectedTextColor
        {
            get { return m_renderer.SelectedTextColor; }
            set { m_renderer.SelectedTextColor = value; }
        }

        public Color SelectedBackColor
        {
            get { return m_renderer.SelectedBackColor; }
            set { m_renderer.SelectedBackColor = value; }
        }

        public Color HighlightTextColor
        {
            get { return m_renderer.HighlightTextColor; }
            set { m_renderer.HighlightTextColor = value; }
        }

        public Color HighlightBackColor
        {
            get { return m_renderer.HighlightBackColor; }
            set { m_renderer.HighlightBackColor = value; }
        }
    }

    /// <summary>
    /// A context menu: shows its commands at a point on the screen with its colours and runs the
    /// chosen command's Click handler.
    /// </summary>
    public class PopupMenu
    {
        private ContextMenuStrip m_menuHost = new ContextMenuStrip();
        private MenuRenderer m_renderer = new MenuRenderer();
        private MenuCommandCollection m_arCommands;
        private Animation m_eAnimateStyle;

        public PopupMenu()
        {
            m_renderer.ResetColors();
            m_menuHost.Renderer = m_renderer;
            m_menuHost.ShowCheckMargin = true;
            m_menuHost.ShowImageMargin = false;
            m_arCommands = new MenuCommandCollection(m_menuHost.Items);
        }

        public void TrackPopup(Point pointScreen)
        {
            m_menuHost.Show(pointScreen);
        }

        public MenuCommandCollection MenuCommands
        {
            get { return m_arCommands; }
        }

        public Animation AnimateStyle
        {
            get { return m_eAnimateStyle; }
            set { m_eAnimateStyle = value; }
        }

        public Color TextColor
        {
            get { return m_renderer.TextColor; }
            set { m_renderer.TextColor = value; }
        }

        public Color BackColor
        {
            get { return m_renderer.BackColor; }
            set { m_renderer.BackColor = value; }
        }

        public Color HighlightTextColor
        {
            get { return m_renderer.HighlightTextColor; }
            set { m_renderer.HighlightTextColor = value; }
        }

        public Color HighlightColor
        {
            get { return m_renderer.HighlightBackColor; }
            set { m_renderer.HighlightBackColor = value; }
        }
    }
}
