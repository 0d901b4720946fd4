using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using ChatLibrary;

namespace MaChat
{
	/// <summary>
	/// Stands between the Chat, whose events come on its listener thread, and the window: passes
	/// the Chat's user, invite and note events on on the owner's thread, and turns what happens in
	/// the channels it creates into HTML for their histories.
	/// </summary>
	public class ChatProxy
	{
		public event MessageEventHandler UserJoinMsg;
		public event MessageEventHandler UserLeaveMsg;
		public event MessageEventHandler UserUpdateMsg;
		public event MessageEventHandler InviteMsg;
		public event MessageEventHandler NoteMsg;
		public event HTMLChangeEventHandler HTMLChange;

		private Control m_controlOwner;
		private Chat m_chat;
		// The channel named in the last invite from each user.
		private Hashtable m_htInvites = Hashtable.Synchronized(new Hashtable());

		public ChatProxy(Control owner)
		{
			m_controlOwner = owner;
			m_chat = new Chat();

			m_chat.UserJoinMsg += delegate(object sender, MessageEventArgs e) { RaiseEvent(UserJoinMsg, e); };
			m_chat.UserLeaveMsg += delegate(object sender, MessageEventArgs e) { RaiseEvent(UserLeaveMsg, e); };
			m_chat.UserUpdateMsg += delegate(object sender, MessageEventArgs e) { RaiseEvent(UserUpdateMsg, e); };
			m_chat.NoteMsg += delegate(object sender, MessageEventArgs e) { RaiseEvent(NoteMsg, e); };
			m_chat.InviteMsg += delegate(object sender, MessageEventArgs e)
			{
				m_htInvites[e.Message.Sender] = e.Message.Object;
				RaiseEvent(InviteMsg, e);
			};
		}

		/// <summary>
		/// An invited channel joins the channel named in that user's invite and asks for its
		/// topic; otherwise a channel of a new unique name is joined and the user is invited.
		/// </summary>
		public Channel CreateChannelP(IPEndPoint ipeUser, bool bInvited)
		{
			Channel channel = null;

			channel = new Channel(m_chat, bInvited ? (string)m_htInvites[ipeUser] : Guid.NewGuid().ToString());

			channel.TextMsg += delegate(object sender, MessageEventArgs e)
			{
				RaiseHTMLChange(channel, "<b>" + GetHTMLNickName(e.Message.Sender) + ":</b> " + Utility.TextFormatter.FormatText((string)e.Message.Object) + "<br>");
			};
			channel.ImageMsg += delegate(object sender, MessageEventArgs e)
			{
				RaiseHTMLChange(channel, "<b>" + GetHTMLNickName(e.Message.Sender) + ":</b><br><img src=\"" + new Uri(Utility.ImageFormatter.SaveImage((Image)e.Message.Object, Guid.NewGuid().ToString())).AbsoluteUri + "\"><br>");
			};
			channel.UserJoinMsg += delegate(object sender, MessageEventArgs e)
			{
				RaiseHTMLChange(channel, "<i>" + String.Format(MainForm.GetString("HTMLUserJoin"), GetHTMLNickName(e.Message.Sender)) + "</i><br>");
			};
			channel.UserLeaveMsg += delegate(object sender, MessageEventArgs e)
			{
				RaiseHTMLChange(channel, "<i>" + String.Format(MainForm.GetString("HTMLUserLeave"), GetHTMLNickName(e.Message.Sender)) + "</i><br>");
			};
			channel.TopicChanged += delegate(object sender, ChangeEventArgs e)
			{
				RaiseHTMLChange(channel, "<i>" + String.Format(MainForm.GetString("HTMLTopic"), Utility.TextFormatter.FormatText((string)e.NewObject)) + "</i><br>");
			};

			channel.Join();
			if (bInvited)
			{
				channel.CheckTopic();
			}
			else
			{
				channel.Invite(ipeUser);
			}

			return channel;
		}

		private void RaiseEvent(Delegate handler, EventArgs e)
		{
			if (handler != null)
			{
				m_controlOwner.BeginInvoke(handler, new object[] { this, e });
			}
		}

		private void RaiseHTMLChange(Channel channel, string strHTML)
		{
			RaiseEvent(HTMLChange, new HTMLChangeEventArgs(channel, strHTML));
		}

		/// <summary>
		/// The nickname of the local or a remote user; the endpoint for a user not known yet.
		/// </summary>
		internal static string GetNickName(Chat chat, IPEndPoint ipeUser)
		{
			UserInfo userInfo = null;

			if (ipeUser.Equals(chat.LocalUser.EndPoint))
			{
				userInfo = chat.LocalUser;
			}
			else
			{
				userInfo = chat.UsersInfo.UserInfoFromEndPoint(ipeUser);
			}

			return (userInfo == null) ? ipeUser.ToString() : userInfo.NickName;
		}

		private string GetHTMLNickName(IPEndPoint ipeUser)
		{
			return WebUtility.HtmlEncode(GetNickName(m_chat, ipeUser));
		}

		public Chat Chat
		{
			get
			{
				return m_chat;
			}
		}
	}
}
