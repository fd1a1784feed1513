// Stand-in for the game's chat server (TCP), which is not in this repository: it takes the client's
// "Name" and "Msg" lines and writes each message to the clients as 001's ChatMessage bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DallaRo.Network.Common.Defines.Chat;
using DallaRo.Network.Common.Models.Chat;

namespace LobbyServer
{
    public class ChatServer
    {
        readonly TcpListener m_Listener;
        readonly Dictionary<TcpClient, string> m_Users = new Dictionary<TcpClient, string>();

        public ChatServer(int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_Listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int userCount
        {
            get { lock (m_Users) return m_Users.Count; }
        }

        public string[] userNames
        {
            get { lock (m_Users) return m_Users.Values.ToArray(); }
        }

        public void Announce(string text)
        {
            Broadcast(new ChatMessage(MessageHeader.OFFICAL_ANNOUNCEMENT, string.Empty, 0, text));
        }

        public void Stop()
        {
            m_Listener.Stop();
            lock (m_Users)
            {
                foreach (var client in m_Users.Keys)
                    client.Close();
            }
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                lock (m_Users)
                    m_Users.Add(client, null);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                    Handle(client, line);
            }
            catch (Exception)
            {
            }
            lock (m_Users)
                m_Users.Remove(client);
            client.Close();
        }

        void Handle(TcpClient client, string line)
        {
            Console.WriteLine("chat: " + line);
            if (line.StartsWith("Name "))
            {
                lock (m_Users)
                    m_Users[client] = line.Substring(5);
                string address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                Send(client, new ChatMessage(MessageHeader.PUBLIC_IP, string.Empty, 0, address));
            }
            else if (line.StartsWith("Msg "))
            {
                // header#user#level#body: the body may hold '#'.
                string[] parts = line.Substring(4).Split(new[] { '#' }, 4);
                ushort level;
                if (parts.Length == 4 && parts[0] == MessageHeader.ALL && ushort.TryParse(parts[2], out level))
                    Broadcast(new ChatMessage(parts[0], parts[1], level, parts[3]));
            }
        }

        void Broadcast(ChatMessage message)
        {
            TcpClient[] clients;
            lock (m_Users)
                clients = m_Users.Keys.ToArray();
            foreach (var client in clients)
                Send(client, message);
        }

        static void Send(TcpClient client, ChatMessage message)
        {
            byte[] data = message.ToMsgData();
            try
            {
                lock (client)
                    client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception)
            {
            }
        }
    }
}
