// Stands in for the Crownwood Magic library's tab control: only the members that MaChat calls,
// built on the Windows Forms tab control.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.Magic.Controls
{
    /// <summary>
    /// A page of a TabControl: its title and the control it shows.
    /// </summary>
    public class TabPage
    {
        private System.Windows.Forms.TabPage m_pageHost;
        private Control m_control;

        public TabPage(string strTitle, Control control)
        {
            m_control = control;
            m_pageHost = new System.Windows.Forms.TabPage(strTitle);
            control.Dock = DockStyle.Fill;
            m_pageHost.Controls.Add(control);
        }

        public string Title
        {
            get
            {
                return m_pageHost.Text;
            }
            set
            {
                m_pageHost.Text = value;
            }
        }

        public Control Control
        {
            get
            {
                return m_control;
            }
        }

        internal System.Windows.Forms.TabPage Host
        {
            get
            {
                return m_pageHost;
            }
        }
    }

    public class TabPageCollection
    {
        private ArrayList m_arPages = new ArrayList();
        private System.Windows.Forms.TabControl m_tabHost;

        internal TabPageCollection(System.Windows.Forms.TabControl tabHost)
        {
            m_tabHost = tabHost;
        }

        public void Add(TabPage tabPage)
        {
            m_arPages.Add(tabPage);
            m_tabHost.TabPages.Add(tabPage.Host);
        }

        public int Count
        {
            get
            {
                return m_arPages.Count;
            }
        }

        public TabPage this[int nIndex]
        {
            get
            {
                return (TabPage)m_arPages[nIndex];
            }
        }

        internal int IndexOf(TabPage tabPage)
        {
            return m_arPages.IndexOf(tabPage);
        }
    }

    /// <summary>
    /// Shows its pages as tabs, drawn with TextColor on BackColor in the control's Font, and
    /// raises SelectionChanged when another page is selected.
    /// </summary>
    public class TabControl : Control
    {
        public event EventHandler SelectionChanged;

        private System.Windows.Forms.TabControl m_tabHost;
        private TabPageCollection m_arPages;
        private Color m_colorText = SystemColors.ControlText;

        /// <summary>
        /// The stub builds on the Windows Forms tab control with owner-drawn tabs that show only
        /// the title text, in TextColor on BackColor; it does not imitate the appearance styles of
        /// the Crownwood Magic tab control.
        /// </summary>
        public TabControl()
        {
            m_tabHost = new System.Windows.Forms.TabControl();
            m_tabHost.Dock = DockStyle.Fill;
            m_tabHost.DrawMode = TabDrawMode.OwnerDrawFixed;
            m_tabHost.DrawItem += new DrawItemEventHandler(OnDrawItem);
            m_tabHost.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            Controls.Add(m_tabHost);

            m_arPages = new TabPageCollection(m_tabHost);
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            using (Brush brushBack = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brushBack, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, m_tabHost.TabPages[e.Index].Text, Font, e.Bounds, m_colorText);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            m_tabHost.Invalidate();
        }

        public TabPageCollection TabPages
        {
            get
            {
                return m_arPages;
            }
        }

        /// <summary>
        /// Null while there are no pages.
        /// </summary>
        public TabPage SelectedTab
        {
            get
            {
                return (m_tabHost.SelectedIndex < 0) ? null : m_arPages[m_tabHost.SelectedIndex];
            }
            set
            {
                m_tabHost.SelectedIndex = m_arPages.IndexOf(value);
            }
        }

        public Color TextColor
        {
            get
            {
                return m_colorText;
            }
            set
            {
                m_colorText = value;
                m_tabHost.Invalidate();
            }
        }
    }
}
