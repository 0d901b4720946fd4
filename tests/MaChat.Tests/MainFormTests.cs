/*
 * Drives the whole program through App: each test starts it with its own options and port, then
 * acts on it by calling handlers on the UI thread and reading private fields by name. A Peer
 * sending to app.Chat plays another user. A Peer built on the app's port, named group, receives
 * what the app sends to the group. Checks cover the user list, the channel history HTML, menu
 * check marks, the registry, and messages received by the peers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ChatLibrary;
using Crownwood.Magic.Docking;
using Crownwood.Magic.Menus;
using Microsoft.Win32;
using Xunit;

namespace MaChat.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// The peer is listed first, and its Invite then opens a channel page that becomes
        /// selected. The peer's Join then makes the channel's members the local user and the peer.
        /// This expects the app to have no channels beforehand.
        /// </summary>
        private static ChannelPage InvitedChannel(App app, Peer peer, string strChannel)
        {
            peer.Send(MessageType.UserInfo, peer.Info("peer"), app.Chat);
            Assert.True(Peer.Wait(() => app.UserNames().Contains("peer")));
            peer.Send(MessageType.Invite, strChannel, app.Chat);
            Assert.True(Peer.Wait(() => app.OnUI(() => app.Chat.Channels.Count == 1) && app.SelectedChannelPage() != null));
            peer.Send(MessageType.Join, null, app.Chat, strChannel);
            Assert.True(Peer.Wait(() => app.Chat.Channels[0].Users.Count == 2));
            return app.SelectedChannelPage();
        }

        [Fact]
        public void StartJoinsWithTheOptionsAndListsTheOwnUser()
        {
            int nPort = Peer.NextPort();
            // The group Peer is created before the app so that it is already listening when the
            // app sends its Join at start.
            using (var group = new Peer(nPort))
            using (var app = new App("me", nPort))
            {
                Assert.Equal(new[] { "me" }, app.UserNames());
                Assert.Equal("me", ((UserInfo)group.Receive(MessageType.Join).Object).NickName);
                // The menu bar has four top-level menus.
                Assert.Equal(4, ((MenuControl)App.Get(app.Form, "m_menuMain")).MenuCommands.Count);
            }
        }

        [Fact]
        public void UsersListFollowsJoinUpdateRefreshAndLeave()
        {
            using (var peer = new Peer())
            using (var app = new App())
            using (var group = new Peer(app.Port))
            {
                peer.Send(MessageType.Join, peer.Info("peer"), app.Chat);
                Assert.True(Peer.Wait(() => app.UserNames().SequenceEqual(new[] { "me", "peer" })));
                // A UserInfo from the same endpoint renames the existing row instead of adding
                // one.
                peer.Send(MessageType.UserInfo, new UserInfo("renamed", peer.EndPoint, UserState.Away), app.Chat);
                Assert.True(Peer.Wait(() => app.UserNames().SequenceEqual(new[] { "me", "renamed" })));

                // Menu 1, command 2 is the command that empties the list down to the own user
                // before returning, and sends a Refresh to the group.
                app.Click(app.Menu(1, 2));
                Assert.Equal(new[] { "me" }, app.UserNames());
                Assert.NotNull(group.Receive(MessageType.Refresh));
                peer.Send(MessageType.UserInfo, peer.Info("peer"), app.Chat);
                Assert.True(Peer.Wait(() => app.UserNames().SequenceEqual(new[] { "me", "peer" })));

                peer.Send(MessageType.Leave, null, app.Chat);
                Assert.True(Peer.Wait(() => app.UserNames().SequenceEqual(new[] { "me" })));
            }
        }

        [Fact]
        public void StateMenuSetsAndSendsTheLocalState()
        {
            using (var app = new App())
            using (var group = new Peer(app.Port))
            {
                // The state menu's commands are indexed by the UserState value.
                app.Click(app.Menu(2, (int)UserState.Away));
                Assert.Equal(UserState.Away, ((UserInfo)group.Receive(MessageType.UserInfo).Object).State);
                Assert.True(app.Menu(2, 3).Checked && !app.Menu(2, 0).Checked);
            }
        }

        [Fact]
        public void DoubleClickInvitesToANewChannelAndAnInviteOpensItsChannel()
        {
            using (var peer = new Peer())
            using (var app = new App())
            {
                // The first channel comes from the peer's invite.
                InvitedChannel(app, peer, "room");
                Assert.Equal("room", app.SelectedChannelPage().ChannelBrowser.Channel.Name);

                // Row 1 is the peer and row 0 the local user.
                app.OnUI(() => app.Users.Items[1].Selected = true);
                // Each double-click on the peer invites it to a new channel under a different name
                // and selects that channel. Two double-clicks plus room make three channels.
                app.Call(app.Users, "OnDoubleClick", EventArgs.Empty);
                string strFirst = (string)peer.Receive(MessageType.Invite).Object;
                app.Call(app.Users, "OnDoubleClick", EventArgs.Empty);
                string strSecond = (string)peer.Receive(MessageType.Invite).Object;
                Assert.Equal(strSecond, app.SelectedChannelPage().ChannelBrowser.Channel.Name);
                Assert.NotEqual(strFirst, strSecond);
                Assert.Equal(3, app.Chat.Channels.Count);

                app.OnUI(() => app.Users.Items[0].Selected = true);
                // Double-clicking the own row opens no channel.
                app.Call(app.Users, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal(3, app.Chat.Channels.Count);
            }
        }

        [Fact]
        public void EnterSendsTheTextAndEveryHistoryShowsIt()
        {
            using (var peer = new Peer())
            using (var app = new App())
            {
                ChannelPage channelP = InvitedChannel(app, peer, "room");
                app.OnUI(() => channelP.MessageTextBox.Text = "hi :)");
                // A '\r' key press sends the box's text, empties the box, and writes it to the
                // history with the smiley turned into a file image.
                app.Call(channelP, "OnTxtBoxKeyPress", channelP.MessageTextBox, new KeyPressEventArgs('\r'));
                Assert.Equal("hi :)", peer.Receive(MessageType.Text).Object);
                Assert.Equal("", app.OnUI(() => channelP.MessageTextBox.Text));
                Assert.True(Peer.Wait(() => app.History(channelP).Contains("<b>me:</b> hi <img src=\"file:")));

                // Enter on an empty box sends nothing.
                app.Call(channelP, "OnTxtBoxKeyPress", channelP.MessageTextBox, new KeyPressEventArgs('\r'));
                Assert.Null(peer.Receive(MessageType.Text, 300));

                peer.Send(MessageType.Text, "a<b", app.Chat, "room");
                // Incoming text is HTML-escaped: a<b is written as a&lt;b.
                Assert.True(Peer.Wait(() => app.History(channelP).Contains("<b>peer:</b> a&lt;b<br>")));
            }
        }

        [Fact]
        public void APictureGoesToTheChannelAndOneTooLargeIsReported()
        {
            string strFile = Path.GetTempFileName();
            using (var peer = new Peer())
            using (var app = new App())
            {
                ChannelPage channelP = InvitedChannel(app, peer, "room");
                new Bitmap(8, 8).Save(strFile);
                // SendImage sends the 8x8 picture as an Image message and adds it to the own
                // history.
                app.Call("SendImage", channelP.ChannelBrowser.Channel, strFile);
                Assert.Equal(8, ((Image)peer.Receive(MessageType.Image).Object).Width);
                Assert.True(Peer.Wait(() => app.History(channelP).Contains("<b>me:</b><br><img src=\"file:")));

                // Random colours from a fixed seed keep the saved file large and the same on every
                // run. It is large enough that SendImage refuses it and shows a dialog.
                Bitmap bitmapNoise = new Bitmap(200, 200);
                Random random = new Random(1);
                for (int i = 0; i < 40000; i++)
                {
                    bitmapNoise.SetPixel(i % 200, i / 200, Color.FromArgb(random.Next()));
                }
                bitmapNoise.Save(strFile);
                // Armed before the call that opens the dialog; a null answer only accepts or
                // closes the dialog.
                app.AnswerDialog(null);
                app.Call("SendImage", channelP.ChannelBrowser.Channel, strFile);
                Assert.Null(peer.Receive(MessageType.Image, 300));
            }
        }

        [Fact]
        public void TopicButtonSetsTheTopicAndALaterMemberLearnsIt()
        {
            using (var peer = new Peer())
            using (var app = new App())
            using (var group = new Peer(app.Port))
            {
                ChannelPage channelP = InvitedChannel(app, peer, "room");
                // Answers the topic dialog that the button's click opens.
                app.AnswerDialog("news");
                app.Call(App.Get(app.Form, "m_buttonTopic"), "OnClick", EventArgs.Empty);

                Assert.Equal("news", group.Receive(MessageType.Topic).Object);
                Assert.True(Peer.Wait(() => app.History(channelP).Contains("Topic: news")));
                // A later member asking with CheckTopic gets the stored topic back in
                // CheckTopicResponse.
                peer.Send(MessageType.CheckTopic, null, app.Chat, "room");
                Assert.Equal("news", peer.Receive(MessageType.CheckTopicResponse).Object);
            }
        }

        [Fact]
        public void ColorsMenuRecoloursAndTheChoiceComesBackAtTheNextStart()
        {
            int nPort = Peer.NextPort();
            using (var app = new App("me", nPort))
            {
                // Colours menu command 3 gives Firebrick to both the menu bar and the form.
                app.Click(app.Menu(3, 3));
                Assert.Equal(Color.Firebrick, app.OnUI(() => ((MenuControl)App.Get(app.Form, "m_menuMain")).BackColor));
                Assert.Equal(Color.Firebrick, app.OnUI(() => app.Form.BackColor));
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MaChat", true))
            {
                // The choice is saved as Colors 3 once the first instance has run.
                Assert.Equal(3, key.GetValue("Colors"));
                key.SetValue("Port", nPort);
            }
            // The second start reads Colors 3, and the menu checks the matching command.
            using (var app = new App("me", nPort, 3))
            {
                Assert.True(app.Menu(3, 3).Checked && !app.Menu(3, 0).Checked);
            }
        }

        [Fact]
        public void BrowserButtonOpensAWebTabAndTheAddressBoxNavigatesIt()
        {
            using (var app = new App())
            {
                // The toolbar handler opens a WebBrowserPage as the selected tab.
                app.Call("OnToolBarNewWebBrowser", app, EventArgs.Empty);
                var tabMain = (Crownwood.Magic.Controls.TabControl)App.Get(app.Form, "m_tabMain");
                Assert.IsType<WebBrowserPage>(app.OnUI(() => tabMain.SelectedTab.Control));

                var txtAddress = (TextBox)App.Get(app.Form, "m_txtAddress");
                app.OnUI(() => txtAddress.Text = "about:blank");
                app.Call(txtAddress, "OnKeyPress", new KeyPressEventArgs('\r'));
                // Navigating from the address box reuses the same tab, so the tab count stays 1.
                Assert.Equal(1, app.OnUI(() => tabMain.TabPages.Count));
            }
        }

        [Fact]
        public void DockingWindowMenuTakesTheThemesColours()
        {
            // Colour scheme 2 is expected to give SteelBlue to the docking window's popup menu.
            using (var app = new App("me", 0, 2))
            {
                PopupMenu popupMenu = null;
                var dockingManager = (DockingManager)App.Get(app.Form, "m_dockingManager");
                // The handler keeps the PopupMenu for the checks and sets Cancel.
                dockingManager.ContextMenu += (pm, e) => { popupMenu = pm; e.Cancel = true; };

                // A right mouse-up on the control three levels above the user list raises the
                // docking manager's ContextMenu event.
                app.Call(app.Users.Parent.Parent.Parent, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                Assert.Equal(Color.SteelBlue, popupMenu.BackColor);
                Assert.Equal(3, popupMenu.MenuCommands.Count);
            }
        }

        [Fact]
        public void CloseLeavesEveryChannelAndTheGroupOnce()
        {
            using (var peer = new Peer())
            using (var app = new App())
            using (var group = new Peer(app.Port))
            {
                InvitedChannel(app, peer, "room");
                // The closing window calls CloseApp again after File > Close.
                app.OnUI(() =>
                {
                    // Both calls run in one UI-thread call, so the second CloseApp follows File >
                    // Close at once.
                    app.Click(app.Menu(0, 0));
                    typeof(MainForm).GetMethod("CloseApp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Form, null);
                });
                Assert.True(app.Closed());

                // Closing sends one Leave for room and one with a null channel for the group, then
                // nothing more within 500 ms, even though CloseApp ran twice.
                Assert.Equal("room", group.Receive(MessageType.Leave).Channel);
                Assert.Null(group.Receive(MessageType.Leave).Channel);
                Assert.Null(group.Receive(MessageType.Leave, 500));
            }
        }

        [Fact]
        public void ANoteOpensWithItsTextAndReplySendsOneToTheSender()
        {
            using (var peer = new Peer())
            using (var app = new App())
            {
                NoteRead noteRead = null;
                peer.Send(MessageType.Note, "hello", app.Chat);
                Assert.True(Peer.Wait(() => (noteRead = Application.OpenForms.OfType<NoteRead>().FirstOrDefault()) != null));
                // An incoming note opens a NoteRead window that shows its text.
                Assert.Equal("hello", app.OnUI(() => ((TextBox)App.Get(noteRead, "m_txtNote")).Text));

                // Reply opens a NoteWrite, and Send delivers its text to the note's sender and
                // then closes that window.
                app.Call(App.Get(noteRead, "m_buttonReply"), "OnClick", EventArgs.Empty);
                NoteWrite noteWrite = Application.OpenForms.OfType<NoteWrite>().Single();
                app.OnUI(() => ((TextBox)App.Get(noteWrite, "m_txtNote")).Text = "back");
                app.Call(App.Get(noteWrite, "m_buttonSend"), "OnClick", EventArgs.Empty);
                Assert.Equal("back", peer.Receive(MessageType.Note).Object);
                Assert.Empty(Application.OpenForms.OfType<NoteWrite>());
            }
        }
    }
}
