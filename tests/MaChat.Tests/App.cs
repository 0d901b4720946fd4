/*
 * Starts the program by invoking MainForm's non-public static Main through reflection on a new STA
 * thread, after writing the nickname, group, port and colour options under Software\MaChat. The
 * constructor returns only once the main form is open and its user list holds one entry. Tests
 * then run code on the form's thread through OnUI and Call, and read private members by name with
 * Get. Dispose closes the form and waits for that thread to end.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ChatLibrary;
using Crownwood.Magic.Menus;
using Microsoft.Win32;
using Xunit;

namespace MaChat.Tests
{
    /// <summary>
    /// The program started through its own Main on a thread of its own, with its options in the
    /// registry of this test run's HOME; the tests reach its parts by name.
    /// </summary>
    public class App : IDisposable
    {
        /// <summary>
        /// Null until the constructor's wait finds the open MainForm; every OnUI call marshals
        /// through this form.
        /// </summary>
        public MainForm Form;
        public readonly int Port;
        private Thread m_thread;

        /// <summary>
        /// A port of 0 draws a fresh one from Peer.NextPort, and nColors is written unchanged as
        /// the Colors option.
        /// </summary>
        public App(string strNick = "me", int nPort = 0, int nColors = 0)
        {
            Port = (nPort == 0) ? Peer.NextPort() : nPort;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MaChat"))
            {
                key.SetValue("NickName", strNick);
                key.SetValue("Group", Peer.Group.ToString());
                key.SetValue("Port", Port);
                key.SetValue("Colors", nColors);
            }
            // Main is invoked with no arguments, and the thread ends when Main returns, which
            // Closed and Dispose detect with Join and IsAlive.
            m_thread = new Thread(() => typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            // Windows Forms needs a single-threaded apartment on the thread that creates the form.
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();
            // The predicate sets Form as a side effect, and && runs OnUI only once Form is set;
            // the single entry is the app's own user.
            Assert.True(Peer.Wait(() => (Form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null
                && OnUI(() => Users.Items.Count == 1), 20000));
        }

        public T OnUI<T>(Func<T> function)
        {
            // Invoke runs the delegate on the UI thread, blocks until it finishes, and returns its
            // result as object, which is cast back to T.
            return (T)Form.Invoke(function);
        }

        public void OnUI(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// Get looks for a field first and then a property; if neither exists, GetProperty returns
        /// null and the GetValue call throws. It reads on the caller's thread.
        /// </summary>
        public static object Get(object obj, string strMember)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = obj.GetType().GetField(strMember, flags);
            return (field != null) ? field.GetValue(obj) : obj.GetType().GetProperty(strMember, flags).GetValue(obj);
        }

        public object Call(object obj, string strMethod, params object[] args)
        {
            // Used to reach protected handlers such as OnClick; GetMethod throws on overloaded
            // names, and exceptions from the method arrive wrapped in TargetInvocationException.
            return OnUI(() => obj.GetType().GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(obj, args));
        }

        public object Call(string strMethod, params object[] args)
        {
            return Call(Form, strMethod, args);
        }

        public void Click(MenuCommand command)
        {
            // The MenuCommand's Host member holds the ToolStripMenuItem, whose PerformClick fires
            // the command's Click on the UI thread.
            OnUI(() => ((ToolStripMenuItem)Get(command, "Host")).PerformClick());
        }

        public MenuCommand Menu(int nMenu, int nCommand)
        {
            // nMenu picks a top-level command on the bar, and nCommand picks an entry in its
            // drop-down.
            return ((MenuControl)Get(Form, "m_menuMain")).MenuCommands[nMenu].MenuCommands[nCommand];
        }

        public Chat Chat
        {
            get { return ((ChatProxy)Get(Form, "m_proxyChat")).Chat; }
        }

        public ListView Users
        {
            get { return (ListView)Get(Form, "m_lvUsers"); }
        }

        public string[] UserNames()
        {
            return OnUI(() => Users.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
        }

        public ChannelPage SelectedChannelPage()
        {
            return OnUI(() => (ChannelPage)((Crownwood.Magic.Controls.TabControl)Get(Form, "m_tabMain")).SelectedTab.Control);
        }

        public string History(ChannelPage channelP)
        {
            return OnUI(() => (string)Get(channelP.ChannelBrowser, "m_strHTML"));
        }

        /// <summary>
        /// Answers the next dialog that opens: writes the text into its box, if it has one, and
        /// accepts it.
        /// </summary>
        public void AnswerDialog(string strText)
        {
            // Runs on its own thread and must be started before the action that opens the dialog,
            // because that action, made through Call, blocks the test thread.
            new Thread(() =>
            {
                Form dialog = null;
                // Any visible form other than MainForm counts; if none appears within 10 s, dialog
                // stays null and Invoke throws on this thread.
                Peer.Wait(() => (dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(f => !(f is MainForm) && f.Visible)) != null, 10000);
                dialog.Invoke((Action)(() =>
                {
                    // Only a TextBox placed directly on the dialog is found, not one nested in
                    // another container.
                    TextBox box = dialog.Controls.OfType<TextBox>().FirstOrDefault();
                    if (box != null)
                    {
                        box.Text = strText;
                    }
                    if (dialog.AcceptButton != null)
                    {
                        dialog.AcceptButton.PerformClick();
                    }
                    else
                    {
                        dialog.Close();
                    }
                }));
            }).Start();
        }

        public bool Closed()
        {
            // Returns false if the program's thread is still running after 10 s.
            return m_thread.Join(10000);
        }

        public void Dispose()
        {
            if (m_thread.IsAlive)
            {
                // BeginInvoke queues the close without waiting on the UI thread, and Closed then
                // waits up to 10 s for Main to return.
                Form.BeginInvoke((Action)Form.Close);
                Closed();
            }
        }
    }
}
