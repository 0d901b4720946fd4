/*
 * Runs a chat session over a Connection: outgoing MessageHeaders are stamped with the local
 * endpoint, serialized with a BinaryFormatter and sent as one datagram, to the multicast group
 * unless a target is given. Incoming datagrams reach MessageHandler through the connection's
 * Receive event and are deserialized under a binder that admits only listed types. Messages
 * without a Channel update the remote user list by Type, may answer the sender directly and raise
 * one of seven events; channel messages go to the named Channel. Join must come first: it
 * subscribes the handler, connects, and gives LocalUser the endpoint used to spot the chat's own
 * messages.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using ChatLibrary.Collections;
using ChatLibrary.Core;

namespace ChatLibrary
{
	public class Chat
	{
		#region MessageEventHandler delegates & events

		/// <summary>
		/// Backing delegates for the seven events below; null means no handler is attached, which
		/// each raise method checks.
		/// </summary>
		private MessageEventHandler m_hUserJoinMsg = null;
		private MessageEventHandler m_hUserLeaveMsg = null;
		private MessageEventHandler m_hUserUpdateMsg = null;
		private MessageEventHandler m_hInviteMsg = null;
		private MessageEventHandler m_hNoteMsg = null;
		private MessageEventHandler m_hUnknownMsg = null;
		private MessageEventHandler m_hNotHandledMsg = null;

		public event MessageEventHandler UserJoinMsg
		{
			// Synchronized instance accessors lock on this Chat, so adding, removing and raising
			// never overlap; Combine and Remove build a new delegate each time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hUserJoinMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hUserJoinMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hUserJoinMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hUserJoinMsg, value); }
		}
		
		/// <summary>
		/// Runs under the same lock as the accessors, so handlers execute while it is held and a
		/// subscriber on another thread waits until they return.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_UserJoinMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hUserJoinMsg != null)
				this.m_hUserJoinMsg(sender, e);
		}

		public event MessageEventHandler UserLeaveMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hUserLeaveMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hUserLeaveMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hUserLeaveMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hUserLeaveMsg, value); }
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_UserLeaveMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hUserLeaveMsg != null)
				this.m_hUserLeaveMsg(sender, e);
		}

		public event MessageEventHandler UserUpdateMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hUserUpdateMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hUserUpdateMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hUserUpdateMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hUserUpdateMsg, value); }
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_UserUpdateMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hUserUpdateMsg != null)
				this.m_hUserUpdateMsg(sender, e);
		}

		public event MessageEventHandler InviteMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hInviteMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hInviteMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hInviteMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hInviteMsg, value); }
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_InviteMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hInviteMsg != null)
				this.m_hInviteMsg(sender, e);
		}

		public event MessageEventHandler NoteMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hNoteMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hNoteMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hNoteMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hNoteMsg, value); }
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_NoteMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hNoteMsg != null)
				this.m_hNoteMsg(sender, e);
		}

		public event MessageEventHandler UnknownMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hUnknownMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hUnknownMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hUnknownMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hUnknownMsg, value); }
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_UnknownMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hUnknownMsg != null)
				this.m_hUnknownMsg(sender, e);
		}

		public event MessageEventHandler NotHandledMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.m_hNotHandledMsg = (MessageEventHandler)System.Delegate.Combine(this.m_hNotHandledMsg, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.m_hNotHandledMsg = (MessageEventHandler)System.Delegate.Remove(this.m_hNotHandledMsg, value); }
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void raise_NotHandledMsg(object sender, MessageEventArgs e)
		{
			if (this.m_hNotHandledMsg != null)
				this.m_hNotHandledMsg(sender, e);
		}

		#endregion

		/// <summary>
		/// Transport for every send and receive; Join connects it and Leave closes it.
		/// </summary>
		private Connection m_conCore;

		/// <summary>
		/// One formatter serves both SerializeMessage and DeserializeMessage, so its binder limits
		/// what incoming datagrams may contain.
		/// </summary>
		private IFormatter m_sSerializer;

		/// <summary>
		/// Remote users only: Join, Refresh and UserInfo messages from other endpoints add or
		/// update entries, a remote Leave removes one, and Refresh() empties it.
		/// </summary>
		private UserInfoCollection m_arUsersInfo;
		private UserInfo m_uLocalUser;

		private ChannelCollection m_arChannels;

		public Chat()
		{
			m_conCore = new Connection();
			m_sSerializer = new BinaryFormatter();
			m_sSerializer.Binder = new MessageBinder();

			m_arUsersInfo = new UserInfoCollection();
			m_uLocalUser = new UserInfo();

			m_arChannels = new ChannelCollection();
		}

		/// <summary>
		/// The counterpart of Leave: the listener hands every datagram to MessageHandler, the
		/// terminator is unique to this connection so no other sender can stop it, and the Join
		/// carries the local user, whose endpoint is now the connection's.
		/// </summary>
		public void Join(int nPort, IPEndPoint ipeGroup)
		{
			m_conCore.Receive += new ConnectionEventHandler(MessageHandler);
			m_conCore.Terminator = Guid.NewGuid().ToByteArray();
			m_conCore.Connect(nPort, ipeGroup);

			LocalUser.EndPoint = m_conCore.LocalEndPoint;

			MessageHeader msgMessage = new MessageHeader(MessageType.Join);
			msgMessage.Object = LocalUser;

			Send(msgMessage);
		}

		public void Leave()
		{
			// Leave goes out before Close while the connection can still send; it carries no
			// Object, so receivers find the user to drop by its Sender endpoint.
			Send(new MessageHeader(MessageType.Leave));
			m_conCore.Close();
		}

		public void Refresh()
		{
			// The list is emptied first and refilled as peers answer: each remote chat replies
			// with a UserInfo sent straight to this endpoint, handled by the UserInfo case.
			UsersInfo.Clear();

			MessageHeader msgMessage = new MessageHeader(MessageType.Refresh);
			msgMessage.Object = LocalUser;

			Send(msgMessage);
		}

		/// <summary>
		/// Broadcast to the group; remote chats update their entry for this user and raise
		/// UserUpdateMsg.
		/// </summary>
		public void SendLocalUserInfo()
		{
			MessageHeader msgMessage = new MessageHeader(MessageType.UserInfo);
			msgMessage.Object = LocalUser;

			Send(msgMessage);
		}

		public void Send(MessageHeader msgMessage)
		{
			Send(msgMessage, m_conCore.MulticastGroupEndPoint);
		}

		public void Send(MessageHeader msgMessage, IPEndPoint ipeRemoteHost)
		{
			// Any Sender the caller set is overwritten; receivers use it as the reply address and
			// to recognise messages from themselves.
			msgMessage.Sender = m_conCore.LocalEndPoint;

			byte[] dgram = SerializeMessage(msgMessage);

			m_conCore.Send(dgram, ipeRemoteHost);
		}

		private void MessageHandler(object sender,
			ConnectionEventArgs e)
		{
			MessageHeader	msgMessage =
				DeserializeMessage(e.Message);
			
			// IPEndPoint equality compares address and port; a match means this chat sent the
			// message, so the cases below leave the remote list alone and send no reply.
			bool			isMessageFromLocalHost =
				msgMessage.Sender.Equals(LocalUser.EndPoint);

			// all messages besides those to channels

			if(msgMessage.Channel == null)
				switch(msgMessage.Type)
				{
					case MessageType.Unknown:
					{
						raise_UnknownMsg(this, new MessageEventArgs(msgMessage));
						break;
					}
					// A remote Join is answered with the local UserInfo sent only to the joiner,
					// so with three other chats running this handler the newcomer gets three
					// replies; the event fires for the chat's own Join too.
					case MessageType.Join:
					{
						// get user information
					
						if(!isMessageFromLocalHost)
						{
							UsersInfo.Update(
								(UserInfo)msgMessage.Object);

							// send user information

							MessageHeader msgMessage1 =
								new MessageHeader(
									MessageType.UserInfo);

							msgMessage1.Object = LocalUser;
							Send(msgMessage1, msgMessage.Sender);
						}

						// user joined, raise event

						raise_UserJoinMsg(this, new MessageEventArgs(msgMessage));

						break;
					}
					// The leaver is found by Sender endpoint, since a Leave carries no user
					// object; the event is raised for the chat's own Leave as well.
					case MessageType.Leave:
					{
						if(!isMessageFromLocalHost)
							UsersInfo.Remove(
								UsersInfo.UserInfoFromEndPoint(
									msgMessage.Sender));

						// user left, raise event

						raise_UserLeaveMsg(this, new MessageEventArgs(msgMessage));

						break;
					}
					// Unlike Join, a Refresh raises no event, and the chat's own Refresh is
					// dropped before anything happens; a remote one is recorded and answered
					// directly.
					case MessageType.Refresh:
					{
						if (isMessageFromLocalHost)
							break;

						UsersInfo.Update(
							(UserInfo)msgMessage.Object);

						MessageHeader msgMessage1 =
							new MessageHeader(
								MessageType.UserInfo);

						msgMessage1.Object = LocalUser;
						Send(msgMessage1, msgMessage.Sender);

						break;
					}
					// Both direct replies and broadcasts from SendLocalUserInfo arrive here; the
					// event fires even when the sender is this chat.
					case MessageType.UserInfo:
					{
						// get user information
						
						if(!isMessageFromLocalHost)
							UsersInfo.Update(
								(UserInfo)msgMessage.Object);

						// user information received, raise event
						
						raise_UserUpdateMsg(this, new MessageEventArgs(msgMessage));
						
						break;
					}
					case MessageType.Invite:
					{
						// the local user was invited to a channel,
						// raise event

						raise_InviteMsg(this, new MessageEventArgs(msgMessage));

						break;
					}
					// The position of default among the cases does not change matching, so Note
					// still reaches its own case; Beep and any value outside the enum end up here.
					case MessageType.Topic:
					case MessageType.CheckTopic:
					case MessageType.CheckTopicResponse:
					case MessageType.Text:
					case MessageType.Image:
					default:
					{
						// not implemented, handled by user of control
						raise_NotHandledMsg(this, new MessageEventArgs(msgMessage));
						break;
					}
					case MessageType.Note:
					{
						raise_NoteMsg(this, new MessageEventArgs(msgMessage));
						break;
					}
				}

			// handle channel communication

			else
			{
				// Channel messages skip the own-message check; when ChannelFromName returns null
				// the message is dropped with no event.
				Channel chnChannel =
					Channels.ChannelFromName(msgMessage.Channel);

				if(chnChannel != null)
					chnChannel.MessageHandler(this, msgMessage);
			}

		}

		private byte[] SerializeMessage(MessageHeader msgMessage)
		{
			MemoryStream stmSerialized = new MemoryStream();

			m_sSerializer.Serialize(stmSerialized, msgMessage);

			// return the array of bytes

			return stmSerialized.ToArray();
		}

		/// <summary>
		/// The as cast yields null when the root object is not a MessageHeader.
		/// </summary>
		private MessageHeader DeserializeMessage(byte[] byteMessage)
		{
			MemoryStream stmSerialized = new MemoryStream(byteMessage);

			return m_sSerializer.Deserialize(stmSerialized)
				as MessageHeader;
		}

		/// <summary>
		/// Lets the formatter build only the types that the chat's messages carry; a datagram that
		/// names any other type is refused before anything of it is made.
		/// </summary>
		private class MessageBinder : SerializationBinder
		{
			/// <summary>
			/// Matching uses the full type name alone and ignores the assembly name, so
			/// System.Net.IPEndPoint binds to this IPEndPoint while System.Collections.Hashtable is
			/// refused.
			/// </summary>
			private static readonly Type[] m_arTypes = new Type[] {
				typeof(MessageHeader), typeof(MessageType), typeof(UserInfo), typeof(UserState),
				typeof(UserFocus), typeof(IPEndPoint), typeof(IPAddress),
				typeof(System.Net.Sockets.AddressFamily), typeof(Bitmap) };

			public override Type BindToType(string strAssemblyName, string strTypeName)
			{
				foreach (Type tType in m_arTypes)
					if (tType.FullName == strTypeName)
						return tType;

				// The SerializationException leaves Deserialize and MessageHandler, so that
				// datagram raises no event.
				throw new SerializationException("Not a chat message type: " + strTypeName);
			}
		}


		#region Properties

		/// <summary>
		/// Join sets this user's EndPoint after connecting, and MessageHandler compares every
		/// Sender to it, so swapping the object after Join changes which messages count as the
		/// chat's own.
		/// </summary>
		public UserInfo LocalUser // local user information
		{
			get { return m_uLocalUser; }
			set { m_uLocalUser = value; }
		}

		public UserInfoCollection UsersInfo // remote users information
		{
			get { return m_arUsersInfo; }
		}

		public ChannelCollection Channels // channels
		{
			get { return m_arChannels; }
		}

		public Thread ListenerThread
		{
			get { return m_conCore.ListenerThread; }
		}

		#endregion


	}
}
