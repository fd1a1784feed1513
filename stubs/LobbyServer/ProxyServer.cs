// Stand-in for the game's UDP NAT proxy server, which is not in this repository: it tells each client
// its public endpoint, echoes heartbeats and relays packets between paired clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DallaRo.Network.Common.Defines.Proxy;

namespace LobbyServer
{
    public class ProxyServer
    {
        readonly UdpClient m_Udp;
        readonly Dictionary<IPEndPoint, IPEndPoint> m_Pairs = new Dictionary<IPEndPoint, IPEndPoint>();

        public ProxyServer(int port)
        {
            m_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
        }

        void ReceiveLoop()
        {
            while (true)
            {
                IPEndPoint sender = null;
                try
                {
                    Handle(m_Udp.Receive(ref sender), sender);
                }
                catch (Exception e)
                {
                    Console.WriteLine("proxy: " + e.Message);
                }
            }
        }

        void Handle(byte[] data, IPEndPoint sender)
        {
            var reader = new BinaryReader(new MemoryStream(data));
            IPEndPoint pair;
            switch (reader.ReadUInt16())
            {
                case ProxyMessageDefine.BUILD:
                    Console.WriteLine("proxy: build " + sender);
                    var writer = new BinaryWriter(new MemoryStream());
                    writer.Write(ProxyMessageDefine.PUBLIC_ENDPOINT);
                    writer.Write(sender.Address.ToString());
                    writer.Write((ushort)sender.Port);
                    Send(((MemoryStream)writer.BaseStream).ToArray(), sender);
                    break;
                case ProxyMessageDefine.HEARTBEAT:
                    Send(data, sender);
                    break;
                case ProxyMessageDefine.TARGET:
                    var target = new IPEndPoint(IPAddress.Parse(reader.ReadString()), reader.ReadUInt16());
                    Console.WriteLine("proxy: pair " + sender + " with " + target);
                    m_Pairs[sender] = target;
                    m_Pairs[target] = sender;
                    break;
                case ProxyMessageDefine.DESTROY:
                    Console.WriteLine("proxy: destroy " + sender);
                    m_Pairs.Remove(sender);
                    foreach (var key in m_Pairs.Where(p => p.Value.Equals(sender)).Select(p => p.Key).ToList())
                        m_Pairs.Remove(key);
                    break;
                default:
                    if (m_Pairs.TryGetValue(sender, out pair))
                        Send(data, pair);
                    break;
            }
        }

        void Send(byte[] data, IPEndPoint target)
        {
            m_Udp.Send(data, data.Length, target);
        }
    }
}
