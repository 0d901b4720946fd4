/*
 * Shows a received note read-only, with Reply and Cancel buttons. The window shape comes from
 * NoteWrite.LayoutNote, the same layout as the compose window. The caller sets Chat and
 * Destination and then calls Show with the title, description, text and button labels. Reply
 * passes both properties to MainForm.WriteNote and closes this window; Cancel only closes it.
 */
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

        public NoteRead()
        {
            m_labelDescription = new Label();
            m_txtNote = new TextBox();
            // LayoutNote later makes this box multiline with a vertical scroll bar, so a long note
            // can be scrolled but not edited.
            m_txtNote.ReadOnly = true;
            m_buttonReply = new Button();
            m_buttonCancel = new Button();

            m_buttonReply.Click += new EventHandler(OnReply);
            m_buttonCancel.Click += new EventHandler(OnCancel);
            // Reply goes in the left slot (x 156) and Cancel in the right slot (x 237).
            NoteWrite.LayoutNote(this, m_labelDescription, m_txtNote, m_buttonReply, m_buttonCancel);
        }

        /// <summary>
        /// This hides Form.Show, so labels and the note are set before the window appears, and
        /// focus goes to Reply afterwards.
        /// </summary>
        public void Show(string strTitle, string strDescription, string strText, string strReply, string strCancel)
        {
            Text = strTitle;
            m_txtNote.Text = strText;
            m_labelDescription.Text = strDescription;
            m_buttonReply.Text = strReply;
            m_buttonCancel.Text = strCancel;
            base.Show();
            m_buttonReply.Select();
        }

        /// <summary>
        /// Opens a note to the sender with the same Chat, and closes this one.
        /// </summary>
        private void OnReply(object sender, EventArgs e)
        {
            // Chat and Destination are read at click time and default to null, so they must be set
            // before the user can press Reply.
            MainForm.WriteNote(Chat, Destination);
            this.Close();
        }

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
        private TextBox m_txtNote;
        private Button m_buttonReply;
        private Button m_buttonCancel;
    }
}
