/*
 * Composes a note and sends it through a Chat to one endpoint. The constructor builds the controls
 * and hands them to the static LayoutNote, which NoteRead also calls so both windows share one
 * shape. The caller sets Chat and Destination and then calls Show. Send wraps the box's text in a
 * Note MessageHeader, passes it to Chat.Send with Destination, and closes the window; Cancel
 * closes it without sending.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using ChatLibrary;

namespace MaChat
{
    public class NoteWrite : Form
    {
        private IPEndPoint m_ipeDestination = null;
        private Chat m_chChat = null;

        public NoteWrite()
        {
            m_labelDescription = new Label();
            m_txtNote = new TextBox();
            m_buttonSend = new Button();
            m_buttonCancel = new Button();

            m_buttonSend.Click += new EventHandler(OnSend);
            m_buttonCancel.Click += new EventHandler(OnCancel);
            LayoutNote(this, m_labelDescription, m_txtNote, m_buttonSend, m_buttonCancel);
        }

        /// <summary>
        /// Lays out a note window, written or read: the description above the note box, and the
        /// two buttons below it on the right.
        /// </summary>
        internal static void LayoutNote(Form formNote, Label labelDescription, TextBox txtNote, Button buttonLeft, Button buttonRight)
        {
            // Every bound below fits this 320x200 client area with 8-pixel side margins: 8 + 304 +
            // 8 = 320.
            formNote.ClientSize = new Size(320, 200);

            labelDescription.SetBounds(8, 8, 304, 20);
            txtNote.Multiline = true;
            txtNote.ScrollBars = ScrollBars.Vertical;
            // The note box spans y 32 to 156, which leaves an 8-pixel gap above the buttons; the
            // buttons run from 164 to 190.
            txtNote.SetBounds(8, 32, 304, 124);
            // Anchoring on all four sides makes the note box take up any change in window size,
            // while the label stays fixed at the top left.
            txtNote.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // The left button spans x 156 to 231, then a 6-pixel gap, and the right button spans
            // 237 to 312, ending level with the note box's right edge.
            buttonLeft.SetBounds(156, 164, 75, 26);
            buttonLeft.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonRight.SetBounds(237, 164, 75, 26);
            buttonRight.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            formNote.Controls.AddRange(new Control[] { labelDescription, txtNote, buttonLeft, buttonRight });
        }

        public void Show(string strTitle, string strDescription, string strText, string strSend, string strCancel)
        {
            Text = strTitle;
            m_txtNote.Text = strText;
            m_labelDescription.Text = strDescription;
            m_buttonSend.Text = strSend;
            m_buttonCancel.Text = strCancel;
            base.Show();
            // Focus goes to the note box so the user can type at once; NoteRead focuses its Reply
            // button instead.
            m_txtNote.Select();
        }

        private void OnSend(object sender, EventArgs e)
        {
            MessageHeader message = null;

            message = new MessageHeader(MessageType.Note);
            message.Object = m_txtNote.Text;
            // Chat and Destination start as null and must be set before Send is pressed. If Send
            // throws, Close is not reached and the window stays open.
            Chat.Send(message, Destination);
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
        private Button m_buttonSend;
        private Button m_buttonCancel;
    }
}
