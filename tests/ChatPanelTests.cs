/*
 * Tests of the lobby chat panel against a real chat server on a free port. Each test gets its own
 * fixture, because xUnit builds a new instance per test. The constructor connects the panel as bob
 * at level 3 and runs frames until the panel shows the connected line. Each test then drives the
 * panel by setting the input, pressing keys, clicking the button or running frames, and checks the
 * label, the input and the server. Dispose turns reconnecting off, destroys the panel and stops
 * whichever server is current.
 */
using System;
using System.Linq;
using LobbyServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChatPanelTests : IDisposable
{
    readonly int m_Port = Servers.FreePort();
    /// <summary>
    /// Not readonly because the reconnect test replaces the server. Dispose then stops the new one.
    /// </summary>
    ChatServer m_Server;
    readonly LobbyChatClient m_Panel;
    string m_RecvPublicIP;

    public ChatPanelTests()
    {
        m_Server = new ChatServer(m_Port);
        m_Panel = Program.CreateChatPanel("127.0.0.1", m_Port);
        m_Panel.OnRecvPublicIP += ip => m_RecvPublicIP = ip;
        m_Panel.Connect("bob", 3);
        Servers.RunFramesUntil(() => Shows("[成功连接至聊天服务器]"));
    }

    public void Dispose()
    {
        m_Panel.autoReconnect = false;
        PlayerLoop.Destroy(m_Panel);
        m_Server.Stop();
    }

    bool Shows(string text)
    {
        return m_Panel.chatLabel.text.Contains(text);
    }

    [Fact]
    public void ConnectGivesTheServerTheUserName()
    {
        // The server stores the name from the client's Name line against that connection, so
        // userNames shows it once the line has been read.
        Servers.RunFramesUntil(() => m_Server.userNames.Contains("bob"));
    }

    [Fact]
    public void EnterSendsAndTheServerSendsItBackToAll()
    {
        // The '#' is kept on purpose. The server splits a Msg line into at most four parts, so "hi
        // #1 你好" comes back whole as the body.
        m_Panel.inputField.text = "hi #1 你好";
        PlayerLoop.RunFrame(1f / 60f, KeyCode.Return);

        Assert.Equal("", m_Panel.inputField.text);
        Servers.RunFramesUntil(() => Shows("[所有人]<color=#FFFF00FF>bob</color>(Lv.3)<color=#FFFFFFFF>hi #1 你好</color>"));
    }

    [Fact]
    public void TheButtonSendsThenCountsDownBeforeItCanBePressedAgain()
    {
        Text label = m_Panel.sendButton.GetComponentInChildren<Text>();
        m_Panel.inputField.text = "first";
        m_Panel.sendButton.onClick.Invoke();
        // The click starts the countdown at 15s, and one frame of one second later the label reads
        // 14s.
        Assert.Equal("15s", label.text);
        PlayerLoop.RunFrame(1f);
        Assert.Equal("14s", label.text);

        m_Panel.inputField.text = "second";
        // A KeypadEnter press during the countdown leaves "second" in the input, so it is not
        // sent.
        PlayerLoop.RunFrame(0.1f, KeyCode.KeypadEnter);
        Assert.Equal("second", m_Panel.inputField.text);
        Assert.False(m_Panel.sendButton.interactable);

        // After 1 + 0.1 + 14 = 15.1 seconds of frames the countdown is over, and the label and
        // button are back.
        for (int i = 0; i < 14; i++)
            PlayerLoop.RunFrame(1f);
        Assert.Equal("发送", label.text);
        Assert.True(m_Panel.sendButton.interactable);
        Servers.RunFramesUntil(() => Shows("first</color>"));
        Assert.False(Shows("second</color>"));
    }

    [Fact]
    public void AnEmptyInputIsNotSent()
    {
        // The input starts as an empty string, so this click tries to send nothing.
        m_Panel.sendButton.onClick.Invoke();

        Assert.True(Shows("[请不要发送空白消息]"));
        Assert.True(m_Panel.sendButton.interactable);
    }

    [Fact]
    public void AnnouncementsAndThePublicIPArrive()
    {
        m_Server.Announce("今晚维护");

        Servers.RunFramesUntil(() => Shows("[官方公告]<color=#FF00FFFF>今晚维护</color>"));
        // The chat server listens only on loopback, so the address it sees and sends back for this
        // client is 127.0.0.1.
        Servers.RunFramesUntil(() => m_RecvPublicIP == "127.0.0.1");
        Assert.Equal("127.0.0.1", m_Panel.publicIP);
    }

    [Fact]
    public void ReconnectsOnceTheServerIsBack()
    {
        m_Panel.reconnectInterval = 1;
        // Stop closes every client socket, which is what the panel sees as the disconnect.
        m_Server.Stop();
        Servers.RunFramesUntil(() => Shows("[已从聊天服务器断开连接]") && Shows("[重连失败]"));

        // The new server can bind the same port at once because the listener sets ReuseAddress.
        m_Server = new ChatServer(m_Port);
        Servers.RunFramesUntil(() => Shows("[重连成功！]"));
        Servers.RunFramesUntil(() => m_Server.userNames.Contains("bob"));
    }

    [Fact]
    public void ClearChatEmptiesTheLabelAndTheInput()
    {
        m_Panel.inputField.text = "draft";
        m_Panel.ClearChat();

        Assert.Equal("", m_Panel.chatLabel.text);
        Assert.Equal("", m_Panel.inputField.text);
    }
}
