/*
 * Defines the envelope that channels send and handle, holding a type, a channel name, a payload
 * and a sender endpoint, and MessageEventArgs, which hands one envelope to event handlers.
 */
namespace ChatLibrary
{
    using System;

    /// <summary>
    /// Marked Serializable, so whatever is stored in Object must be serializable too for a header
    /// to be serialized.
    /// </summary>
    [Serializable]
    public class MessageHeader
    {
        private string m_strChannel;
        private MessageType m_eType;
        private object m_obObject;
        private System.Net.IPEndPoint m_ipeSender;

        public MessageHeader(MessageType eType)
        {
            this.m_eType = eType;
        }

        /// <summary>
        /// Leaves Type at the enum's default value and every other field null.
        /// </summary>
        public MessageHeader()
        {
        }

        public MessageType Type
        {
            get
            {
                return this.m_eType;
            }
            set
            {
                this.m_eType = value;
            }
        }

        public object Object
        {
            get
            {
                return this.m_obObject;
            }
            set
            {
                this.m_obObject = value;
            }
        }

        /// <summary>
        /// Channel compares this with the local user's endpoint to recognise its own messages.
        /// </summary>
        public System.Net.IPEndPoint Sender
        {
            get
            {
                return this.m_ipeSender;
            }
            set
            {
                this.m_ipeSender = value;
            }
        }

        /// <summary>
        /// Must equal a channel's Name for that channel's MessageHandler to act on the header.
        /// </summary>
        public string Channel
        {
            get
            {
                return this.m_strChannel;
            }
            set
            {
                this.m_strChannel = value;
            }
        }
    }

    public class MessageEventArgs : EventArgs
    {
        private MessageHeader m_msgMessage;

        public MessageEventArgs()
        {
        }

        public MessageEventArgs(MessageHeader msgMessage)
        {
            this.m_msgMessage = msgMessage;
        }

        public MessageHeader Message
        {
            get
            {
                return this.m_msgMessage;
            }
            set
            {
                this.m_msgMessage = value;
            }
        }
    }
}
