using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

using ChatLibrary;

namespace MaChat
{
	/// <summary>
	/// Provides a class which defines a UI Page of a chat Channel in the
	/// MaChat application.
	/// </summary>
	public class ChannelPage : Panel
	{
        private ChannelBrowser m_browserChannel;
        private TextBox m_txtMessage;
        private Label m_labelHider;

        /// <summary>
        /// Creates the page of a Channel: its history above and the message box at the bottom.
        /// </summary>
        public ChannelPage(Channel channel)
        {
            m_browserChannel = new ChannelBrowser(channel);
            m_txtMessage = new TextBox();
            m_txtMessage.Dock = DockStyle.Bottom;
            m_labelHider = new Label();

            Controls.Add(m_labelHider);
            Controls.Add(m_browserChannel);
            Controls.Add(m_txtMessage);

            Resize += new EventHandler(OnResize);
            m_txtMessage.KeyPress += new KeyPressEventHandler(OnTxtBoxKeyPress);
        }

        /// <summary>
        /// Gets reference to the ChannelBrowser Browser Control which displays
        /// the Channel History.
        /// </summary>
        public ChannelBrowser ChannelBrowser
        {
            get
            {
                return m_browserChannel;
            }

            set
            {
                m_browserChannel = value;
            }
        }

        /// <summary>
        /// Gets reference to the chat Message Text Editing Control.
        /// </summary>
        public TextBox MessageTextBox
        {
            get
            {
                return m_txtMessage;
            }
        }

        /// <summary>
        /// Defines the Panel's NewMessage event Method.
        /// </summary>
        public event KeyPressEventHandler NewMessage;

        /// <summary>
        /// Defines the Panel's resizing routine - Is called when this ChannelPage instance
        /// is resized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		protected void OnResize(object sender, EventArgs e)
		{
			// Both controls must exist before layout, since the page can be resized before its
			// children are created.
			if (m_browserChannel != null && m_txtMessage != null)
			{
				// The browser is set one pixel outside the panel on the left, top and right, which
				// hides its own border, and it ends one pixel above the message box.
				m_browserChannel.SetBounds(-1, -1, Width + 2, m_txtMessage.Top - 1);
				// The one-pixel label sits over the browser's bottom edge so that edge never shows
				// above the message box.
				m_labelHider.SetBounds(-1, m_browserChannel.Bottom - 1, Width, 1);
			}
		}

        /// <summary>
        /// Provides the TextBox key press routine - Calls the New Message event routine which is
        /// accessed by the client.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnTxtBoxKeyPress(object sender, KeyPressEventArgs e)
		{
            // Key presses are only passed on when a handler is attached; with none, the key press
            // is ignored here.
            if (NewMessage != null)
            {
                NewMessage(this, e);
            }
		}
	}
}
