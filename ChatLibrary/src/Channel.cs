/*
 * Represents one named channel on a parent Chat. It keeps the member endpoints it has heard from,
 * stamps outgoing MessageHeaders with its name and passes them to the parent for sending, and
 * turns incoming headers for its name into events. MessageHandler takes incoming headers, updates
 * Users on Join, Leave, Refresh and UserInfo, and answers Join, Refresh and CheckTopic itself.
 * Join registers the channel in the parent's ChannelCollection; Leave removes it and drops the
 * parent, so no sending call may follow Leave. ChannelCollection holds the channels, matches them
 * by name and raises Changed on each edit.
 */
namespace ChatLibrary
{
    using System;
    using System.Collections;
    using ChatLibrary.Collections;

    public class Channel : IEnumerable
    {
        public event MessageEventHandler UserJoinMsg;

        public event MessageEventHandler UserLeaveMsg;

        public event MessageEventHandler UserUpdateMsg;

        public event MessageEventHandler TextMsg;

        public event MessageEventHandler ImageMsg;

        public event ChangeEventHandler TopicChanged;

        public event MessageEventHandler UnknownMsg;

        public event MessageEventHandler NotHandledMsg;

        /// <summary>
        /// Holds member endpoints, not UserInfo objects. An endpoint is added when its Join,
        /// Refresh or UserInfo header is handled and removed on Leave.
        /// </summary>
        private ChatLibrary.Collections.UserCollection m_arUsers;
        private ChannelConnectionType m_eType;
        private string m_strName;
        private string m_strTopic;
        /// <summary>
        /// Set by the constructor and cleared by Leave. Every send and the self-check in
        /// MessageHandler go through it.
        /// </summary>
        private Chat m_chatParent;

        private object m_objTag;

        /// <summary>
        /// The channel starts with no members and the Auto connection type; Join registers it with
        /// the parent chat.
        /// </summary>
        public Channel(Chat chat, string strName)
        {
            this.m_chatParent = chat;
            this.m_strName = strName;
            this.m_arUsers = new ChatLibrary.Collections.UserCollection();
            this.m_eType = ChannelConnectionType.Auto;
        }

        /// <summary>
        /// Channels are equal when their names match, so collection lookups treat two instances
        /// with one name as the same channel. Only the exact Channel type matches, not a subclass.
        /// </summary>
        public override bool Equals(object @object)
        {
            if (@object.GetType() == typeof(Channel))
            {
                return this.Name.Equals(((Channel) @object).Name);
            }
            return false;
        }

        public override string ToString()
        {
            return m_strName;
        }

        /// <summary>
        /// Registers the channel before announcing it. The Join goes out with Channel set to Name
        /// through the parent's Send without an endpoint, and the method returns the channel's
        /// index in the parent's ChannelCollection.
        /// </summary>
        public int Join()
        {
            int nNew;
            MessageHeader msgChannel;

            nNew = this.m_chatParent.Channels.Add(this);

            msgChannel = new MessageHeader(MessageType.Join);
            msgChannel.Channel = Name;
            m_chatParent.Send(msgChannel);

            return nNew;
        }

        /// <summary>
        /// Order matters: the Leave goes out through this.Send while the parent is still set. Then
        /// the channel is removed from the parent's list by name, and the parent reference is
        /// cleared.
        /// </summary>
        public void Leave()
        {
            Send(new MessageHeader(MessageType.Leave));

            m_chatParent.Channels.Remove(this);
            m_chatParent = null;
        }

        /// <summary>
        /// Empties Users and asks the channel again. Each member that handles the Refresh records
        /// the asker and replies UserInfo directly, and handling those replies adds the members
        /// back.
        /// </summary>
        public void Refresh()
        {
            Users.Clear();
            
            MessageHeader msgChannel;
            
            msgChannel = new MessageHeader(MessageType.Refresh);
            Send(msgChannel);
        }

        /// <summary>
        /// Members other than the asker answer directly with a CheckTopicResponse carrying their
        /// Topic.
        /// </summary>
        public void CheckTopic()
        {
            MessageHeader msgChannel;
            msgChannel = new MessageHeader(MessageType.CheckTopic);
            Send(msgChannel);
        }

        /// <summary>
        /// Goes straight to the guest endpoint. The channel name rides in Object, and unlike the
        /// other sends here, the header's Channel stays unset.
        /// </summary>
        public void Invite(System.Net.IPEndPoint ipeGuest)
        {
            MessageHeader msgChannel;
            
            msgChannel = new MessageHeader(MessageType.Invite);
            msgChannel.Object = Name;
            m_chatParent.Send(msgChannel, ipeGuest);
        }

        /// <summary>
        /// Stamps the channel name on the header in place and hands it to the parent's Send without
        /// an endpoint.
        /// </summary>
        public void Send(MessageHeader msgMessage)
        {
            msgMessage.Channel = Name;
            m_chatParent.Send(msgMessage);
        }

        /// <summary>
        /// Auto sends directly to each member when there are 3 or fewer, and uses the
        /// multicast group otherwise. For example, 3 members get 3 datagrams, while 4 members get 1
        /// multicast send.
        /// </summary>
        public void Send(MessageHeader msgMessage, ChannelConnectionType eType)
        {
            int i;

            // A ChannelConnectionType value other than these three sends nothing.
            switch (eType)
            {
                case ChannelConnectionType.MulticastGroup:
                    Send(msgMessage);
                    break;
                case ChannelConnectionType.Direct:
                    for (i = 0; i < Users.Count; i++)
                    {
                        Send(msgMessage, Users[i]);
                    }
                    break;
                case ChannelConnectionType.Auto:
                    // An empty Users list also takes this branch, so Auto sends nothing until
                    // members are known.
                    if (Users.Count <= 3)
                    {
                        for (i = 0; i < Users.Count; i++)
                        {
                            Send(msgMessage, Users[i]);
                        }
                    }
                    else
                    {
                        Send(msgMessage);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stamps the name the same way, but the parent delivers the header to one endpoint.
        /// </summary>
        public void Send(MessageHeader msgMessage, System.Net.IPEndPoint ipeRemoteHost)
        {
            msgMessage.Channel = Name;
            m_chatParent.Send(msgMessage, ipeRemoteHost);
        }

        /// <summary>
        /// Wraps the text in a Text header and sends it by the channel's ConnectionType, which is
        /// Auto unless it has been changed.
        /// </summary>
        public void Send(string strText)
        {
            MessageHeader msgChannel;

            msgChannel = new MessageHeader(MessageType.Text);
            msgChannel.Object = strText;

            Send(msgChannel, ConnectionType);
        }

        /// <summary>
        /// Acts only on headers whose Channel equals Name. bMySelf compares the sender with the
        /// local user's endpoint, so the channel's own messages are neither answered nor reapplied.
        /// </summary>
        public virtual void MessageHandler(object sender, MessageHeader msg)
        {
            bool bMySelf;

            bMySelf = msg.Sender.Equals(m_chatParent.LocalUser.EndPoint);

            if (msg.Channel.Equals(Name))
            {
                switch (msg.Type)
                {
                    case MessageType.Unknown:
                        if (this.UnknownMsg != null)
                        {
                            this.UnknownMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    case MessageType.Join:
                        // Records the joiner. An endpoint already present is replaced by the equal
                        // one, so no duplicate arises.
                        Users.Update(msg.Sender);

                        // Existing members reply UserInfo straight to the newcomer so it can list
                        // them. This user's own Join gets no reply.
                        if (!bMySelf)
                        {
                            MessageHeader msgRefresh;
                            msgRefresh = new MessageHeader(MessageType.UserInfo);
                            Send(msgRefresh, msg.Sender);
                        }

                        if (this.UserJoinMsg != null)
                        {
                            this.UserJoinMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    case MessageType.Leave:
                        // Removing an endpoint that is not listed leaves Users unchanged.
                        Users.Remove(msg.Sender);

                        if (this.UserLeaveMsg != null)
                        {
                            this.UserLeaveMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    case MessageType.Refresh:
                        // Refresh raises no event. The asker is recorded and gets a direct
                        // UserInfo reply, even when the asker is this user.
                        Users.Update(msg.Sender);

                        MessageHeader msgUserInfo;
                        msgUserInfo = new MessageHeader(MessageType.UserInfo);
                        Send(msgUserInfo, msg.Sender);
                        break;
                    case MessageType.UserInfo:
                        Users.Update(msg.Sender);

                        if (this.UserUpdateMsg != null)
                        {
                            this.UserUpdateMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    case MessageType.Invite:
                        // Invites are handed on to NotHandledMsg.
                        if (this.NotHandledMsg != null)
                        {
                            this.NotHandledMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    case MessageType.Topic:
                        // A Topic header from another member is applied through the Topic setter,
                        // so TopicChanged fires only on a real change. One from this user is
                        // ignored.
                        if (!bMySelf)
                        {
                            Topic = (string)msg.Object;
                        }
                        break;
                    case MessageType.CheckTopic:
                        // Only other members answer, directly to the asker, with the current
                        // Topic, which may be null.
                        if (!bMySelf)
                        {
                            MessageHeader msgTopic;
                            msgTopic = new MessageHeader(MessageType.CheckTopicResponse);
                            msgTopic.Object = Topic;
                            Send(msgTopic, msg.Sender);
                        }
                        break;
                    case MessageType.CheckTopicResponse:
                        // Response mode applies the reply only when no topic is known yet.
                        ChangeTopic((string) msg.Object, true);
                        break;
                    case MessageType.Text:
                        if (this.TextMsg != null)
                        {
                            this.TextMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    case MessageType.Image:
                        if (this.ImageMsg != null)
                        {
                            this.ImageMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                    // Any other type also goes to NotHandledMsg.
                    default:
                        if (this.NotHandledMsg != null)
                        {
                            this.NotHandledMsg(this, new MessageEventArgs { Message = msg });
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// A response (bResponse true) only fills a topic the channel does not have yet, since
        /// several members may answer one CheckTopic; a local assignment or a Topic message always
        /// applies. TopicChanged fires only when the topic really changes.
        /// </summary>
        public void ChangeTopic(string strTopic, bool bResponse)
        {
            string strOld;

            if (bResponse && (this.m_strTopic != null))
            {
                return;
            }

            strOld = this.m_strTopic;
            this.m_strTopic = strTopic;

            // String.Equals accepts nulls, so null to null fires nothing. Null to a text, as on
            // the first accepted response, fires with OldObject null.
            if (!String.Equals(strOld, strTopic) && (this.TopicChanged != null))
            {
                this.TopicChanged(this, new ChangeEventArgs { OldObject = strOld, NewObject = strTopic });
            }
        }

        /// <summary>
        /// Enumerates member endpoints (IPEndPoint), not UserInfo objects.
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            return m_arUsers.GetEnumerator();
        }

        public ChannelConnectionType ConnectionType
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

        /// <summary>
        /// Renaming changes which incoming headers match, and how Equals and ChannelFromName see
        /// this channel.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_strName;
            }
            set
            {
                this.m_strName = value;
            }
        }

        /// <summary>
        /// Setting goes through ChangeTopic as a local change, so it always applies and fires
        /// TopicChanged when the value differs. It sends nothing.
        /// </summary>
        public string Topic
        {
            get
            {
                return this.m_strTopic;
            }
            set
            {
                ChangeTopic(value, false);
            }
        }

        public object Tag
        {
            get
            {
                return this.m_objTag;
            }
            set
            {
                this.m_objTag = value;
            }
        }

        /// <summary>
        /// Returns the live list, which Refresh clears and MessageHandler edits.
        /// </summary>
        public ChatLibrary.Collections.UserCollection Users
        {
            get
            {
                return m_arUsers;
            }
        }

        /// <summary>
        /// Null after Leave.
        /// </summary>
        public Chat Chat
        {
            get
            {
                return this.m_chatParent;
            }
        }
    }
}

namespace ChatLibrary.Collections
{
    using System;
    using System.Collections;

    /// <summary>
    /// Keeps channels in insertion order. Contains, IndexOf and Remove use Channel.Equals, so they
    /// match by name.
    /// </summary>
    public class ChannelCollection : IEnumerable
    {
        public event EventHandler Changed;

        private ArrayList m_arChannels;

        public ChannelCollection()
        {
            m_arChannels = new ArrayList();
        }

        /// <summary>
        /// Scans in order and returns the first channel whose name equals strName exactly
        /// (case-sensitive), or null.
        /// </summary>
        public Channel ChannelFromName(string strName)
        {
            int i;

            for (i = 0; i < m_arChannels.Count; i++)
            {
                if (((Channel) m_arChannels[i]).Name.Equals(strName))
                {
                    return (Channel) m_arChannels[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the index of the new channel; Changed fires after the add.
        /// </summary>
        public int Add(Channel chChannel)
        {
            int nIndex;

            nIndex = this.m_arChannels.Add(chChannel);
            RaiseEvent();

            return nIndex;
        }

        public int IndexOf(Channel chChannel)
        {
            return this.m_arChannels.IndexOf(chChannel);
        }

        public bool Contains(Channel chChannel)
        {
            return this.m_arChannels.Contains(chChannel);
        }

        /// <summary>
        /// Changed fires after clearing, even when the list was already empty.
        /// </summary>
        public void Clear()
        {
            this.m_arChannels.Clear();
            RaiseEvent();
        }

        /// <summary>
        /// Removes the first channel equal by name. Changed fires even when none matched.
        /// </summary>
        public void Remove(Channel chChannel)
        {
            this.m_arChannels.Remove(chChannel);
            RaiseEvent();
        }

        /// <summary>
        /// An index out of range throws from the list before Changed fires.
        /// </summary>
        public void RemoveAt(int nIndex)
        {
            this.m_arChannels.RemoveAt(nIndex);
            RaiseEvent();
        }

        public virtual IEnumerator GetEnumerator()
        {
            return this.m_arChannels.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return this.m_arChannels.Count;
            }
        }

        /// <summary>
        /// Read-only indexer. The cast holds because Add, which takes a Channel, is the only way
        /// items enter.
        /// </summary>
        public Channel this[int index]
        {
            get
            {
                return (Channel) this.m_arChannels[index];
            }
        }

        /// <summary>
        /// Raises Changed synchronously with empty EventArgs, so handlers learn that the list
        /// changed but not how.
        /// </summary>
        private void RaiseEvent()
        {
            if (this.Changed != null)
            {
                this.Changed(this, new System.EventArgs());
            }
        }
    }
}
