// Stands in for the Crownwood Magic library's menus: only the members that MaChat calls, built
// on the Windows Forms tool strips.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.Magic.Menus
{
    /// <summary>
    /// How a popup menu appears. The stand-in shows every popup at once.
    /// </summary>
    public enum Animation
    {
        SlideCenter = 0
    }

    /// <summary>
    /// A menu item with its text, Click handler, check mark and sub-commands.
    /// </summary>
    public class MenuCommand
    {
        private ToolStripMenuItem m_itemHost;
        private MenuCommandCollection m_arCommands;

        public MenuCommand(string strText)
            : this(strText, null)
        {
        }

        public MenuCommand(string strText, EventHandler handler)
        {
            m_itemHost = new ToolStripMenuItem(strText);
            m_arCommands = new MenuCommandCollection(m_itemHost.DropDownItems);
            if (handler != null)
            {
                m_itemHost.Click += handler;
            }
        }

        public MenuCommandCollection MenuCommands
        {
            get
            {
                return m_arCommands;
            }
        }

        public bool Checked
        {
            get
            {
                return m_itemHost.Checked;
            }
            set
            {
                m_itemHost.Checked = value;
            }
        }

        internal ToolStripMenuItem Host
        {
            get
            {
                return m_itemHost;
            }
        }
    }

    public class MenuCommandCollection
    {
        private ArrayList m_arCommands = new ArrayList();
        private ToolStripItemCollection m_arItems;

        internal MenuCommandCollection(ToolStripItemCollection arItems)
        {
            m_arItems = arItems;
        }

        public MenuCommand Add(MenuCommand command)
        {
            m_arCommands.Add(command);
            m_arItems.Add(command.Host);
            return command;
        }

        public int Count
        {
            get
            {
                return m_arCommands.Count;
            }
        }

        public MenuCommand this[int nIndex]
        {
            get
            {
                return (MenuCommand)m_arCommands[nIndex];
            }
        }
    }

    /// <summary>
    /// Paints a menu with its colours: the open top-level item with the selected colours, the
    /// item under the mouse with the highlight colours, the rest with the text and back colours.
    /// </summary>
    internal class MenuRenderer : ToolStripProfessionalRenderer
    {
        public Color TextColor;
        public Color BackColor;
        public Color SelectedTextColor;
        public Color SelectedBackColor;
        public Color HighlightTextColor;
        public Color HighlightBackColor;

        public void ResetColors()
        {
            TextColor = SystemColors.MenuText;
            BackColor = SystemColors.Menu;
            SelectedTextColor = SystemColors.HighlightText;
            SelectedBackColor = SystemColors.Highlight;
            HighlightTextColor = SystemColors.HighlightText;
            HighlightBackColor = SystemColors.Highlight;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (Brush brushBack = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brushBack, e.AffectedBounds);
            }
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            using (Brush brushBack = new SolidBrush(e.Item.Pressed ? SelectedBackColor : (e.Item.Selected ? HighlightBackColor : BackColor)))
            {
                e.Graphics.FillRectangle(brushBack, new Rectangle(Point.Empty, e.Item.Size));
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = e.Item.Pressed ? SelectedTextColor : (e.Item.Selected ? HighlightTextColor : TextColor);
            base.OnRenderItemText(e);
        }
    }
}
