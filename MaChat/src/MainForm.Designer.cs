using System;
using System.Drawing;
using System.Windows.Forms;

using ChatLibrary;

using Crownwood.Magic.Controls;
using Crownwood.Magic.Docking;
using Crownwood.Magic.Menus;

using TabControl = Crownwood.Magic.Controls.TabControl;

namespace MaChat
{
	public partial class MainForm
	{
		#region Construction

		public MainForm()
		{
			InitializeComponent();

			m_proxyChat = new ChatProxy(this);
			m_proxyChat.UserJoinMsg += new MessageEventHandler(OnChangeUsers);
			m_proxyChat.UserLeaveMsg += new MessageEventHandler(OnChangeUsers);
			m_proxyChat.UserUpdateMsg += new MessageEventHandler(OnChangeUsers);
			m_proxyChat.InviteMsg += new MessageEventHandler(OnInvite);
			m_proxyChat.NoteMsg += new MessageEventHandler(OnNote);
			m_proxyChat.HTMLChange += new HTMLChangeEventHandler(OnHTMLChange);
			Chat.LocalUser.NickName = m_cOptions.NickName;

			ChangeColors(m_cOptions.Colors);
			UpdateTitleBar();
		}

		/// <summary>
		/// Makes the window's controls: the tabs in the middle, the users list, the toolbar and the
		/// address bar in docking windows around them, and the menu above.
		/// </summary>
		private void InitializeComponent()
		{
			string[] arIcons = { "UserLocal", "UserRemote", "StateDND", "StateBRB", "StateAway", "StateOffline" };
			MaChat.Controls.ToolBar toolBar = null;
			Panel panelAddress = null;
			MenuCommand menuFile = null;

			SuspendLayout();
			Size = new Size(800, 600);

			// List 0 holds the 16 pixel icons and list 1 the 32 pixel ones: the own picture, the
			// remote picture, then the state overlays in the order of UserState.
			m_ilIcons = new ImageList[] { CreateImageList(16), CreateImageList(32) };
			for (int i = 0; i < arIcons.Length; i++)
			{
				m_ilIcons[0].Images.Add(GetImage(arIcons[i] + "16"));
				m_ilIcons[1].Images.Add(GetImage(arIcons[i] + "32"));
			}

			m_tabMain = new TabControl();
			m_tabMain.Dock = DockStyle.Fill;
			m_tabMain.SelectionChanged += delegate { UpdateTitleBar(); };
			Controls.Add(m_tabMain);

			m_lvUsers = new ListView();
			m_lvUsers.Width = 160;
			m_lvUsers.View = View.SmallIcon;
			m_lvUsers.MultiSelect = false;
			m_lvUsers.SmallImageList = CreateImageList(16);
			m_lvUsers.LargeImageList = CreateImageList(32);
			m_lvUsers.DoubleClick += new EventHandler(OnUsersDoubleClick);
			m_lvUsers.MouseUp += new MouseEventHandler(OnUsersMouseUp);

			toolBar = new MaChat.Controls.ToolBar();
			toolBar.Width = 120;
			// A font of whole points, whose text fits the toolbar's 20 pixel buttons.
			toolBar.Font = new Font(Font.FontFamily, 8);
			m_buttonTopic = toolBar.AddButton(GetString("ButtonTopic"), null, new EventHandler(OnToolBarTopicChange));
			m_buttonSendImage = toolBar.AddButton(GetString("ButtonSendImage"), null, new EventHandler(OnToolBarSendImage));
			toolBar.AddButton(GetString("ButtonNewWebBrowser"), null, new EventHandler(OnToolBarNewWebBrowser));
			m_buttonsWeb = new Button[2];
			m_buttonsWeb[0] = toolBar.AddButton(GetString("ButtonBack"), null, new EventHandler(OnToolBarBack));
			m_buttonsWeb[1] = toolBar.AddButton(GetString("ButtonForward"), null, new EventHandler(OnToolBarForward));

			m_txtAddress = new TextBox();
			m_txtAddress.Dock = DockStyle.Fill;
			m_txtAddress.KeyPress += new KeyPressEventHandler(OnAddresKeyPress);
			panelAddress = new Panel();
			panelAddress.Height = m_txtAddress.PreferredHeight;
			panelAddress.Controls.Add(m_txtAddress);

			m_dockingManager = new DockingManager(this);
			m_dockingManager.ContextMenu += new DockingContextMenuHandler(OnDWContextMenu);
			m_dockingManager.DockContent(m_dockingManager.Contents.Add(m_lvUsers, GetString("ContentUsers")), DockStyle.Left);
			m_dockingManager.DockContent(m_dockingManager.Contents.Add(toolBar, GetString("ContentToolBar")), DockStyle.Right);
			m_dockingManager.DockContent(m_dockingManager.Contents.Add(panelAddress, GetString("ContentAddress")), DockStyle.Top);

			m_menuMain = new MenuControl();
			menuFile = m_menuMain.MenuCommands.Add(new MenuCommand(GetString("MenuFile")));
			menuFile.MenuCommands.Add(new MenuCommand(GetString("MenuClose"), new EventHandler(OnMenuClose)));

			m_menuView = m_menuMain.MenuCommands.Add(new MenuCommand(GetString("MenuView")));
			m_menuView.MenuCommands.Add(new MenuCommand(GetString("MenuLargeIcons"), new EventHandler(OnMenuViewLargeIcons)));
			m_menuView.MenuCommands.Add(new MenuCommand(GetString("MenuSmallIcons"), new EventHandler(OnMenuViewSmallIcons)));
			m_menuView.MenuCommands.Add(new MenuCommand(GetString("MenuRefresh"), new EventHandler(OnMenuViewRefresh)));

			// In the order of UserState, which ChangeState's check marks rely on.
			m_menuState = m_menuMain.MenuCommands.Add(new MenuCommand(GetString("MenuState")));
			m_menuState.MenuCommands.Add(new MenuCommand(GetString("MenuStateNormal"), new EventHandler(OnMenuStateNormal))).Checked = true;
			m_menuState.MenuCommands.Add(new MenuCommand(GetString("MenuStateDND"), new EventHandler(OnMenuStateDND)));
			m_menuState.MenuCommands.Add(new MenuCommand(GetString("MenuStateBRB"), new EventHandler(OnMenuStateBRB)));
			m_menuState.MenuCommands.Add(new MenuCommand(GetString("MenuStateAway"), new EventHandler(OnMenuStateAway)));
			m_menuState.MenuCommands.Add(new MenuCommand(GetString("MenuStateOffline"), new EventHandler(OnMenuStateOffline)));

			// In the order of the colour sets of ChangeColors.
			m_menuColors = m_menuMain.MenuCommands.Add(new MenuCommand(GetString("MenuColors")));
			m_menuColors.MenuCommands.Add(new MenuCommand(GetString("MenuColorStandard"), new EventHandler(OnMenuChangeColorStandart)));
			m_menuColors.MenuCommands.Add(new MenuCommand(GetString("MenuColorOrange"), new EventHandler(OnMenuChangeColorCodeProject)));
			m_menuColors.MenuCommands.Add(new MenuCommand(GetString("MenuColorSlateBlue"), new EventHandler(OnMenuChangeColorSlateBlue)));
			m_menuColors.MenuCommands.Add(new MenuCommand(GetString("MenuColorFireBrick"), new EventHandler(OnMenuChangeColorFireBrick)));
			m_menuColors.MenuCommands.Add(new MenuCommand(GetString("MenuColorForestGreen"), new EventHandler(OnMenuChangeColorForestGreen)));
			Controls.Add(m_menuMain);

			// The tabs take what the docked windows and the menu leave.
			m_tabMain.BringToFront();
			ResumeLayout(false);
		}

		private static ImageList CreateImageList(int nSize)
		{
			ImageList imageList = new ImageList();

			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.ImageSize = new Size(nSize, nSize);

			return imageList;
		}

		#endregion
	}
}
