/*
 * Relays UDP traffic between a game listening on the loopback address and a remote proxy server,
 * so the local game can reach peers through that proxy. Each control message starts with a
 * two-byte type code and is written through one shared writer. The receive callback runs off the
 * main thread: it forwards loopback packets to the proxy and proxy packets of unrecognised type to
 * the local target port, and it only sets flags for public-endpoint and heartbeat replies. Update,
 * on the main thread, turns those flags into the ping value and the two callbacks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
namespace DallaRo.Network.Plugin.Lobby
{
    public class UNetProxyClient : MonoBehaviour
    {
        /// <summary>
        /// Any packet from the proxy whose first two bytes are neither MSG_SEND_PUBLIC nor
        /// MSG_HEART_BEAT is treated as game data and forwarded.
        /// </summary>
        const ushort MSG_BUILD_CONNECT = 65535;
        const ushort MSG_SEND_TARGET = 65534;
        const ushort MSG_DESTROY_CONNECT = 65533;
        const ushort MSG_SEND_PUBLIC = 65532;
        const ushort MSG_HEART_BEAT = 65531;

        public static UNetProxyClient instance { get; private set; }

        public Action<string, int> OnRecvPublicEPAction;

        public string proxyServerIP = "127.0.0.1";
        public int proxyServerPort = 1703;

        public string publicIP { get; private set; }
        public int publicPort { get; private set; }
        public int localPort;
        public int targetPort = 7777;
        public float heartbeatSendInterval = 5f;

        public UdpClient udpClient;

        IPEndPoint m_ProxyServerEP;
        IPEndPoint m_RemoteEP;
        IPEndPoint m_LoopbackEP;
        bool m_HasRecvPublicEP;

        BinaryWriter m_Writer;

        bool m_HeartbeatCallback;
        float m_HeartbeatTimer;

        public Action<float> OnPingChangeAction;
        public float ping { get; set; }

        void Awake()
        {
            instance = this;
            m_ProxyServerEP = new IPEndPoint(IPAddress.Parse(proxyServerIP), proxyServerPort);
            // One writer serves every send, and each Send method empties its stream first so
            // earlier bytes do not carry over.
            m_Writer = new BinaryWriter(new MemoryStream());
            m_LoopbackEP = new IPEndPoint(IPAddress.Loopback, targetPort);
            InitUdpClient();
        }

        public void InitUdpClient()
        {
            try
            {
                if (udpClient != null)
                {
                    udpClient.Close();
                    udpClient = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            // Port zero lets the system pick a free port, which is then read back into localPort;
            // a publicPort of -1 marks that no public endpoint is known yet.
            localPort = 0;
            udpClient = new UdpClient(localPort);
            localPort = ((IPEndPoint)udpClient.Client.LocalEndPoint).Port;
            publicPort = -1;
            m_HasRecvPublicEP = false;
            // The client itself is passed as state so that ReceiveCallBack can tell receives on
            // this socket from those on a replaced one.
            udpClient.BeginReceive(ReceiveCallBack, udpClient);
        }

        #region Proxy Client Send
        public void SendBuildMessage()
        {
            // Rebinds to a fresh system-chosen port, so the proxy sees a new endpoint for each
            // build request.
            InitUdpClient();

            publicPort = -1;
            m_HasRecvPublicEP = false;
            m_Writer.BaseStream.SetLength(0);
            m_Writer.Write(MSG_BUILD_CONNECT);
            byte[] data = ((MemoryStream)m_Writer.BaseStream).ToArray();
            udpClient.BeginSend(data, data.Length, m_ProxyServerEP, null, null);
        }

        public void SendHeartbeatMessageLoop(float delay, float interval)
        {
            InvokeRepeating("SendHeartbeatMessage", delay, interval);
        }

        public void StopSendHeartbeatMessageLoop()
        {
            CancelInvoke("SendHeartbeatMessage");
        }

        public void SendHeartbeatMessage()
        {
            m_HeartbeatCallback = false;
            // The timer restarts at each send, and Update reads it as the ping once the reply flag
            // is set, so overlapping heartbeats are timed from the latest send only.
            m_HeartbeatTimer = 0f;

            m_Writer.BaseStream.SetLength(0);
            m_Writer.Write(MSG_HEART_BEAT);
            byte[] data = ((MemoryStream)m_Writer.BaseStream).ToArray();
            udpClient.BeginSend(data, data.Length, m_ProxyServerEP, null, null);
        }

        public void SendTargetMessage(string targetIP, int targetPort)
        {
            //uint16前缀 + 目标主机UDP终结点（终结点字符串）
            m_Writer.BaseStream.SetLength(0);
            m_Writer.Write(MSG_SEND_TARGET);
            m_Writer.Write(targetIP);
            // Layout: type code, length-prefixed IP string, then the port as two bytes, so
            // targetPort must lie in 0..65535.
            m_Writer.Write((ushort)targetPort);
            byte[] data = ((MemoryStream)m_Writer.BaseStream).ToArray();
            udpClient.BeginSend(data, data.Length, m_ProxyServerEP, null, null);
        }

        public void SendDestroyMessageDelay(float delay)
        {
            StartCoroutine(SendDestroyMessageDelayAsyn(delay));
        }

        System.Collections.IEnumerator SendDestroyMessageDelayAsyn(float delay)
        {
            yield return new WaitForSeconds(delay);
            SendDestroyMessage();
        }

        public void SendDestroyMessage()
        {
            StopSendHeartbeatMessageLoop();

            OnRecvPublicEPAction = null;

            m_Writer.BaseStream.SetLength(0);
            m_Writer.Write(MSG_DESTROY_CONNECT);
            byte[] data = ((MemoryStream)m_Writer.BaseStream).ToArray();
            // This send is synchronous, unlike the others, so the packet goes out before OnDestroy
            // closes the socket right after this call. Because OnRecvPublicEPAction is cleared,
            // callers must subscribe again for the next session.
            udpClient.Send(data, data.Length, m_ProxyServerEP);
        }
        #endregion

        public void SetTargetPort(int port)
        {
            this.targetPort = port;
            // m_LoopbackEP is changed in place because the receive callback sends to that object
            // directly.
            m_LoopbackEP.Port = port;
        }

        #region Proxy Client Receive
        void ReceiveCallBack(IAsyncResult result)
        {
            // A receive begun on a client that InitUdpClient or OnDestroy has closed since.
            if (result.AsyncState != udpClient)
                return;

            try
            {
                byte[] data = udpClient.EndReceive(result, ref m_RemoteEP);

                // Loopback traffic that is not from the proxy is the local game's outgoing data.
                // If it comes from port 7778 while targetPort is 7777, targetPort moves to 7778,
                // so replies reach the port the game really uses.
                if (IPAddress.IsLoopback(m_RemoteEP.Address) && !m_RemoteEP.Equals(m_ProxyServerEP))
                {
                    if (m_RemoteEP.Port != targetPort)
                    {
                        SetTargetPort(m_RemoteEP.Port);
                    }

                    udpClient.BeginSend(data, data.Length, m_ProxyServerEP, null, null);
                }
                else if (m_RemoteEP.Address.Equals(m_ProxyServerEP.Address))
                {
                    // Any packet from the proxy's address, whatever its source port, is read here
                    // as a typed message.
                    BinaryReader reader = new BinaryReader(new MemoryStream(data));
                    ushort msgType = reader.ReadUInt16();
                    switch (msgType)
                    {
                        case MSG_SEND_PUBLIC:
                            publicIP = reader.ReadString();
                            publicPort = reader.ReadUInt16();
                            print("接收到公网终结点信息：" + publicIP + ":" + publicPort);
                            m_HasRecvPublicEP = true;
                            break;
                        case MSG_HEART_BEAT:
                            m_HeartbeatCallback = true;
                            break;
                        default:
                            //转发给本机目标端口
                            udpClient.BeginSend(data, data.Length, m_LoopbackEP, null, null);
                            break;
                    }

                    reader.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            // The receive is started again after every packet, including one that threw, so a
            // single bad packet does not stop the relay.
            udpClient.BeginReceive(ReceiveCallBack, udpClient);
        }
        #endregion

        void OnDestroy()
        {
            SendDestroyMessage();

            try
            {
                if (udpClient != null)
                {
                    udpClient.Close();
                    udpClient = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        void Update()
        {
            // Time adds up in seconds frame by frame; a heartbeat reply that lands three 0.02 s
            // frames after the send gives a ping of about 0.06.
            m_HeartbeatTimer += Time.deltaTime;
            if (m_HeartbeatCallback)
            {
                ping = m_HeartbeatTimer;
                if (OnPingChangeAction != null)
                    OnPingChangeAction(ping);
                m_HeartbeatCallback = false;
            }

            if (m_HasRecvPublicEP)
            {
                if (OnRecvPublicEPAction != null)
                    OnRecvPublicEPAction(publicIP, publicPort);
                m_HasRecvPublicEP = false;
            }
        }
    }
}
