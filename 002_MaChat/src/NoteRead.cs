using System;
using System.Net;
using System.Windows.Forms;

using ChatLibrary;

namespace MaChat
{
    public class NoteRead : Form
    {
        private IPEndPoint m_ipeDestination = null;
        private Chat m_chChat = null;

        /// <summary>
        /// This hides Form.Show and does nothing, so calling it through a NoteRead reference
        /// neither fills in nor shows the window.
        /// </summary>
        public void Show(string strTitle, string strDescription, string strText, string strReply, string strCancel)
        {
        }

        private void OnReply(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cancel only closes the window and sends nothing.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            this.Close();
        }

        public IPEndPoint Destination
        {
            get
            {
                return m_ipeDestination;
            }

            set
            {
                m_ipeDestination = value;
            }
        }

        public Chat Chat
        {
            get
            {
                return m_chChat;
            }

            set
            {
                m_chChat = value;
            }
        }

        private Label m_labelDescription;
        private Button m_buttonReply;
        private Button m_buttonCancel;
    }
}
