/*
 * Exercises ChatLibrary's Chat, Channel, Connection, UserInfo and ChannelCollection. The networked
 * tests start a Chat on a fresh port and use Peer objects to send it typed messages and to receive
 * its replies. Event handlers record into concurrent queues or counters, which the test polls with
 * Peer.Wait. The remaining tests call the objects directly without joining any group.
 */
using System.Collections.Concurrent;
using ChatLibrary;
using ChatLibrary.Collections;
using Xunit;

namespace MaChat.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// The chat hears its own Join come back from the group, answers a peer's Join with its own
        /// UserInfo, and records the peer under its nickname.
        /// </summary>
        [Fact]
        public void JoinEchoesOwnJoinAndAnswersAPeersJoin()
        {
            var joins = new ConcurrentQueue<MessageHeader>();
            using (var peer = new Peer())
            {
                Chat chat = new Chat();
                chat.LocalUser.NickName = "me";
                chat.UserJoinMsg += (s, e) => joins.Enqueue(e.Message);
                int nPort = Peer.NextPort();
                // The chat listens on nPort and addresses the group at the same port.
                chat.Join(nPort, new System.Net.IPEndPoint(Peer.Group, nPort));

                Assert.True(Peer.Wait(() => joins.Count == 1));
                // The echoed join's sender is the chat's own endpoint.
                Assert.Equal(chat.LocalUser.EndPoint, joins.ToArray()[0].Sender);

                peer.Send(MessageType.Join, peer.Info("peer"), chat);
                MessageHeader answer = peer.Receive(MessageType.UserInfo);
                Assert.Equal("me", ((UserInfo)answer.Object).NickName);
                // The peer has been recorded by the time its UserInfo answer arrives.
                Assert.Equal("peer", chat.UsersInfo.UserInfoFromEndPoint(peer.EndPoint).NickName);
                chat.Leave();
            }
        }

        [Fact]
        public void PeersLeaveRemovesIt()
        {
            using (var peer = new Peer())
            {
                Chat chat = Peer.StartChat("me");
                int nLeft = 0;
                chat.UserLeaveMsg += (s, e) => nLeft++;
                // The peer first announces itself with UserInfo, so a user exists for the Leave to
                // remove.
                peer.Send(MessageType.UserInfo, peer.Info("peer"), chat);
                Assert.True(Peer.Wait(() => chat.UsersInfo.Count == 1));

                peer.Send(MessageType.Leave, null, chat);
                Assert.True(Peer.Wait(() => nLeft == 1));
                Assert.Equal(0, chat.UsersInfo.Count);
                chat.Leave();
            }
        }

        /// <summary>
        /// Passing the peer's port to StartChat lets this peer receive what the chat sends to the
        /// group, such as the Refresh request.
        /// </summary>
        [Fact]
        public void RefreshAsksTheGroupAndTheAnswerRefillsTheUsers()
        {
            using (var peer = new Peer())
            {
                Chat chat = Peer.StartChat("me", peer.EndPoint.Port);
                peer.Send(MessageType.UserInfo, peer.Info("peer"), chat);
                Assert.True(Peer.Wait(() => chat.UsersInfo.Count == 1));

                chat.Refresh();
                // Refresh empties the users list before it returns, so this check does not wait.
                Assert.Equal(0, chat.UsersInfo.Count);
                MessageHeader ask = peer.Receive(MessageType.Refresh);
                Assert.Equal("me", ((UserInfo)ask.Object).NickName);
                peer.Send(MessageType.UserInfo, peer.Info("peer"), chat);
                Assert.True(Peer.Wait(() => chat.UsersInfo.Count == 1));

                // A Refresh from another user is answered with the chat's UserInfo.
                peer.Send(MessageType.Refresh, peer.Info("peer"), chat);
                Assert.NotNull(peer.Receive(MessageType.UserInfo));
                chat.Leave();
            }
        }

        [Fact]
        public void InviteAndNoteReachTheirEvents()
        {
            var received = new ConcurrentQueue<MessageHeader>();
            using (var peer = new Peer())
            {
                Chat chat = Peer.StartChat("me");
                chat.InviteMsg += (s, e) => received.Enqueue(e.Message);
                chat.NoteMsg += (s, e) => received.Enqueue(e.Message);

                peer.Send(MessageType.Invite, "room", chat);
                // A Note whose payload is an ArrayList raises no event. This is why exactly two
                // events arrive, in the order room then hello.
                peer.Send(MessageType.Note, new System.Collections.ArrayList { "not a chat type" }, chat);
                peer.Send(MessageType.Note, "hello", chat);
                Assert.True(Peer.Wait(() => received.Count == 2));
                Assert.Equal(new object[] { "room", "hello" }, System.Array.ConvertAll(received.ToArray(), m => m.Object));
                chat.Leave();
            }
        }

        [Fact]
        public void ChannelJoinTextAndTopicReachTheChannel()
        {
            var texts = new ConcurrentQueue<string>();
            string strTopic = null;
            using (var peer = new Peer())
            {
                Chat chat = Peer.StartChat("me");
                Channel channel = new Channel(chat, "room");
                channel.TextMsg += (s, e) => texts.Enqueue((string)e.Message.Object);
                channel.TopicChanged += (s, e) => strTopic = (string)e.NewObject;
                // Join returns 0 here, and the channel counts the local user once its own join
                // comes back.
                Assert.Equal(0, channel.Join());
                Assert.True(Peer.Wait(() => channel.Users.Contains(chat.LocalUser.EndPoint)));

                peer.Send(MessageType.Join, null, chat, "room");
                Assert.Equal("room", peer.Receive(MessageType.UserInfo).Channel);
                Assert.True(channel.Users.Contains(peer.EndPoint));

                peer.Send(MessageType.Text, "hi", chat, "room");
                peer.Send(MessageType.Topic, "news", chat, "room");
                // The text is sent before the topic, so once the topic has arrived the test
                // expects the text event to have been raised already.
                Assert.True(Peer.Wait(() => strTopic == "news"));
                Assert.Equal(new[] { "hi" }, texts.ToArray());

                // A member sends through its Channel, and the text reaches the peer as a Text
                // message.
                channel.Send("back");
                Assert.Equal("back", peer.Receive(MessageType.Text).Object);
                chat.Leave();
            }
        }

        [Fact]
        public void LeaveTellsTheGroupAndEndsTheListener()
        {
            using (var peer = new Peer())
            {
                Chat chat = Peer.StartChat("me", peer.EndPoint.Port);
                Assert.NotNull(peer.Receive(MessageType.Join));

                chat.Leave();
                // The Leave is sent from the local endpoint, and the listener thread must end
                // within 3 s.
                Assert.Equal(chat.LocalUser.EndPoint, peer.Receive(MessageType.Leave).Sender);
                Assert.True(chat.ListenerThread.Join(3000));
            }
        }

        [Fact]
        public void AConnectionWithoutATerminatorDeliversDatagramsAndCloses()
        {
            var received = new ConcurrentQueue<byte[]>();
            using (var peer = new Peer())
            {
                var connection = new ChatLibrary.Core.Connection();
                connection.Receive += (s, e) => received.Enqueue(e.Message);
                int nPort = Peer.NextPort();
                connection.Connect(nPort, new System.Net.IPEndPoint(Peer.Group, nPort));

                // Raw bytes sent to the connection's port on loopback arrive as a single datagram
                // through the Receive event.
                peer.Udp.Send(new byte[] { 1, 2, 3 }, 3, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, nPort));
                Assert.True(Peer.Wait(() => received.Count == 1));
                connection.Close();
                // Checked without waiting, so Close has to stop the listener thread before it
                // returns.
                Assert.False(connection.ListenerThread.IsAlive);
            }
        }

        /// <summary>
        /// With the local user and two peers (three members), each peer receives the text on its
        /// own endpoint and the local handler sees it too. With four members, no peer receives it
        /// directly, but the local handler still does.
        /// </summary>
        [Fact]
        public void AutoSendsDirectToUpToThreeMembersAndMulticastsBeyond()
        {
            var texts = new ConcurrentQueue<string>();
            using (Peer peer1 = new Peer(), peer2 = new Peer(), peer3 = new Peer())
            {
                Chat chat = Peer.StartChat("me");
                Channel channel = new Channel(chat, "room");
                channel.TextMsg += (s, e) => texts.Enqueue((string)e.Message.Object);
                channel.Join();
                peer1.Send(MessageType.Join, null, chat, "room");
                peer2.Send(MessageType.Join, null, chat, "room");
                Assert.True(Peer.Wait(() => channel.Users.Count == 3));

                channel.Send("three");
                Assert.Equal("three", peer1.Receive(MessageType.Text).Object);
                Assert.Equal("three", peer2.Receive(MessageType.Text).Object);
                Assert.True(Peer.Wait(() => texts.Count == 1));

                peer3.Send(MessageType.Join, null, chat, "room");
                Assert.True(Peer.Wait(() => channel.Users.Count == 4));
                channel.Send("four");
                Assert.True(Peer.Wait(() => texts.Count == 2));
                // The 500 ms wait on peer1 also gives peer3's text time to arrive, so peer3 is
                // checked with 1 ms.
                Assert.Null(peer1.Receive(MessageType.Text, 500));
                Assert.Null(peer3.Receive(MessageType.Text, 1));
                Assert.Equal(new[] { "three", "four" }, texts.ToArray());
                chat.Leave();
            }
        }

        [Fact]
        public void AnAnswerOnlyFillsAMissingTopicWhileAnAssignmentAlwaysApplies()
        {
            Channel channel = new Channel(new Chat(), "room");
            int nChanges = 0;
            channel.TopicChanged += (s, e) => nChanges++;

            // ChangeTopic with true sets the topic only while none is set, so second is ignored.
            // Assigning third twice raises one change, which makes two in all: first and third.
            channel.ChangeTopic("first", true);
            channel.ChangeTopic("second", true);
            Assert.Equal("first", channel.Topic);
            channel.Topic = "third";
            channel.Topic = "third";
            Assert.Equal("third", channel.Topic);
            Assert.Equal(2, nChanges);
        }

        [Fact]
        public void AChannelIgnoresMessagesForAnotherChannel()
        {
            Channel channel = new Channel(new Chat(), "room");
            int nTexts = 0;
            channel.TextMsg += (s, e) => nTexts++;
            var msg = new MessageHeader(MessageType.Text) { Channel = "other", Sender = new System.Net.IPEndPoint(Peer.Group, 1) };

            // MessageHandler is called directly, and a message for another channel raises nothing.
            channel.MessageHandler(this, msg);
            Assert.Equal(0, nTexts);
            msg.Channel = "room";
            channel.MessageHandler(this, msg);
            Assert.Equal(1, nTexts);
        }

        [Fact]
        public void UserInfoUpdateRaisesChangesOnlyWhenValuesDiffer()
        {
            UserInfo user = new UserInfo("nick", null, UserState.Normal);
            int nNick = 0, nState = 0, nFocus = 0;
            user.NickChange += (s, e) => nNick++;
            user.StateChange += (s, e) => nState++;
            user.FocusChange += (s, e) => nFocus++;

            // An update with equal values raises no event.
            user.Update(new UserInfo("nick", null, UserState.Normal));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { nNick, nState, nFocus });
            // Each field that differs raises its own event once, and the new values are kept.
            user.Update(new UserInfo("other", null, UserState.Away) { Focus = UserFocus.Input });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { nNick, nState, nFocus });
            Assert.Equal("other", user.NickName);
            Assert.Equal(UserState.Away, user.State);
        }

        [Fact]
        public void CloneCopiesAUserThatHasNoImage()
        {
            UserInfo user = new UserInfo("nick", new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 4242), UserState.Away);
            UserInfo copy = (UserInfo)user.Clone();

            // A user with no image clones with a null Image.
            Assert.Equal(new object[] { "nick", UserState.Away, user.EndPoint, null }, new object[] { copy.NickName, copy.State, copy.EndPoint, copy.Image });
            // The clone's endpoint is a separate object that holds the same address.
            Assert.NotSame(user.EndPoint, copy.EndPoint);
        }

        [Fact]
        public void ChannelCollectionRaisesChangedOnAddAndRemove()
        {
            ChannelCollection channels = new ChannelCollection();
            Channel channel = new Channel(null, "room");
            int nChanged = 0;
            channels.Changed += (s, e) => nChanged++;

            // Add returns the new channel's index, 0 and then 1, and a Channel needs no Chat to be
            // added.
            Assert.Equal(0, channels.Add(channel));
            Assert.Equal(1, channels.Add(new Channel(null, "hall")));
            Assert.Same(channel, channels.ChannelFromName("room"));
            channels.Remove(channel);
            // Two adds and one remove raise Changed three times, which leaves only hall.
            Assert.Equal(3, nChanged);
            Assert.Equal(1, channels.Count);
        }
    }
}
