/*
 * Wraps a UdpClient for multicast chat traffic. Connect binds the local port, joins the multicast
 * group and starts a listener thread that raises Receive with each datagram's bytes and sender.
 * The Send overloads go to a given endpoint or, without one, to the group. Close stops the
 * listener, leaves the group and closes the socket, so Connect must come first, and Terminator
 * must be set before Close for the listener to stop on its own. Receive handlers run on the
 * listener thread, not the caller's.
 */
namespace ChatLibrary.Core
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Text;

    /// <summary>
    /// Passes one raw datagram, and the endpoint it came from, to Receive handlers.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        private byte[] m_byteMessage;
        private IPEndPoint m_ipeSender;

        public byte[] Message
        {
            get
            {
                return this.m_byteMessage;
            }
            set
            {
                this.m_byteMessage = value;
            }
        }

        public IPEndPoint Sender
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
    }

    public class Connection
    {
        public event ConnectionEventHandler Receive;

        private IPEndPoint m_ipeLocalEndPoint;
        private IPEndPoint m_ipeMulticastGroup;
        private byte[] m_byteTerminator;
        private UdpClient m_netUdp;
        private Thread m_tMainListener;

        public void Connect(int nLocalPort, IPEndPoint ipeMulticastGroup)
        {
            this.m_ipeMulticastGroup = ipeMulticastGroup;

            // LocalEndPoint pairs the first address the host name resolves to with the local port.
            // Close sends the terminator there.
            IPHostEntry myIPHost = Dns.Resolve(Dns.GetHostName());
            this.m_ipeLocalEndPoint = new IPEndPoint(myIPHost.AddressList[0], nLocalPort);

            this.m_netUdp = new UdpClient(nLocalPort);
            this.m_netUdp.JoinMulticastGroup(this.m_ipeMulticastGroup.Address);

            this.m_tMainListener = new Thread(new ThreadStart(Listener));
            // The apartment state has to be set before Start.
            this.m_tMainListener.ApartmentState = ApartmentState.STA;
            this.m_tMainListener.Start();
        }

        /// <summary>
        /// The terminator, if one is set, goes to our own endpoint so the blocked Receive returns
        /// and the loop breaks. Abort follows as a fallback, also when that send fails, and Join
        /// waits for the thread before the socket is closed; a failed send is still thrown.
        /// </summary>
        public void Close()
        {
            try
            {
                if (this.m_byteTerminator != null)
                {
                    Send(this.m_byteTerminator, m_ipeLocalEndPoint);
                }
            }
            finally
            {
                this.m_tMainListener.Abort();
                this.m_tMainListener.Join();

                this.m_netUdp.DropMulticastGroup(this.m_ipeMulticastGroup.Address);
                this.m_netUdp.Close();
            }
        }

        public void Send(string strText, IPEndPoint ipeRemoteHost)
        {
            // ASCII encoding turns characters outside its range into question marks, so only plain
            // ASCII text arrives unchanged.
            byte[] myBuffer = Encoding.ASCII.GetBytes(strText);
            m_netUdp.Send(myBuffer, myBuffer.Length, ipeRemoteHost);
        }

        public void Send(string strText)
        {
            Send(strText, m_ipeMulticastGroup);
        }

        public void Send(byte[] byteMessage, IPEndPoint ipeRemoteHost)
        {
            // Sends the whole array as one datagram.
            m_netUdp.Send(byteMessage, byteMessage.Length, ipeRemoteHost);
        }

        public void Send(byte[] byteMessage)
        {
            Send(byteMessage, this.m_ipeMulticastGroup);
        }

        private void Listener()
        {
            byte[] myBuffer;
            IPEndPoint myRemoteEndPoint = null;

            // A datagram that fails is dropped, traced, and the loop continues, so only the
            // terminator datagram ends it. A Receive with no subscribers throws here too.
            while (true)
            {
                try
                {
                    // Blocks until a datagram arrives, then fills myRemoteEndPoint with its
                    // sender.
                    myBuffer = this.m_netUdp.Receive(ref myRemoteEndPoint);
                    // A matching datagram from any sender ends the loop, not only the self-send in
                    // Close.
                    if (CheckForTerminator(myBuffer))
                    {
                        break;
                    }
                    // Handlers run here on the listener thread, one datagram at a time, so a slow
                    // handler delays later reception.
                    this.Receive(this, new ConnectionEventArgs { Message = myBuffer, Sender = myRemoteEndPoint });
                } 
                catch (Exception exError)
                {
                    System.Diagnostics.Trace.WriteLine(exError);
                }
            }
        }

        /// <summary>
        /// Matches only a datagram whose length and every byte equal the terminator; with no
        /// Terminator set, nothing matches.
        /// </summary>
        private bool CheckForTerminator(byte[] byteMessage)
        {
            if (this.m_byteTerminator == null || byteMessage.Length != this.m_byteTerminator.Length)
            {
                return false;
            }

            // For example, with a 2-byte terminator, a 2-byte datagram whose second byte differs
            // fails at i = 1, while a 3-byte datagram already failed the length test.
            for (int i = 0; i < this.m_byteTerminator.Length; i++)
            {
                if (byteMessage[i] != this.m_byteTerminator[i])
                {
                    return false;
                }
            }

            return true;
        }

        public IPEndPoint MulticastGroupEndPoint
        {
            get
            {
                return m_ipeMulticastGroup;
            }
        }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                return this.m_ipeLocalEndPoint;
            }
        }

        /// <summary>
        /// CheckForTerminator compares every datagram against this, and Close sends it. Leaving it
        /// null disables both.
        /// </summary>
        public byte[] Terminator
        {
            get
            {
                return this.m_byteTerminator;
            }
            set
            {
                this.m_byteTerminator = value;
            }
        }

        public Thread ListenerThread
        {
            get
            {
                return this.m_tMainListener;
            }
        }
    }
}
