// The start: does Unity's part for the plugin. It builds the lobby chat panel as the scene would, runs
// the player loop, takes each typed line as the input field's text and presses Return (an empty line
// clicks the send button, "/clear" clears the chat), and prints what the panel shows.
// Usage: Example <user> <level> [serverIP]
using System;
using System.Collections.Concurrent;
using System.Threading;
using DallaRo.Network.Plugin.Lobby;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static LobbyChatClient CreateChatPanel(string serverIP, int serverPort)
    {
        var sendButton = new Button();
        sendButton.children.Add(new Text { text = "发送" });
        var chatPanel = new LobbyChatClient
        {
            scrollRect = new ScrollRect(),
            chatLabel = new Text(),
            inputField = new InputField(),
            sendButton = sendButton,
            serverIP = serverIP,
            serverPort = serverPort
        };
        PlayerLoop.Add(chatPanel);
        return chatPanel;
    }

    public static void Main(string[] args)
    {
        string serverIP = args.Length > 2 ? args[2] : "127.0.0.1";
        var chatPanel = CreateChatPanel(serverIP, 1702);
        chatPanel.OnRecvPublicIP += ip => Console.WriteLine("public IP from the chat server: " + ip);
        chatPanel.Connect(args[0], ushort.Parse(args[1]));

        var proxyClient = new UNetProxyClient { proxyServerIP = serverIP };
        PlayerLoop.Add(proxyClient);
        proxyClient.OnRecvPublicEPAction = (ip, port) => Console.WriteLine("public endpoint from the proxy: " + ip + ":" + port);
        proxyClient.OnPingChangeAction = ping => Console.WriteLine("ping: " + ping + "s");
        proxyClient.SendBuildMessage();
        proxyClient.SendHeartbeatMessageLoop(1f, proxyClient.heartbeatSendInterval);

        var lobby = new CANetLobbyManager("http://" + serverIP + ":1701/", serverIP);
        chatPanel.StartCoroutine(lobby.GetConcurrentUserCount(count => Console.WriteLine("users online: " + count)));
        chatPanel.StartCoroutine(lobby.GetRoomList(rooms => Console.WriteLine("rooms: " + rooms.Count)));

        // The console is read on a thread of its own, so that the frames go on while it waits.
        var lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
            inputEnded = true;
        }) { IsBackground = true }.Start();

        Text buttonLabel = chatPanel.sendButton.GetComponentInChildren<Text>();
        string shownButton = buttonLabel.text;
        int shownLength = 0;
        while (!inputEnded || !lines.IsEmpty)
        {
            string typed;
            if (!lines.TryDequeue(out typed))
                PlayerLoop.RunFrame(1f / 60f);
            else if (typed == "/clear")
                chatPanel.ClearChat();
            else if (typed == "" && chatPanel.sendButton.interactable)
                chatPanel.sendButton.onClick.Invoke();
            else
            {
                chatPanel.inputField.text = typed;
                PlayerLoop.RunFrame(1f / 60f, KeyCode.Return);
            }

            string label = chatPanel.chatLabel.text;
            Console.Write(label.Length < shownLength ? "(chat cleared)\n" : label.Substring(shownLength));
            shownLength = label.Length;
            if (buttonLabel.text != shownButton)
                Console.WriteLine("(send button: " + buttonLabel.text + ")");
            shownButton = buttonLabel.text;
            Thread.Sleep(16);
        }

        PlayerLoop.Destroy(chatPanel);
        PlayerLoop.Destroy(proxyClient);
        // Unity's player ends its worker threads as it quits.
        Environment.Exit(0);
    }
}
