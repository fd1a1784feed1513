// Stand-in for the game's servers, which are not in this repository and are not rebuilt here:
// the lobby Web API with the IP page, the chat server and the UDP NAT proxy server, on 127.0.0.1.
// Usage: LobbyServer [webPort] [chatPort] [proxyPort]; each line typed here is an official announcement.
using System;
using System.Threading;

namespace LobbyServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int webPort = args.Length > 0 ? int.Parse(args[0]) : 1701;
            int chatPort = args.Length > 1 ? int.Parse(args[1]) : 1702;
            int proxyPort = args.Length > 2 ? int.Parse(args[2]) : 1703;

            var chat = new ChatServer(chatPort);
            new WebServer(webPort, chat);
            new ProxyServer(proxyPort);
            Console.WriteLine("web http://127.0.0.1:" + webPort + "/, chat 127.0.0.1:" + chatPort + ", proxy 127.0.0.1:" + proxyPort);

            string line;
            while ((line = Console.ReadLine()) != null)
                chat.Announce(line);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
