/*
 * Exercises UNetProxyClient against the shared ProxyServer relay, with two loopback UDP sockets
 * taking the roles of a game server and a game client. Each client is added to the player loop and
 * recorded, so Dispose can destroy those that still hold a udpClient. Replies are handled only
 * while frames run, so tests run frames until a callback or field shows the result. Join pairs a
 * host and a joiner through the relay, and the relay and destroy tests build on it. Receives time
 * out after two seconds, and the SocketException this raises is how a test shows that nothing was
 * delivered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DallaRo.Network.Common.Defines.Proxy;
using DallaRo.Network.Plugin.Lobby;
using UnityEngine;
using Xunit;

public class ProxyClientTests : IDisposable
{
    readonly List<UNetProxyClient> m_Clients = new List<UNetProxyClient>();
    readonly UdpClient m_GameServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    readonly UdpClient m_GameClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public void Dispose()
    {
        foreach (var client in m_Clients)
        {
            if (client.udpClient != null)
                PlayerLoop.Destroy(client);
        }
        m_GameServer.Close();
        m_GameClient.Close();
    }

    /// <summary>
    /// The proxy port is set before the client joins the player loop.
    /// </summary>
    UNetProxyClient NewClient(int targetPort)
    {
        var client = new UNetProxyClient { proxyServerPort = Servers.proxyPort, targetPort = targetPort };
        PlayerLoop.Add(client);
        m_Clients.Add(client);
        return client;
    }

    /// <summary>
    /// A room's host with the game server on its targetPort, and a joiner that targets the host's
    /// public endpoint; the game client's first packet goes through.
    /// </summary>
    UNetProxyClient Join(out IPEndPoint hostEP)
    {
        // The host's targetPort is the game server socket's port, and that is where the host
        // delivers relayed packets.
        var host = NewClient(((IPEndPoint)m_GameServer.Client.LocalEndPoint).Port);
        var joiner = NewClient(7777);
        host.SendBuildMessage();
        joiner.SendBuildMessage();
        // publicPort turns positive once a frame has handled the server's reply to the build
        // message.
        Servers.RunFramesUntil(() => host.publicPort > 0 && joiner.publicPort > 0);
        // The joiner now addresses the host's public endpoint on the relay.
        joiner.SendTargetMessage(host.publicIP, host.publicPort);
        // The target message is sent asynchronously: let it reach the server before the game's first packet.
        System.Threading.Thread.Sleep(100);

        // The game client sends to the joiner's localPort. The packet goes through the server to
        // the host, which passes it to the game server.
        Send(m_GameClient, "join", joiner.localPort);
        hostEP = null;
        // hostEP receives the host-side endpoint the packet came from, and later tests reply to
        // that endpoint.
        Assert.Equal("join", Receive(m_GameServer, ref hostEP));
        return joiner;
    }

    static void Send(UdpClient udp, string text, int port)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
    }

    static string Receive(UdpClient udp, ref IPEndPoint from)
    {
        // When nothing arrives, Receive throws SocketException after two seconds.
        udp.Client.ReceiveTimeout = 2000;
        return Encoding.UTF8.GetString(udp.Receive(ref from));
    }

    [Fact]
    public void BuildTellsTheClientItsPublicEndPoint()
    {
        var client = NewClient(7777);
        string endPoint = null;
        client.OnRecvPublicEPAction = (ip, port) => endPoint = ip + ":" + port;
        client.SendBuildMessage();

        Servers.RunFramesUntil(() => endPoint != null);
        // The server reports the address it saw: loopback and the client's own localPort.
        Assert.Equal("127.0.0.1:" + client.localPort, endPoint);
    }

    [Fact]
    public void HeartbeatsReportThePingUntilStopped()
    {
        var client = NewClient(7777);
        client.SendBuildMessage();
        var pings = new List<float>();
        client.OnPingChangeAction = ping => pings.Add(ping);
        client.SendHeartbeatMessageLoop(0f, 0.1f);
        Servers.RunFramesUntil(() => pings.Count >= 2);
        // Each reported ping must lie between 0.01 and 1.
        Assert.All(pings, ping => Assert.InRange(ping, 0.01f, 1f));

        client.StopSendHeartbeatMessageLoop();
        var watch = Stopwatch.StartNew();
        // Pings already in flight may still land in the first 200 ms after stopping, so the list
        // is cleared only then, and the next 500 ms must bring none.
        Servers.RunFramesUntil(() => watch.ElapsedMilliseconds > 200);
        pings.Clear();
        Servers.RunFramesUntil(() => watch.ElapsedMilliseconds > 700);
        Assert.Empty(pings);
    }

    [Fact]
    public void EachMessageIsSentAloneAndAShortPacketDoesNotStopTheReceive()
    {
        var proxy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        proxy.Client.ReceiveTimeout = 2000;
        // The server here is a bare UDP socket, so the test sees exactly the datagrams the client
        // sends.
        var client = new UNetProxyClient { proxyServerPort = ((IPEndPoint)proxy.Client.LocalEndPoint).Port };
        PlayerLoop.Add(client);
        m_Clients.Add(client);
        bool pinged = false;
        client.OnPingChangeAction = ping => pinged = true;

        client.SendTargetMessage("127.0.0.1", 7777);
        client.SendHeartbeatMessage();
        IPEndPoint from = null;
        // Two separate datagrams arrive and one of them is two bytes long, so each message goes
        // out on its own.
        Assert.Contains(2, new[] { proxy.Receive(ref from).Length, proxy.Receive(ref from).Length });

        // A one-byte packet goes first. The heartbeat code that follows, taken as two bytes, must
        // still reach the ping callback.
        proxy.Send(new byte[] { 1 }, 1, from);
        proxy.Send(BitConverter.GetBytes(ProxyMessageDefine.HEARTBEAT), 2, from);
        Servers.RunFramesUntil(() => pinged);
        proxy.Close();
    }

    [Fact]
    public void GamePacketsAreRelayedBothWays()
    {
        IPEndPoint hostEP;
        Join(out hostEP);

        // The game server answers the host-side endpoint, and the reply travels back through the
        // relay to the game client.
        Send(m_GameServer, "welcome", hostEP.Port);
        IPEndPoint from = null;
        Assert.Equal("welcome", Receive(m_GameClient, ref from));
    }

    [Theory]
    [InlineData("SendDestroyMessage")]
    [InlineData("SendDestroyMessageDelay")]
    [InlineData("OnDestroy")]
    public void DestroyMakesTheServerForgetTheClient(string way)
    {
        IPEndPoint hostEP;
        var joiner = Join(out hostEP);
        UdpClient joinerSide = m_GameClient;
        if (way == "SendDestroyMessage")
            joiner.SendDestroyMessage();
        else if (way == "SendDestroyMessageDelay")
        {
            // The frame of 0.6 puts the loop's clock past the 0.5 delay.
            joiner.SendDestroyMessageDelay(0.5f);
            PlayerLoop.RunFrame(0.6f);
        }
        else
        {
            PlayerLoop.Destroy(joiner);
            // After OnDestroy a new socket binds the joiner's localPort, so it catches anything
            // the server still relays there.
            joinerSide = new UdpClient(new IPEndPoint(IPAddress.Loopback, joiner.localPort));
        }
        // The pause lets the destroy message reach the server before the late packet is sent.
        System.Threading.Thread.Sleep(200);

        Send(m_GameServer, "late", hostEP.Port);
        IPEndPoint from = null;
        // The timeout shows that the server no longer relays to the joiner.
        Assert.Throws<SocketException>(() => Receive(joinerSide, ref from));
        joinerSide.Close();
    }
}
