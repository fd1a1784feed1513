/*
 * Runs the lobby chat panel over a TCP session. The send button and the Enter key send the input
 * as a text line; received binary records are decoded as ChatMessage and shown by header, and one
 * header supplies the player's public IP. Session callbacks arrive on other threads, so they only
 * queue text through DisplayMessage under a lock, and Update appends that text to the label on the
 * main thread. When the connection drops and autoReconnect is on, a background thread retries
 * until it connects. After each send, the button stays disabled for a countdown of sendInterval
 * seconds.
 */
using System;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using SuperSocket.ClientEngine;
using System.Collections;
using System.Threading;
using DallaRo.Network.Plugin.Defines;
using DallaRo.Network.Plugin.Utils;
using DallaRo.Network.Plugin.Lobby.Models;

public class LobbyChatClient : MonoBehaviour
{
    public static LobbyChatClient instance;
    AsyncTcpSession m_TcpSession;
    [Space]
    [Header("UI")]
    public ScrollRect scrollRect;
    public Text chatLabel;
    public InputField inputField;
    public Button sendButton;
    Text m_SendButtonLabel;

    string m_SendButtonDefaultName;
    int m_SendTimer;

    Thread m_ReConnectThread;
    /// <summary>
    /// Signalled by OnConnected or OnError, so a reconnect attempt can block until the outcome of
    /// its Connect is known.
    /// </summary>
    AutoResetEvent m_ConnectEnded = new AutoResetEvent(false);
    bool m_RecvMsg;
    readonly object m_MsgLock = new object();

    public bool isStarted
    {
        get { return m_TcpSession == null ? false : m_TcpSession.IsConnected; }
    }
    public string userName { get; set; }
    public ushort userLevel { get; set; }

    public event Action BeforeSendMessage;

    // 公网地址/外网地址
    public event Action<string> OnRecvPublicIP;
    public string publicIP { get; private set; }

    void Awake()
    {
        instance = this;

        sendButton.onClick.AddListener(() =>
        {
            // Empty input only shows a local system notice; nothing is sent and no cooldown
            // starts.
            if (string.IsNullOrEmpty(inputField.text))
            {
                InternalDisplayMessage(FormatterHelper.GetHtmlColorString("[请不要发送空白消息]", MessageColor.SYSTEM));
                return;
            }

            if (isStarted && BeforeSendMessage != null)
                BeforeSendMessage();

            var chatMessage = new ChatMessage(MessageHeader.ALL, userName, userLevel, inputField.text);
            // Goes out as a text line while replies come back binary. When not connected,
            // SendMsgToServer drops the line, but the cooldown below still runs.
            SendMsgToServer(chatMessage.ToMsgString());
            RunSendTimer();
            inputField.text = "";
        });

        scrollRect.CalculateLayoutInputHorizontal();
        scrollRect.CalculateLayoutInputVertical();

        m_SendButtonLabel = sendButton.GetComponentInChildren<Text>();
        // Saved so that OnSendTimer can restore the caption after the countdown.
        m_SendButtonDefaultName = m_SendButtonLabel.text;
    }

    #region TcpSession
    public void Connect(string userName, ushort userLevel)
    {
        this.userName = userName;
        this.userLevel = userLevel;

        // Handlers are attached only when the session is created, so repeated Connect calls do not
        // subscribe them twice.
        if (m_TcpSession == null)
        {
            m_TcpSession = new AsyncTcpSession();
            m_TcpSession.Connected += OnConnected;
            m_TcpSession.Closed += OnClosed;
            m_TcpSession.DataReceived += OnDataReceived;
            m_TcpSession.Error += OnError;
        }

        m_TcpSession.Connect(new IPEndPoint(IPAddress.Parse(serverIP), serverPort));
    }

    public string serverIP = "192.168.2.10";
    public int serverPort = 1702;
    public int sendInterval = 15;

    public bool autoReconnect = true;
    public int reconnectInterval = 10;

    void OnError(object sender, ErrorEventArgs e)
    {
        DisplayMessage(FormatterHelper.GetHtmlColorString("[无法连接至聊天服务器，错误信息：" + e.Exception + "]", MessageColor.SYSTEM));
        // Wakes a waiting reconnect attempt, which then sees IsConnected as false and counts the
        // try as failed.
        m_ConnectEnded.Set();
    }

    void OnDataReceived(object sender, DataEventArgs e)
    {
        byte[] data = new byte[e.Length];
        Array.Copy(e.Data, data, e.Length);
        // Each received chunk is decoded as one binary record, and headers other than the three
        // below are ignored.
        var chatMessage = new ChatMessage(data);

        //解析消息
        switch (chatMessage.msgHeader)
        {
            case MessageHeader.ALL:
                DisplayMessage("[所有人]" + FormatterHelper.GetHtmlColorString(chatMessage.userName, MessageColor.USER_NAME) + "(Lv." + chatMessage.userLevel + ")" + FormatterHelper.GetHtmlColorString(chatMessage.msgBody, MessageColor.MESSAGE));
                break;
            case MessageHeader.OFFICAL_ANNOUNCEMENT:
                DisplayMessage("[官方公告]" + FormatterHelper.GetHtmlColorString(chatMessage.msgBody, MessageColor.OFFICAL_ANNOUNCEMENT));
                break;
            case MessageHeader.PUBLIC_IP:
                publicIP = chatMessage.msgBody;
                Debug.Log("聊天服务器返回的公网IP：" + publicIP);
                if (OnRecvPublicIP != null)
                    OnRecvPublicIP(publicIP);
                break;
        }
    }

    void OnConnected(object sender, EventArgs e)
    {
        DisplayMessage(FormatterHelper.GetHtmlColorString("[成功连接至聊天服务器]", MessageColor.SYSTEM));
        // Sends the user's name right after connecting, before any chat message.
        PostUserName();
        m_ConnectEnded.Set();
    }

    void OnClosed(object sender, EventArgs e)
    {
        DisplayMessage(FormatterHelper.GetHtmlColorString("[已从聊天服务器断开连接]", MessageColor.SYSTEM));

        if (autoReconnect)
            ReConnect();
    }

    public void SendMsgToServer(string msg)
    {
        if (isStarted)
        {
            byte[] data = Encoding.UTF8.GetBytes(msg);
            m_TcpSession.Send(data, 0, data.Length);
        }
    }

    public void PostUserName()
    {
        SendMsgToServer("Name " + userName + "\r\n");
    }

    public void ReConnect()
    {
        m_ReConnectThread = new Thread(ReConnectAction);
        m_ReConnectThread.Start();
    }

    void ReConnectAction()
    {
        while (true)
        {
            if (m_TcpSession != null)
            {
                DisplayMessage(FormatterHelper.GetHtmlColorString("[尝试重连……]", MessageColor.SYSTEM));
                // Reset first so that a signal left over from an earlier event cannot release the
                // wait before this Connect finishes.
                m_ConnectEnded.Reset();
                m_TcpSession.Connect(new IPEndPoint(IPAddress.Parse(serverIP), serverPort));
                m_ConnectEnded.WaitOne();
                if (m_TcpSession.IsConnected)
                {
                    DisplayMessage(FormatterHelper.GetHtmlColorString("[重连成功！]", MessageColor.SYSTEM));
                    break;
                }
                else
                {
                    DisplayMessage(FormatterHelper.GetHtmlColorString("[重连失败]", MessageColor.SYSTEM));
                    // reconnectInterval is in seconds, so 10 gives a 10000 ms pause before the
                    // next try.
                    Thread.Sleep(reconnectInterval * 1000);
                }
            }
        }
    }

    void RunSendTimer()
    {
        if (IsInvoking("OnSendTimer"))
            CancelInvoke("OnSendTimer");
        // With sendInterval 15 the label reads "15s" and drops by one each second; at 0 the
        // caption and the button come back.
        m_SendTimer = sendInterval;
        m_SendButtonLabel.text = m_SendTimer + "s";
        sendButton.interactable = false;
        InvokeRepeating("OnSendTimer", 1, 1);
    }

    void OnSendTimer()
    {
        m_SendTimer--;
        m_SendButtonLabel.text = m_SendTimer + "s";
        if (m_SendTimer <= 0)
        {
            CancelInvoke("OnSendTimer");
            m_SendButtonLabel.text = m_SendButtonDefaultName;
            sendButton.interactable = true;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (!string.IsNullOrEmpty(inputField.text))
            {
                // Enter sends only after the cooldown has re-enabled the button, and the input
                // field regains focus either way.
                if (sendButton.interactable)
                    sendButton.onClick.Invoke();
                inputField.ActivateInputField();
            }
            else
            {
                inputField.ActivateInputField();
            }
        }

        // The flag is checked before taking the lock so that frames with nothing new skip locking.
        if (m_RecvMsg)
        {
            lock (m_MsgLock)
            {
                InternalDisplayMessage(m_TmpMsg);
                m_TmpMsg = string.Empty;
                m_RecvMsg = false;
            }
        }
    }

    string m_TmpMsg = string.Empty;
    public void DisplayMessage(string msg)
    {
        lock (m_MsgLock)
        {
            // Messages that arrive between two frames are joined by newlines: "a" then "b" become
            // "a\nb", and the next Update shows them together.
            m_TmpMsg = m_RecvMsg ? m_TmpMsg + '\n' + msg : msg;
            m_RecvMsg = true;
        }
    }

    IEnumerator UpdateScrollRect()
    {
        // Waiting for the end of the frame lets the label's new size be laid out before scrolling;
        // a position of 0 is the bottom of the view.
        yield return new WaitForEndOfFrame();
        chatLabel.SetLayoutDirty();
        scrollRect.verticalNormalizedPosition = 0f;
    }

    void InternalDisplayMessage(string msgBody)
    {
        chatLabel.text += msgBody + '\n';
        StartCoroutine(UpdateScrollRect());
    }
    #endregion

    public void ClearChat()
    {
        chatLabel.text = "";
        inputField.text = "";
        StartCoroutine(UpdateScrollRect());
    }

    void OnDestroy()
    {
        try
        {
            if (m_TcpSession != null)
            {
                // A close of its own is no drop: no reconnect follows it.
                m_TcpSession.Closed -= OnClosed;
                m_TcpSession.Close();
            }

            // Stops a reconnect loop that would otherwise keep running after the component is
            // gone.
            if (m_ReConnectThread != null)
                m_ReConnectThread.Abort();
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }
}
