using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MaChat.Controls
{
	/// <summary>
	/// Used to add a simple toolbar to the interface.
	/// </summary>
	public class ToolBar : Panel
	{
        private VScrollBar m_scrollBar;

        /// <summary>
        /// The scroll bar stands on the right, hidden until the buttons overflow.
        /// </summary>
        public ToolBar()
        {
            m_scrollBar = new VScrollBar();
            m_scrollBar.Dock = DockStyle.Right;
            m_scrollBar.Visible = false;
            m_scrollBar.Scroll += new ScrollEventHandler(OnScroll);
            base.Controls.Add(m_scrollBar);
        }

        /// <summary>
        /// Provides a method to add a new button to the ToolBar instance.
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="image"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public Button AddButton(string strText, Image image, EventHandler e)
		{
			// The caller gets the button back so it can be changed later; the click handler may be
			// null.
			Button button = null;
				
			button = new Button();
			button.Image = image;
			button.ImageAlign = ContentAlignment.MiddleLeft;
			button.TextAlign = ContentAlignment.MiddleRight;
            button.Text = strText;
			button.Height = 20;
            button.FlatStyle = FlatStyle.Flat;
            // SetStyle is protected on Control, so reflection is used to make the button not
            // selectable, which keeps focus from moving to the toolbar on click.
            typeof(Control).GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(button, new object[] { ControlStyles.Selectable, false });
            button.Click += e;
            base.Controls.Add(button);

			return button;
		}

		/// <summary>
		/// Lays out the ToolBar
		/// </summary>
		/// <param name="levent"></param>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			int nControl;
			Control control = null;
            int nBottom;

			// The scroll bar is hidden by default and shown again only when the buttons overflow
			// the panel's height.
			m_scrollBar.Visible = false;

			// The scroll bar always counts as one control, so layout runs only when there is at
			// least one button besides it.
			if (this.Controls.Count > 1)
			{
				SuspendLayout();
				nBottom = 0;
				for (nControl = 0; nControl < this.Controls.Count; nControl++)
				{
					control = this.Controls[nControl];

					if (control == m_scrollBar)
						continue;

					control.Top = nBottom;
					// Each control starts one pixel above the previous bottom so adjacent borders
					// overlap; with two 20-pixel buttons the tops are 0 and 19.
					nBottom = control.Bottom - 1;
					control.Left = 0;
					control.Width = this.Width;
				}

				// When the stacked height passes the panel height, every button is narrowed by the
				// scroll bar's width to make room for it.
				if (nBottom > this.Height)
				{
					for (nControl = 0; nControl < this.Controls.Count; nControl++)
					{
						control = this.Controls[nControl];

						if (control == m_scrollBar)
							continue;

						control.Width = control.Width - m_scrollBar.Width;
					}
					m_scrollBar.Visible = true;
					m_scrollBar.Minimum = 0;
					// The maximum is the total stacked height, so the scroll value is a pixel
					// offset into the button stack.
					m_scrollBar.Maximum = nBottom;
				}

				ResumeLayout(false);
				m_scrollBar.PerformLayout();
			}


			base.OnLayout(levent);
		}


		/// <summary>
		/// Handles scroll event for the ToolBar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnScroll(object sender, ScrollEventArgs e)
		{
			int nControl;
			Control control = null;
			int nTop;

			SuspendLayout();
			if (this.Controls.Count > 0)
			{
				// Buttons are shifted up by the scroll value and restacked with the same one-pixel
				// overlap that layout uses.
				nTop = -m_scrollBar.Value;
				for (nControl = 0; nControl < this.Controls.Count; nControl++)
				{
					control = this.Controls[nControl];
					if (control == m_scrollBar)
						continue;

					control.Top = nTop;
					nTop = control.Bottom - 1;
				}
			}
			ResumeLayout(false);
		}
	}
}
