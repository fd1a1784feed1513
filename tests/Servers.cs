using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LobbyServer;
using UnityEngine;
using Xunit;

// The player loop and its key presses are one for the whole process, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in servers on ports of the tests' own, and the frames of the player loop.
/// </summary>
static class Servers
{
    public static readonly int chatPort = FreePort();
    public static readonly int proxyPort = FreePort();
    public static readonly int webPort = FreePort();
    public static readonly string webUrl = "http://127.0.0.1:" + webPort + "/";
    public static readonly ChatServer chat = new ChatServer(chatPort);
    static readonly MonoBehaviour s_Host = new MonoBehaviour();

    static Servers()
    {
        new WebServer(webPort, chat);
        new ProxyServer(proxyPort);
        PlayerLoop.Add(s_Host);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void RunFramesUntil(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            PlayerLoop.RunFrame(1f / 60f);
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Runs a coroutine on a behaviour of the player loop until it ends.
    /// </summary>
    public static void Run(IEnumerator routine)
    {
        bool ended = false;
        s_Host.StartCoroutine(Then(routine, () => ended = true));
        RunFramesUntil(() => ended);
    }

    static IEnumerator Then(IEnumerator routine, Action ended)
    {
        while (routine.MoveNext())
            yield return routine.Current;
        ended();
    }

    /// <summary>
    /// A small HTTP server of the tests' own: it answers a POST with its body, and anything else as
    /// the IP page would, with the caller's address between [ and ]; with a length unless told not to,
    /// and then the answer ends where the connection does.
    /// </summary>
    public static int StartEchoServer(bool withLength = true)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                        head.Append((char)stream.ReadByte());
                    Match length = Regex.Match(head.ToString(), @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                    byte[] body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                    for (int read = 0; read < body.Length; )
                        read += stream.Read(body, read, body.Length - read);
                    if (body.Length == 0)
                        body = Encoding.UTF8.GetBytes("<html>[" + ((IPEndPoint)client.Client.RemoteEndPoint).Address + "]</html>");
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + (withLength ? "Content-Length: " + body.Length + "\r\n" : "") + "Connection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
