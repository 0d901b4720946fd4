/*
 * Runs the chat client's main window. Main loads the text and image resources and the saved
 * options from the registry, then starts the form; OnLoad joins the chat group, and CloseApp
 * leaves every channel and the group and saves the options. A tab control holds one page per
 * private channel and per web browser. A list view of users is kept current by OnChangeUsers,
 * either by editing items in place or by rebuilding it from Chat.UsersInfo. Menu and toolbar
 * handlers act on whichever tab is selected, and ChangeColors and SetPopupMenuColors keep the
 * menus, tabs and docked windows in one of five color sets stored in the options.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Resources;

using ChatLibrary;

using Microsoft.Win32;

using Crownwood.Magic.Controls;
using Crownwood.Magic.Docking;
using Crownwood.Magic.Menus;

using TabControl = Crownwood.Magic.Controls.TabControl;
using TabPage = Crownwood.Magic.Controls.TabPage;

namespace MaChat
{
	public partial class MainForm : Form
	{
        #region Fields

        // Tabbed document interface
		private TabControl			m_tabMain = null;
		/// <summary>
		/// Docking manager whose Contents ChangeColors walks to recolor plain Form and Panel
		/// windows, and whose own colors and fonts follow the chosen set.
		/// </summary>
		private DockingManager		m_dockingManager = null;
		/// <summary>
		/// User list: each item's Tag holds the user's IPEndPoint. Its ImageIndex points into
		/// SmallImageList, and an icon is always appended to SmallImageList and LargeImageList
		/// together, so one index is valid in both views.
		/// </summary>
		private ListView			m_lvUsers = null;
        private MenuControl m_menuMain = null;
        /// <summary>
        /// Menu whose View commands switch the user list between small and large icons or ask for a
        /// refresh.
        /// </summary>
        private MenuCommand m_menuView = null;
        /// <summary>
        /// State menu whose commands sit in the same order as the UserState values; ChangeState
        /// checks command i when i equals the state's value.
        /// </summary>
        private MenuCommand m_menuState = null;
        /// <summary>
        /// Colors menu whose five commands are at positions 0 to 4, matching the nSet numbers that
        /// ChangeColors takes.
        /// </summary>
        private MenuCommand m_menuColors = null;

        /// <summary>
        /// Toolbar button that opens the topic prompt for the selected channel tab.
        /// </summary>
        private Button m_buttonTopic = null;
        /// <summary>
        /// Toolbar button that lets the user pick a picture to send to the selected channel tab.
        /// </summary>
        private Button m_buttonSendImage = null;
        /// <summary>
        /// Web toolbar buttons; OnTabPageUpdateUI uses index 0 for Back and index 1 for Forward.
        /// </summary>
        private Button[] m_buttonsWeb = null;
        /// <summary>
        /// Address box: Enter navigates a browser page to its text, and the selected browser page
        /// writes its current address back into it.
        /// </summary>
        private TextBox m_txtAddress;

        /// <summary>
        /// Options shared by static and instance code: filled by LoadOptions before the form
        /// exists, changed by ChangeColors, written back by SaveOptions.
        /// </summary>
        private static Options m_cOptions;
        /// <summary>
        /// Resource managers set in Main before the form is built, so the static GetString and
        /// GetImage can be used from then on.
        /// </summary>
        private static ResourceManager m_resourcesText = null;
        private static ResourceManager m_resourcesImages = null;

        /// <summary>
        /// Counts users removed by Leave messages; OnChangeUsers compares its value before each
        /// increment with 10 to decide on a full rebuild.
        /// </summary>
        private static int m_nLostUsers;

        /// <summary>
        /// Proxy through which the form reaches the Chat object (see the Chat property) and creates
        /// private channels.
        /// </summary>
        private ChatProxy m_proxyChat = null;

        /// <summary>
        /// Two icon lists: index 0 holds the small pictures, index 1 the large ones. In each, image
        /// 0 is the local user's default, image 1 other users' default, and state overlays follow
        /// from index 2.
        /// </summary>
        private ImageList[] m_ilIcons = null;

        /// <summary>
        /// Set by the first CloseApp call so that later calls return at once.
        /// </summary>
        private bool m_bClosed = false;

        #endregion

        #region Program Entry

        /// <summary>
        /// Windows Forms and the web browser controls need the UI thread to be single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both resource managers exist before LoadOptions and before any form code asks for
            // strings or images.
            m_resourcesText = new ResourceManager("MaChat.Resources.Text", typeof(MainForm).Assembly);
            m_resourcesImages = new ResourceManager("MaChat.Resources.Images", typeof(MainForm).Assembly);
            // The options are loaded before Application.Run, so OnLoad can read the port and group
            // when it joins.
            LoadOptions();

            // Blocks on the message loop until Application.Exit in CloseApp ends it.
            Application.Run(new MainForm());
        }

        /// <summary>
        /// A value that the registry key does not hold yet takes its default; the nickname's is
        /// the user's login name.
        /// </summary>
        private static void LoadOptions()
        {
            // CreateSubKey opens the key under the current user, creating it the first time, so
            // later reads and writes find it.
            RegistryKey keyOptions = Registry.CurrentUser.CreateSubKey(@"Software\MaChat");

            m_cOptions = new Options();
            // GetValue returns the given default when the value is missing. The casts expect a
            // string for NickName and Group and an int for Port and Colors, which is how
            // SaveOptions writes them.
            m_cOptions.NickName = (string)keyOptions.GetValue("NickName", Environment.UserName);
            m_cOptions.Group = (string)keyOptions.GetValue("Group", "239.255.42.42");
            m_cOptions.Port = (int)keyOptions.GetValue("Port", 4242);
            m_cOptions.Colors = (int)keyOptions.GetValue("Colors", 0);
            keyOptions.Close();
        }

        /// <summary>
        /// Writes the same four values that LoadOptions reads, under the same key; CloseApp calls
        /// it on the way out.
        /// </summary>
        private static void SaveOptions()
        {
            RegistryKey keyOptions = Registry.CurrentUser.CreateSubKey(@"Software\MaChat");

            keyOptions.SetValue("NickName", m_cOptions.NickName);
            keyOptions.SetValue("Group", m_cOptions.Group);
            keyOptions.SetValue("Port", m_cOptions.Port);
            keyOptions.SetValue("Colors", m_cOptions.Colors);
            keyOptions.Close();
        }

        /// <summary>
        /// Hands out the options loaded in Main to code outside the form.
        /// </summary>
        public static Options GetOptions()
        {
            return m_cOptions;
        }

        #endregion
        #region Private & Protected methods & event handlers

        /// <summary>
        /// Builds a private channel tab for the user at the endpoint: finds the user's info, asks
        /// the proxy for the channel, wraps it in a ChannelPage, hooks message entry and the
        /// context menu, and adds a tab titled with the nickname. The tab is returned but not
        /// selected; callers select it, and OnInvite drops any exception it throws.
        /// </summary>
        private TabPage CreateChannelP(System.Net.IPEndPoint ipeUser, bool bInvited)
        {
            ChannelPage channelP;
            TabPage tabPageChannel = null;
            Channel channelNew = null;
            UserInfo userInfo = null;

            // The user's info is looked up first; its NickName becomes the tab's title.
            userInfo = Chat.UsersInfo.UserInfoFromEndPoint(ipeUser);

            channelNew = m_proxyChat.CreateChannelP(ipeUser, bInvited);

            channelP = new ChannelPage(channelNew);
            
            // Enter in the page's message box reaches OnTxtBoxKeyPress, which casts the sender to
            // ChannelPage.
            channelP.NewMessage += new KeyPressEventHandler(OnTxtBoxKeyPress);
            // Right-clicks in the channel's history get the same Copy and Select all menu as the
            // web browser pages.
            channelP.ChannelBrowser.ContextMenu += new WebBrowser.ContextMenuEventHandler(OnContextMenu);

            tabPageChannel = new TabPage(userInfo.NickName, channelP);
            
            m_tabMain.TabPages.Add(tabPageChannel);

            return tabPageChannel;
        }

        /// <summary>
        /// Keeps the user list in step with user messages. A MessageEventArgs whose message has no
        /// channel edits the list: Join adds an item, Leave removes the sender's item, UserInfo
        /// updates or adds one. A message for a channel is ignored. Any other event args, or a
        /// message whose user can't be found, rebuilds the whole list through UpdateUsersList.
        /// </summary>
        private void OnChangeUsers(object sender, EventArgs e)
        {
            UserInfo userInfo = null;
            MessageHeader message = null;
            bool bRefresh = false;
            
            // The type must match exactly, so plain EventArgs, such as those from
            // OnMenuViewRefresh, take the rebuild path at the end.
            if (e.GetType() == typeof(MessageEventArgs))
            {
                message = ((MessageEventArgs)e).Message;

                // Channel messages belong to the channel pages; the early return also skips the
                // Invalidate below.
                if (message.Channel == null)
                {
                    ListViewItem listViewItemTemp = null;

                    IPEndPoint ipeUserE = null;
                    IPEndPoint ipeUser = null;

                    bool bLocalUser = false;

                    // Only a UserInfo message carries the user's info in Object; for other types,
                    // only the local user's own messages are resolved, and any other sender leaves
                    // userInfo null.
                    if (message.Type == MessageType.UserInfo)
                    {
                        userInfo = (UserInfo)message.Object;
                    }
                    else if (Chat.LocalUser.EndPoint.Equals(message.Sender))
                    {
                        userInfo = Chat.LocalUser;
                        bLocalUser = true;
                    }

                    if (userInfo != null)
                    {
                        // Because a Join's userInfo is set only when the sender is the local user,
                        // this branch adds the local user's item; other users' Joins fall to the
                        // rebuild below.
                        if (message.Type == MessageType.Join)
                        {
                            ListViewItem newListViewItem = new ListViewItem();

                            newListViewItem.Text = userInfo.NickName;
                            newListViewItem.Tag = userInfo.EndPoint;

                            // Icons go into both lists before the index is taken. With 3 images in
                            // each list, the new icons land at index 3 in both, and Count - 1 = 3
                            // fits either view.
                            m_lvUsers.SmallImageList.Images.Add(AddIcon(userInfo.Image, userInfo.State, bLocalUser, true));
                            m_lvUsers.LargeImageList.Images.Add(AddIcon(userInfo.Image, userInfo.State, bLocalUser, false));
                            newListViewItem.ImageIndex = m_lvUsers.SmallImageList.Images.Count - 1;

                            m_lvUsers.Items.Add(newListViewItem);
                        }
                        else if (message.Type == MessageType.Leave)
                        {
                            // Searches by the endpoint in each item's Tag and removes only the
                            // first match; the break ends the loop.
                            for (int i = 0; i < m_lvUsers.Items.Count; i++)
                            {
                                if (m_lvUsers.Items[i].Tag != null)
                                {
                                    ipeUser = (IPEndPoint)m_lvUsers.Items[i].Tag;
                                    if (message.Sender.Equals(ipeUser))
                                    {
                                        m_lvUsers.Items.RemoveAt(i);

                                        // The value before the increment is compared: removals 1
                                        // to 10 see 0 to 9 and only remove, the eleventh sees 10
                                        // and asks for a rebuild, and so does each later one while
                                        // the count stays at 10 or more.
                                        if (m_nLostUsers++ >= 10)
                                        {
                                            bRefresh = true;
                                        }

                                        break;
                                    }
                                }
                            }
                        }

                        // An item is found by the message's sender, and its Tag is then set from
                        // the endpoint in the user's info.
                        if (message.Type == MessageType.UserInfo)
                        {
                            for (int i = 0; i < m_lvUsers.Items.Count; i++)
                            {
                                if (m_lvUsers.Items[i].Tag != null)
                                {
                                    ipeUserE = (IPEndPoint)m_lvUsers.Items[i].Tag;
                                    if (message.Sender.Equals(ipeUserE))
                                    {
                                        listViewItemTemp = m_lvUsers.Items[i];
                                        break;
                                    }
                                }
                            }

                            // A user with no item yet gets a blank one, filled in just below.
                            if (listViewItemTemp == null)
                            {
                                listViewItemTemp = new ListViewItem();
                                m_lvUsers.Items.Add(listViewItemTemp);
                            }

                            listViewItemTemp.Text = userInfo.NickName;
                            listViewItemTemp.Tag = userInfo.EndPoint;

                            // New icons are appended for the changed state; the item's old icons
                            // stay in the lists until the next rebuild clears them.
                            m_lvUsers.SmallImageList.Images.Add(AddIcon(userInfo.Image, userInfo.State, bLocalUser, true));
                            m_lvUsers.LargeImageList.Images.Add(AddIcon(userInfo.Image, userInfo.State, bLocalUser, false));
                            listViewItemTemp.ImageIndex = m_lvUsers.SmallImageList.Images.Count - 1;
                        }
                    }
                    else
                    {
                        // A user this method can't identify is handled by rebuilding from
                        // Chat.UsersInfo.
                        bRefresh = true;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Event args that are not a message, such as a refresh, always rebuild.
                bRefresh = true;
            }

            if (bRefresh)
            {
                UpdateUsersList();
            }

            // Repaints the list so in-place changes to text and icons show at once.
            m_lvUsers.Invalidate();
        }

        /// <summary>
        /// Delivers new history HTML to every channel tab whose channel equals the event's channel;
        /// tabs holding other controls are skipped by the exact type check.
        /// </summary>
        private void OnHTMLChange(object sender, HTMLChangeEventArgs e)
        {
            ChannelPage channelP = null;

            // Every channel tab whose channel equals the event's channel gets the HTML.
            for (int i = 0; i < m_tabMain.TabPages.Count; i++)
            {
                if (m_tabMain.TabPages[i].Control.GetType() == typeof(ChannelPage))
                {
                    channelP = (ChannelPage)m_tabMain.TabPages[i].Control;
                    if (e.Channel.Equals(channelP.ChannelBrowser.Channel))
                    {
                        channelP.ChannelBrowser.UpdateHTML(e.HTML, true);
                    }
                }
            }
        }

        /// <summary>
        /// Opens and selects a tab for the channel another user invited us to; any exception is
        /// dropped so a failed invite leaves the window as it was.
        /// </summary>
        private void OnInvite(object sender, MessageEventArgs e)
        {
            try
            {
                m_tabMain.SelectedTab = CreateChannelP(e.Message.Sender, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies color set nSet to the form, the menu bar, the tabs, the docking manager and the
        /// plain docked windows, and stores it in the options so it is saved and used for popups.
        /// nSet must be a valid index into the Colors menu, or the menu check throws before any
        /// color changes. Set 0 goes back to system colors, 1 to 3 are fixed sets, and every other
        /// value gets the green set.
        /// </summary>
        private void ChangeColors(int nSet)
        {
            Content content = null;

            // Unchecking all commands and then checking one makes the Colors menu behave like a
            // radio group.
            for (int i = 0; i < m_menuColors.MenuCommands.Count; i++)
            {
                m_menuColors.MenuCommands[i].Checked = false;
            }
            m_menuColors.MenuCommands[nSet].Checked = true;
            m_cOptions.Colors = nSet;


            // Only set 0 resets the fonts to the system menu font; the other sets change colors
            // only and keep the fonts as they are.
            if (nSet == 0)
            {
                BackColor = SystemColors.Control;

                m_menuMain.ResetColors();
                m_menuMain.Font = SystemInformation.MenuFont;

                m_tabMain.TextColor = SystemColors.MenuText;
                m_tabMain.BackColor = SystemColors.Control;
                m_tabMain.Font = SystemInformation.MenuFont;

                m_dockingManager.ResetColors();
                m_dockingManager.CaptionFont = SystemInformation.MenuFont;
                m_dockingManager.TabControlFont = SystemInformation.MenuFont;
            }
            else if (nSet == 1)
            {
                BackColor = Color.FromArgb(255, 153, 0);

                m_menuMain.TextColor = Color.Black;
                m_menuMain.BackColor = Color.FromArgb(255, 153, 0);
                m_menuMain.SelectedTextColor = Color.Black;
                m_menuMain.SelectedBackColor = Color.FromArgb(255, 153, 0);
                m_menuMain.HighlightTextColor = Color.FromArgb(171, 38, 0);
                m_menuMain.HighlightBackColor = Color.FromArgb(251, 237, 187);

                m_tabMain.TextColor = Color.Black;
                m_tabMain.BackColor = Color.FromArgb(255, 153, 0);

                m_dockingManager.BackColor = Color.FromArgb(255, 204, 153);
                m_dockingManager.InactiveTextColor = Color.Black;
                m_dockingManager.ActiveColor = Color.FromArgb(251, 237, 187);
                m_dockingManager.ActiveTextColor = Color.FromArgb(171, 38, 0);
                m_dockingManager.ResizeBarColor = Color.FromArgb(255, 153, 0);
            }
            else if (nSet == 2)
            {
                BackColor = Color.DarkSlateBlue;

                m_menuMain.TextColor = Color.White;
                m_menuMain.BackColor = Color.DarkSlateBlue;
                m_menuMain.SelectedTextColor = Color.White;
                m_menuMain.SelectedBackColor = Color.SteelBlue;
                m_menuMain.HighlightTextColor = Color.Black;
                m_menuMain.HighlightBackColor = Color.SlateGray;

                m_tabMain.TextColor = Color.White;
                m_tabMain.BackColor = Color.DarkSlateBlue;

                m_dockingManager.BackColor = Color.DarkSlateBlue;
                m_dockingManager.InactiveTextColor = Color.White;
                m_dockingManager.ActiveColor = Color.SteelBlue;
                m_dockingManager.ActiveTextColor = Color.White;
                m_dockingManager.ResizeBarColor = Color.DarkSlateBlue;
            }
            else if (nSet == 3)
            {
                BackColor = Color.Firebrick;

                m_menuMain.TextColor = Color.White;
                m_menuMain.BackColor = Color.Firebrick;
                m_menuMain.SelectedTextColor = Color.Black;
                m_menuMain.SelectedBackColor = Color.Orange;
                m_menuMain.HighlightTextColor = Color.White;
                m_menuMain.HighlightBackColor = Color.Firebrick;

                m_tabMain.TextColor = Color.White;
                m_tabMain.BackColor = Color.Firebrick;

                m_dockingManager.BackColor = Color.Firebrick;
                m_dockingManager.InactiveTextColor = Color.White;
                m_dockingManager.ActiveColor = Color.Orange;
                m_dockingManager.ActiveTextColor = Color.Black;
                m_dockingManager.ResizeBarColor = Color.Firebrick;
            }
            else
            {
                BackColor = Color.LimeGreen;

                m_menuMain.TextColor = Color.White;
                m_menuMain.BackColor = Color.ForestGreen;
                m_menuMain.SelectedTextColor = Color.Black;
                m_menuMain.SelectedBackColor = Color.Wheat;
                m_menuMain.HighlightTextColor = Color.White;
                m_menuMain.HighlightBackColor = Color.MediumSeaGreen;

                m_tabMain.TextColor = Color.Black;
                m_tabMain.BackColor = Color.LimeGreen;

                m_dockingManager.BackColor = Color.LimeGreen;
                m_dockingManager.InactiveTextColor = Color.Black;
                m_dockingManager.ActiveColor = Color.MediumSeaGreen;
                m_dockingManager.ActiveTextColor = Color.White;
                m_dockingManager.ResizeBarColor = Color.LimeGreen;
            }


            // Only contents whose control is exactly a Form or a Panel are recolored, since
            // GetType is compared and subclasses don't match; other docked controls keep their
            // colors.
            for (int i = 0; i < m_dockingManager.Contents.Count; i++)
            {
                content = m_dockingManager.Contents[i];

                if (content.Control.GetType() == typeof(Form) || content.Control.GetType() == typeof(Panel))
                {
                    if (nSet == 0)
                    {
                        content.Control.BackColor = SystemColors.Control;
                        content.Control.ForeColor = SystemColors.ControlText;
                    }
                    else if (nSet == 1)
                    {
                        content.Control.BackColor = Color.FromArgb(255, 153, 0);
                        content.Control.ForeColor = Color.Black;
                    }
                    else if (nSet == 2)
                    {
                        content.Control.BackColor = Color.DarkSlateBlue;
                        content.Control.ForeColor = Color.White;
                    }
                    else if (nSet == 3)
                    {
                        content.Control.BackColor = Color.Firebrick;
                        content.Control.ForeColor = Color.White;
                    }
                    else
                    {
                        content.Control.BackColor = Color.LimeGreen;
                        content.Control.ForeColor = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Gives a popup menu the slide animation and the colors of the current set. Set 0 leaves
        /// the popup's own default colors; sets 1 to 3 match the highlight colors that ChangeColors
        /// gives the menu bar, and any other value gets the green set.
        /// </summary>
        private void SetPopupMenuColors(PopupMenu popupMenu)
        {
            popupMenu.AnimateStyle = Animation.SlideCenter;

            if (m_cOptions.Colors == 0)
            {
                return;
            }

            if (m_cOptions.Colors == 1)
            {                
                popupMenu.TextColor = Color.Black;
                popupMenu.BackColor = Color.FromArgb(255, 153, 0);
                popupMenu.HighlightTextColor = Color.FromArgb(171, 38, 0);
                popupMenu.HighlightColor = Color.FromArgb(251, 237, 187);
            }
            else if (m_cOptions.Colors == 2)
            {
                popupMenu.TextColor = Color.White;
                popupMenu.BackColor = Color.SteelBlue;
                popupMenu.HighlightTextColor = Color.White;
                popupMenu.HighlightColor = Color.SlateGray;
            }
            else if (m_cOptions.Colors == 3)
            {
                popupMenu.TextColor = Color.Black;
                popupMenu.BackColor = Color.Orange;
                popupMenu.HighlightTextColor = Color.White;
                popupMenu.HighlightColor = Color.Firebrick;
            }
            else
            {
                popupMenu.TextColor = Color.Black;
                popupMenu.BackColor = Color.Wheat;
                popupMenu.HighlightTextColor = Color.White;
                popupMenu.HighlightColor = Color.MediumSeaGreen;
            }
        }

        /// <summary>
        /// Rebuilds the user list from scratch: clears the items and both icon lists, adds the
        /// local user first, then one item for each entry in Chat.UsersInfo. The caller repaints;
        /// OnChangeUsers invalidates after calling this.
        /// </summary>
        private void UpdateUsersList()
        {
            UserInfo userInfo = null;
            UserInfo localUserInfo = null;

            ListViewItem newListViewItem = null;
            ListViewItem selfUserItem = null;

            // Layout is suspended while items are added one by one; ResumeLayout(false) resumes it
            // without forcing a layout pass.
            this.SuspendLayout();

            m_lvUsers.Items.Clear();
            // Clearing both icon lists with the items keeps the indices aligned: the local user's
            // icon becomes index 0 in each list.
            m_lvUsers.SmallImageList.Images.Clear();
            m_lvUsers.LargeImageList.Images.Clear();

            localUserInfo = Chat.LocalUser;

            selfUserItem = new ListViewItem();

            selfUserItem.Text = localUserInfo.NickName;
            selfUserItem.Tag = localUserInfo.EndPoint;
            
            m_lvUsers.SmallImageList.Images.Add(AddIcon(localUserInfo.Image, localUserInfo.State, true, true));
            m_lvUsers.LargeImageList.Images.Add(AddIcon(localUserInfo.Image, localUserInfo.State, true, false));
            selfUserItem.ImageIndex = m_lvUsers.SmallImageList.Images.Count - 1;

            // Добавляем запись о текущем пользователе в ListView
            m_lvUsers.Items.Add(selfUserItem);

            // Other users' icons are built with bLocal false, so a user without a picture gets the
            // second default picture.
            for (int i = 0; i < Chat.UsersInfo.Count; i++)
            {
                userInfo = Chat.UsersInfo[i];

                newListViewItem = new ListViewItem();

                newListViewItem.Text = userInfo.NickName;
                newListViewItem.Tag = userInfo.EndPoint;

                m_lvUsers.SmallImageList.Images.Add(AddIcon(userInfo.Image, userInfo.State, false, true));
                m_lvUsers.LargeImageList.Images.Add(AddIcon(userInfo.Image, userInfo.State, false, false));
                newListViewItem.ImageIndex = m_lvUsers.SmallImageList.Images.Count - 1;

                m_lvUsers.Items.Add(newListViewItem);
            }

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Returns the user's picture with the state overlay drawn on it. A null picture takes the
        /// default from the small or large list, image 0 for the local user and image 1 for others.
        /// Normal returns that picture itself without drawing; any other state takes overlay
        /// (int)eState + 1, so a state of value 1 uses image 2, just past the two defaults.
        /// </summary>
        private Image AddIcon(Image image, UserState eState, bool bLocal, bool bSmall)
        {
            if (image == null)
            {
                image = m_ilIcons[(bSmall ? 0 : 1)].Images[(bLocal ? 0 : 1)];
            }

            if (eState == UserState.Normal)
            {
                return image;
            }
            // CombineImages draws both pictures onto a new 16 or 32 pixel bitmap, matching bSmall.
            return Utility.ImageFormatter.CombineImages(image, m_ilIcons[(bSmall ? 0 : 1)].Images[(int)eState + 1], bSmall);
        }

        /// <summary>
        /// Finds the browser tab to navigate: the selected tab if it is a browser page, otherwise
        /// the first browser tab in tab order, otherwise a new one. The returned tab is not
        /// selected here; OnAddresKeyPress selects it after navigating.
        /// </summary>
        private TabPage GetBrowserPage()
        {
            TabPage browserPage = null;

            if (m_tabMain.SelectedTab != null && m_tabMain.SelectedTab.Control.GetType() == typeof(WebBrowserPage))
            {
                browserPage = m_tabMain.SelectedTab;
            }
            else
            {
                for (int i = 0; i < m_tabMain.TabPages.Count; i++)
                {
                    if (m_tabMain.TabPages[i].Control.GetType() == typeof(WebBrowserPage))
                    {
                        browserPage = m_tabMain.TabPages[i];
                        break;
                    }
                }
            }
            if (browserPage == null)
            {
                browserPage = CreateWebBrowser();
            }

            return browserPage;
        }

        /// <summary>
        /// Adds a browser tab titled from the resources and hooks its UI updates and context menu;
        /// it doesn't select the tab or load a page, which callers do.
        /// </summary>
        private TabPage CreateWebBrowser()
        {
            WebBrowserPage webBrowserP = null;
            TabPage tabPageWeb = null;

            webBrowserP = new WebBrowserPage();
            webBrowserP.UpdateUI += new UpdateUIEventHandler(OnTabPageUpdateUI);
            webBrowserP.WebBrowser.ContextMenu += new WebBrowser.ContextMenuEventHandler(OnContextMenu);

            tabPageWeb = new TabPage(GetString("TabWebBrowser"), webBrowserP);
            m_tabMain.TabPages.Add(tabPageWeb);

            return tabPageWeb;
        }

        /// <summary>
        /// Asks for the channel's topic, sets it and tells the channel; a cancelled or empty answer
        /// changes nothing.
        /// </summary>
        private void ChangeTopic(Channel channel)
        {
            string strTopic = null;
            MessageHeader message = null;

            // An empty answer, which is what a cancelled input box returns, fails the length check
            // below and so changes nothing.
            strTopic = Microsoft.VisualBasic.Interaction.InputBox(GetString("TopicPrompt"), GetString("TopicTitle"), channel.Topic, -1, -1);
            if (strTopic.Length > 0)
            {
                channel.Topic = strTopic;

                message = new MessageHeader(MessageType.Topic);
                message.Object = strTopic;
                // The local channel keeps the new topic, and the others hear of it through a Topic
                // message whose Object is the string.
                channel.Send(message);
            }
        }

        /// <summary>
        /// A picture larger than one datagram can carry is reported instead of sent.
        /// </summary>
        private void SendImage(Channel channel, string strFile)
        {
            MessageHeader message = null;

            message = new MessageHeader(MessageType.Image);
            // The file is loaded before the try, so only a SocketException from sending is caught
            // here; an error loading the file goes to the caller.
            message.Object = Image.FromFile(strFile);
            try
            {
                // The image goes out over the channel's own connection type.
                channel.Send(message, channel.ConnectionType);
            }
            catch (System.Net.Sockets.SocketException)
            {
                MessageBox.Show(this, GetString("ImageTooLarge"), GetString("Title"));
            }
        }

        /// <summary>
        /// Checks the State menu command whose position equals the state's value, unchecks the
        /// rest, stores the state on the local user and sends the local user's info to the others.
        /// </summary>
        private void ChangeState(UserState eState)
        {
            for (int i = 0; i < m_menuState.MenuCommands.Count; i++)
            {
                m_menuState.MenuCommands[i].Checked = (i == (int)eState);
            }

            Chat.LocalUser.State = eState;
            Chat.SendLocalUserInfo();
        }

        /// <summary>
        /// Sets the window caption to the selected tab's title followed by " - " and the program's
        /// title, or just the program's title when no tab is selected.
        /// </summary>
        private void UpdateTitleBar()
        {
            if (m_tabMain.SelectedTab == null)
            {
                Text = GetString("Title");
            }
            else
            {
                Text = m_tabMain.SelectedTab.Title + " - " + GetString("Title");
            }
        }

        /// <summary>
        /// Leaves every channel and the group and saves the options, then ends the program. The
        /// work is done once, however often this is called (menu, then the closing window).
        /// </summary>
        private void CloseApp()
        {
            if (m_bClosed)
            {
                return;
            }
            // The flag is set before any leaving, so the call from OnClosed after Application.Exit
            // returns here and doesn't repeat the work.
            m_bClosed = true;

            // Leave removes the channel from the list.
            while (Chat.Channels.Count > 0)
            {
                Chat.Channels[0].Leave();
            }
            // The group is left only after every channel, and the options are saved last, just
            // before the message loop ends.
            Chat.Leave();
            SaveOptions();

            // Ends the loop started in Main; the window's closing then reaches OnClosed, which
            // finds m_bClosed set.
            Application.Exit();
        }

        /// <summary>
        /// Opens a note window addressed to the user.
        /// </summary>
        internal static void WriteNote(Chat chat, IPEndPoint ipeUser)
        {
            // Static, so windows other than this form can open a note with their Chat. The title
            // holds the addressee's nickname from ChatProxy.GetNickName, and the body starts
            // empty.
            NoteWrite noteWrite = new NoteWrite();

            noteWrite.Chat = chat;
            noteWrite.Destination = ipeUser;
            noteWrite.Show(String.Format(GetString("NoteWriteTitle"), ChatProxy.GetNickName(chat, ipeUser)), GetString("NoteWriteDescription"),
                "", GetString("NoteSend"), GetString("NoteCancel"));
        }

        #endregion
        #region Override & Overload Methods & event handlers

        /// <summary>
        /// The group is joined once the window's handle exists, so the proxy can pass the Join
        /// echo on to it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load before the group is joined.
            base.OnLoad(e);
            // The same port is used for the local socket and the group endpoint; IPAddress.Parse
            // throws on a group value that isn't a valid address.
            Chat.Join(m_cOptions.Port, new IPEndPoint(IPAddress.Parse(m_cOptions.Group), m_cOptions.Port));
        }

        /// <summary>
        /// Closing the window goes through the same leave-and-save path as the Close menu.
        /// </summary>
        protected override void OnClosed(EventArgs e)
		{
            CloseApp();
            base.OnClosed(e);
        }

        /// <summary>
        /// Popups from the docking windows get the current color set; the cancel args are left
        /// alone, so the menu still shows.
        /// </summary>
        protected void OnDWContextMenu(PopupMenu pm, CancelEventArgs e)
        {
            SetPopupMenuColors(pm);
        }

        /// <summary>
        /// Keeps titles and web toolbar in step with browser pages. A Title change from any page
        /// renames the tab holding that page and refreshes the caption. Back, Forward and Address
        /// changes count only from the selected page, so the buttons and address box always show
        /// the visible page.
        /// </summary>
        protected void OnTabPageUpdateUI(object sender, UpdateUIEventArgs e)
        {
            WebBrowserPage webBrowserP = null;
            TabPage tabPage = null;

            if (e.Element == UpdateUIElement.Title)
            {
                for (int i = 0; i < m_tabMain.TabPages.Count; i++)
                {
                    tabPage = m_tabMain.TabPages[i];
                    if (tabPage.Control == sender)
                    {
                        tabPage.Title = ((WebBrowserPage)sender).Title;
                        UpdateTitleBar();
                        break;
                    }
                }
            }
            else if (m_tabMain.SelectedTab.Control == sender)
            {
                webBrowserP = (WebBrowserPage)sender;
                if (e.Element == UpdateUIElement.Back)
                {
                    // Back and Forward buttons follow the page's history at index 0 and 1.
                    m_buttonsWeb[0].Enabled = webBrowserP.CanGoBack;
                }
                else if (e.Element == UpdateUIElement.Forward)
                {
                    m_buttonsWeb[1].Enabled = webBrowserP.CanGoForward;
                }
                else if (e.Element == UpdateUIElement.Address)
                {
                    m_txtAddress.Text = webBrowserP.Address;
                }
            }
        }

        #endregion
        #region EventHandlers

        private void OnMenuClose(object sender, EventArgs e)
        {
            CloseApp();
        }

        /// <summary>
        /// Each color command passes its position in the Colors menu, 0 to 4, to ChangeColors.
        /// </summary>
        private void OnMenuChangeColorStandart(object sender, EventArgs e)
        {
            ChangeColors(0);
        }

        private void OnMenuChangeColorCodeProject(object sender, EventArgs e)
        {
            ChangeColors(1);
        }

        private void OnMenuChangeColorSlateBlue(object sender, EventArgs e)
        {
            ChangeColors(2);
        }

        private void OnMenuChangeColorFireBrick(object sender, EventArgs e)
        {
            ChangeColors(3);
        }

        private void OnMenuChangeColorForestGreen(object sender, EventArgs e)
        {
            ChangeColors(4);
        }

        /// <summary>
        /// The new tab is selected first, so the cast reads the page just created before it goes to
        /// its home page.
        /// </summary>
        private void OnToolBarNewWebBrowser(object sender, EventArgs e)
        {
            m_tabMain.SelectedTab = CreateWebBrowser();
            ((WebBrowserPage)m_tabMain.SelectedTab.Control).WebBrowser.GoHome();
        }

        /// <summary>
        /// Asks for a topic only when a channel tab is selected; otherwise the click does nothing.
        /// </summary>
        private void OnToolBarTopicChange(object sender, EventArgs e)
        {
            ChannelPage channelP = null;

            if (m_tabMain.SelectedTab != null && m_tabMain.SelectedTab.Control.GetType() == typeof(ChannelPage))
            {
                channelP = (ChannelPage)m_tabMain.SelectedTab.Control;
                ChangeTopic(channelP.ChannelBrowser.Channel);
            }
        }

        /// <summary>
        /// Offers the file dialog only when a channel tab is selected; the picture goes to that
        /// tab's channel.
        /// </summary>
        private void OnToolBarSendImage(object sender, EventArgs e)
        {
            OpenFileDialog dialogImage = null;

            if (m_tabMain.SelectedTab != null && m_tabMain.SelectedTab.Control.GetType() == typeof(ChannelPage))
            {
                dialogImage = new OpenFileDialog();
                dialogImage.Filter = GetString("ImageFilter");
                if (dialogImage.ShowDialog(this) == DialogResult.OK)
                {
                    SendImage(((ChannelPage)m_tabMain.SelectedTab.Control).ChannelBrowser.Channel, dialogImage.FileName);
                }
            }
        }

        /// <summary>
        /// Back and Forward act only on a selected browser page.
        /// </summary>
        private void OnToolBarBack(object sender, EventArgs e)
        {
            if (m_tabMain.SelectedTab != null && m_tabMain.SelectedTab.Control.GetType() == typeof(WebBrowserPage))
            {
                ((WebBrowserPage)m_tabMain.SelectedTab.Control).WebBrowser.GoBack();
            }
        }

        private void OnToolBarForward(object sender, EventArgs e)
        {
            if (m_tabMain.SelectedTab != null && m_tabMain.SelectedTab.Control.GetType() == typeof(WebBrowserPage))
            {
                ((WebBrowserPage)m_tabMain.SelectedTab.Control).WebBrowser.GoForward();
            }
        }

        /// <summary>
        /// Enter sends the message box's text to its channel and clears the box; an empty box
        /// sends nothing.
        /// </summary>
        private void OnTxtBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // ChannelPage raises NewMessage with itself as sender, so the cast reaches the page's
            // text box and channel.
            ChannelPage channelP = (ChannelPage)sender;

            if (e.KeyChar == '\r')
            {
                if (channelP.MessageTextBox.Text.Length > 0)
                {
                    channelP.ChannelBrowser.Channel.Send(channelP.MessageTextBox.Text);
                    channelP.MessageTextBox.Clear();
                }
                // Handled is set for every Enter, sent or not, so the key doesn't add a line break
                // to the box.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copy and Select all work on the document of the browser that asked.
        /// </summary>
        private void OnContextMenu(object sender, WebBrowser.ContextMenuEventArgs e)
        {
            // The two delegates capture this browser's document, so Copy and Select all act on the
            // browser that was right-clicked.
            HtmlDocument document = ((WebBrowser.WebBrowserEx)sender).Document;
            PopupMenu popupMenu = new PopupMenu();

            popupMenu.MenuCommands.Add(new MenuCommand(GetString("MenuCopy"), delegate { document.ExecCommand("Copy", false, null); }));
            popupMenu.MenuCommands.Add(new MenuCommand(GetString("MenuSelectAll"), delegate { document.ExecCommand("SelectAll", false, null); }));
            SetPopupMenuColors(popupMenu);
            popupMenu.TrackPopup(e.Point);
        }

        /// <summary>
        /// Opens a private channel with the selected user, unless that is the local user.
        /// </summary>
        private void OnUsersDoubleClick(object sender, EventArgs e)
        {
            // Also runs from the user popup's Private chat command. Needs exactly one selected
            // user, compared by endpoint with the local user, so the local user can't open a
            // channel with itself.
            IPEndPoint ipeUser = null;

            if (m_lvUsers.SelectedItems.Count == 1)
            {
                ipeUser = (IPEndPoint)m_lvUsers.SelectedItems[0].Tag;
                if (!ipeUser.Equals(Chat.LocalUser.EndPoint))
                {
                    m_tabMain.SelectedTab = CreateChannelP(ipeUser, false);
                }
            }
        }

        /// <summary>
        /// A right-click on a user selects that item first, because both popup commands read the
        /// list's selection.
        /// </summary>
        private void OnUsersMouseUp(object sender, MouseEventArgs e)
        {
            ListViewItem listViewItem = m_lvUsers.GetItemAt(e.X, e.Y);
            PopupMenu popupMenu = null;

            if (e.Button == MouseButtons.Right && listViewItem != null)
            {
                listViewItem.Selected = true;

                popupMenu = new PopupMenu();
                popupMenu.MenuCommands.Add(new MenuCommand(GetString("MenuPrivateChat"), new EventHandler(OnUsersDoubleClick)));
                popupMenu.MenuCommands.Add(new MenuCommand(GetString("MenuSendNote"), new EventHandler(OnUsersSendNote)));
                SetPopupMenuColors(popupMenu);
                // The mouse point is relative to the list, so it is turned into screen coordinates
                // for the popup.
                popupMenu.TrackPopup(m_lvUsers.PointToScreen(e.Location));
            }
        }

        /// <summary>
        /// Writes to the first selected user; run from the popup after the mouse-up has selected
        /// the clicked item.
        /// </summary>
        private void OnUsersSendNote(object sender, EventArgs e)
        {
            WriteNote(Chat, (IPEndPoint)m_lvUsers.SelectedItems[0].Tag);
        }

        /// <summary>
        /// A note from a user opens in a window of its own.
        /// </summary>
        private void OnNote(object sender, MessageEventArgs e)
        {
            // The reply goes back to the sender; the note's text travels as the message's Object
            // string.
            NoteRead noteRead = new NoteRead();

            noteRead.Chat = Chat;
            noteRead.Destination = e.Message.Sender;
            noteRead.Show(String.Format(GetString("NoteReadTitle"), ChatProxy.GetNickName(Chat, e.Message.Sender)), GetString("NoteReadDescription"),
                (string)e.Message.Object, GetString("NoteReply"), GetString("NoteCancel"));
        }

        /// <summary>
        /// Each state command passes its UserState to ChangeState, which also updates the menu's
        /// check marks.
        /// </summary>
        private void OnMenuStateNormal(object sender, EventArgs e)
        {
            ChangeState(UserState.Normal);
        }

        private void OnMenuStateDND(object sender, EventArgs e)
        {
            ChangeState(UserState.DND);
        }

        private void OnMenuStateBRB(object sender, EventArgs e)
        {
            ChangeState(UserState.BRB);
        }

        private void OnMenuStateAway(object sender, EventArgs e)
        {
            ChangeState(UserState.Away);
        }

        private void OnMenuStateOffline(object sender, EventArgs e)
        {
            ChangeState(UserState.Offline);
        }

        /// <summary>
        /// Both views work because every item's icon index is valid in the small and the large
        /// list.
        /// </summary>
        private void OnMenuViewLargeIcons(object sender, EventArgs e)
        {
            m_lvUsers.View = View.LargeIcon;
        }

        private void OnMenuViewSmallIcons(object sender, EventArgs e)
        {
            m_lvUsers.View = View.SmallIcon;
        }

        /// <summary>
        /// Asks everyone again; plain event args make OnChangeUsers rebuild the list, which the
        /// answers then fill.
        /// </summary>
        private void OnMenuViewRefresh(object sender, EventArgs e)
        {
            Chat.Refresh();
            OnChangeUsers(this, e);
        }

        /// <summary>
        /// Enter in the address box navigates a browser tab to the typed text, picked or created by
        /// GetBrowserPage, and brings that tab to the front; Handled keeps the key out of the box.
        /// </summary>
        private void OnAddresKeyPress(object sender, KeyPressEventArgs e)
        {
            TabPage tabPage = null;
            WebBrowser.WebBrowserEx webBrowser = null;

            if (e.KeyChar == '\r')
            {
                tabPage = GetBrowserPage();
                webBrowser = ((WebBrowserPage)tabPage.Control).WebBrowser;
                webBrowser.Navigate(m_txtAddress.Text);
                m_tabMain.SelectedTab = tabPage;
                e.Handled = true;
            }
        }

        #endregion
        #region Common Utilits

        /// <summary>
        /// Looks up a text resource by name; the manager is the one set in Main.
        /// </summary>
        internal static string GetString(string strName)
        {
            return m_resourcesText.GetString(strName);
        }

        /// <summary>
        /// Icons are converted to bitmaps, so callers always get an Image whatever type the
        /// resource holds.
        /// </summary>
        internal static Image GetImage(string strName)
        {
            Image imageValue;
            object objTemp = null;

            objTemp = m_resourcesImages.GetObject(strName);
            if (objTemp.GetType() == typeof(Icon))
            {
                imageValue = ((Icon)objTemp).ToBitmap();
            }
            else
            {
                imageValue = (Image)objTemp;
            }

            return imageValue;
        }

        /// <summary>
        /// Reads the proxy's Chat on each use, so the handlers that use it need m_proxyChat to be
        /// set.
        /// </summary>
        private Chat Chat
        {
            get
            {
                return m_proxyChat.Chat;
            }
        }

        #endregion
    }
}
