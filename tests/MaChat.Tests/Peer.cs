using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ChatLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaChat.Tests
{
    /// <summary>
    /// Another user on the test LAN, played by a plain UdpClient that speaks the chat's wire
    /// format: BinaryFormatter-serialized MessageHeaders.
    /// </summary>
    public class Peer : IDisposable
    {
        public static readonly IPAddress Group = IPAddress.Parse("239.255.77.1");
        private static int s_nNextPort = 42000;

        public readonly UdpClient Udp;
        public readonly IPEndPoint EndPoint;

        public Peer()
        {
            EndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), NextPort());
            Udp = new UdpClient(EndPoint.Port);
            Udp.JoinMulticastGroup(Group);
        }

        /// <summary>
        /// Hears only the group's datagrams to that port, beside a chat that listens on it.
        /// </summary>
        public Peer(int nGroupPort)
        {
            EndPoint = new IPEndPoint(Group, nGroupPort);
            Udp = new UdpClient();
            Udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Udp.Client.Bind(EndPoint);
            Udp.JoinMulticastGroup(Group);
        }

        public static int NextPort()
        {
            return Interlocked.Increment(ref s_nNextPort);
        }

        /// <summary>A joined chat whose multicasts go to nGroupPort (its own port when 0).</summary>
        public static Chat StartChat(string strNick, int nGroupPort = 0)
        {
            Chat chat = new Chat();
            int nPort = NextPort();

            chat.LocalUser.NickName = strNick;
            chat.Join(nPort, new IPEndPoint(Group, nGroupPort == 0 ? nPort : nGroupPort));
            return chat;
        }

        public void Send(MessageHeader msg, IPEndPoint ipeTo, string strChannel = null)
        {
            MemoryStream stm = new MemoryStream();

            msg.Sender = EndPoint;
            msg.Channel = strChannel;
            new BinaryFormatter().Serialize(stm, msg);
            Udp.Send(stm.ToArray(), (int)stm.Length, ipeTo);
        }

        public void Send(MessageType eType, object obj, Chat chat, string strChannel = null)
        {
            Send(new MessageHeader(eType) { Object = obj }, chat.LocalUser.EndPoint, strChannel);
        }

        /// <summary>The next message of that type within the time, or null.</summary>
        public MessageHeader Receive(MessageType eType, int nMilliseconds = 3000)
        {
            IPEndPoint ipeFrom = null;
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nMilliseconds);

            while (DateTime.Now < dtEnd)
            {
                Udp.Client.ReceiveTimeout = Math.Max(1, (int)(dtEnd - DateTime.Now).TotalMilliseconds);
                try
                {
                    byte[] byteData = Udp.Receive(ref ipeFrom);
                    MessageHeader msg = (MessageHeader)new BinaryFormatter().Deserialize(new MemoryStream(byteData));
                    if (msg.Type == eType)
                    {
                        return msg;
                    }
                }
                catch (SocketException)
                {
                }
            }
            return null;
        }

        public UserInfo Info(string strNick)
        {
            return new UserInfo(strNick, EndPoint, UserState.Normal);
        }

        /// <summary>Waits on the test's thread for a condition that the listener thread makes true.</summary>
        public static bool Wait(Func<bool> condition, int nMilliseconds = 3000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nMilliseconds);
            while (!condition())
            {
                if (DateTime.Now > dtEnd)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            Udp.Close();
        }
    }
}
