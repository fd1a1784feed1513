/*
 * Drives the lobby client against the shared web and chat servers from Servers, and against a URL
 * where nothing listens. Each lobby call is a coroutine that reports through a callback, so a test
 * runs it to its end with Servers.Run and then reads what the callback stored in a local. The room
 * list lives on the shared web server across tests, so room tests empty it first. HttpUtil is also
 * checked directly against the echo server, whose replies come with or without a Content-Length.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DallaRo.Network.Plugin.Defines;
using DallaRo.Network.Plugin.Lobby;
using DallaRo.Network.Plugin.Lobby.Models;
using DallaRo.Network.Plugin.Utils;
using Xunit;

public class LobbyManagerTests
{
    readonly CANetLobbyManager m_Lobby = new CANetLobbyManager(Servers.webUrl, "127.0.0.1");
    /// <summary>
    /// FreePort gives a port that was free a moment earlier, and nothing is started on it, so every
    /// request to this lobby fails to connect.
    /// </summary>
    readonly CANetLobbyManager m_Down = new CANetLobbyManager("http://127.0.0.1:" + Servers.FreePort() + "/", "127.0.0.1");

    /// <summary>
    /// Returns whatever list the callback received, or null if the callback never ran.
    /// </summary>
    List<GameRoomInfo> RoomList()
    {
        List<GameRoomInfo> rooms = null;
        Servers.Run(m_Lobby.GetRoomList(r => rooms = r));
        return rooms;
    }

    [Fact]
    public void RoomsAreCreatedUpdatedAndRemoved()
    {
        Servers.Run(m_Lobby.RemoveAllRooms());
        int created = -1;
        var room = new GameRoomInfo { guid = 42, roomName = "新手房间", externalPort = 7777, needPassword = true, maxPlayerCapacity = 4 };
        // CreateRoom reports 1 on success, and created starts at -1, so a callback that never runs
        // fails the check below.
        Servers.Run(m_Lobby.CreateRoom(room, result => created = result));
        // A second room shows that removing one GUID leaves the others in place.
        Servers.Run(m_Lobby.CreateRoom(new GameRoomInfo { guid = 43 }, result => { }));

        Assert.Equal(1, created);
        GameRoomInfo listed = RoomList().Single(r => r.guid == 42);
        Assert.Equal("新手房间 7777 True 4", listed.roomName + " " + listed.externalPort + " " + listed.needPassword + " " + listed.maxPlayerCapacity);

        // Updates are keyed by guid, and setting the state to PLAYING shows up in the list as
        // isPlaying.
        Servers.Run(m_Lobby.UpdateRoomPlayerCountByGUID(42, 3));
        Servers.Run(m_Lobby.UpdateRoomStateByGUID(42, RoomStateCode.PLAYING));
        listed = RoomList().Single(r => r.guid == 42);
        Assert.Equal(3, listed.currentPlayerCount);
        Assert.True(listed.isPlaying);

        Servers.Run(m_Lobby.RemoveRoomByGUID(42));
        Assert.Equal(new ulong[] { 43 }, RoomList().Select(r => r.guid));
        Servers.Run(m_Lobby.RemoveAllRooms());
        Assert.Empty(RoomList());
    }

    [Fact]
    public void AgainstAServerThatIsDownCreateRoomFailsAndGetRoomListDoesNotCallBack()
    {
        // The -1 start tells "reported failure" (0) apart from "no callback at all".
        int created = -1;
        bool listed = false;
        Servers.Run(m_Down.CreateRoom(new GameRoomInfo(), result => created = result));
        // On failure GetRoomList never calls back, but its coroutine still ends, so Run returns
        // and listed stays false.
        Servers.Run(m_Down.GetRoomList(rooms => listed = true));

        Assert.Equal(0, created);
        Assert.False(listed);
    }

    [Fact]
    public void GetConcurrentUserCountReportsTheConnectedChatUsers()
    {
        int count = -1;
        // One open TCP connection to the chat port counts as one user. Frames run until the chat
        // server sees it, and the count is read before the using block closes it.
        using (new TcpClient("127.0.0.1", Servers.chatPort))
        {
            Servers.RunFramesUntil(() => Servers.chat.userCount == 1);
            Servers.Run(m_Lobby.GetConcurrentUserCount(c => count = c));
        }
        Assert.Equal(1, count);
    }

    [Fact]
    public void TheServersAndTheCallersAddressesAreRead()
    {
        string serverIP = null;
        string ip = null;
        bool found = false;
        Servers.Run(m_Lobby.GetServerExternalIP(i => serverIP = i));
        // The ip2city.asp page yields the caller's loopback address together with true.
        Servers.Run(m_Lobby.GetExternalIP(Servers.webUrl + "ip2city.asp", (i, f) => { ip = i; found = f; }));
        Assert.Equal("127.0.0.1", serverIP);
        Assert.Equal("127.0.0.1", ip);
        Assert.True(found);

        Servers.Run(m_Lobby.GetExternalIP(Servers.webUrl + "GetOuterIp", (i, f) => { ip = i; found = f; }));
        Assert.Equal("0.0.0.0", ip);
        Assert.False(found);

        Servers.Run(m_Down.GetExternalIP(m_Down.webApiUrl + "ip2city.asp", (i, f) => { ip = i; found = f; }));
        Assert.Equal("0.0.0.0", ip);
        Assert.False(found);
    }
}

public class HttpUtilTests
{
    readonly string m_DownUrl = "http://127.0.0.1:" + Servers.FreePort() + "/";

    [Fact]
    public void TheRoomListIsReadFromItsUrl()
    {
        var lobby = new CANetLobbyManager(Servers.webUrl, "127.0.0.1");
        Servers.Run(lobby.RemoveAllRooms());
        Servers.Run(lobby.CreateRoom(new GameRoomInfo { guid = 7 }, result => { }));

        // The typed reader fills GameRoomInfo objects. The untyped reader gives an object array of
        // dictionaries, where a room with only its guid set shows the default room name. An
        // unreachable URL gives an empty list, not null.
        Assert.Equal(7UL, HttpUtil.GetObjectsFromUrl<GameRoomInfo>(Servers.webUrl + "GetRoomList").Single().guid);
        var room = (Dictionary<string, object>)((object[])HttpUtil.GetObjectFromUrl(Servers.webUrl + "GetRoomList")).Single();
        Assert.Equal("一个游戏房间", room["roomName"]);
        Assert.Empty(HttpUtil.GetObjectsFromUrl<GameRoomInfo>(m_DownUrl + "GetRoomList"));
    }

    [Fact]
    public void PostsReturnTheRepliesBytesOrNull()
    {
        string url = "http://127.0.0.1:" + Servers.StartEchoServer() + "/";
        var room = new GameRoomInfo { guid = 9 };

        // The echo server sends a POST body straight back, and the non-ASCII key checks that UTF-8
        // survives in both directions.
        Assert.Equal("{\"名\":1}", Encoding.UTF8.GetString(HttpUtil.PostJsonStringEx(url, "{\"名\":1}")));
        // PostSerializableObjectEx sends the object as the same JSON that FormatterHelper.ToJson
        // writes.
        Assert.Equal(FormatterHelper.ToJson(room), Encoding.UTF8.GetString(HttpUtil.PostSerializableObjectEx(url, room)));
        // Without Content-Length the reply ends only when the connection closes, so the reader has
        // to read to the end of the stream.
        url = "http://127.0.0.1:" + Servers.StartEchoServer(false) + "/";
        Assert.Equal("{\"名\":2}", Encoding.UTF8.GetString(HttpUtil.PostJsonStringEx(url, "{\"名\":2}")));
        Assert.Equal(FormatterHelper.ToJson(room), Encoding.UTF8.GetString(HttpUtil.PostSerializableObjectEx(url, room)));
        // Unreachable URLs give null from both post methods.
        Assert.Null(HttpUtil.PostJsonStringEx(m_DownUrl, "{}"));
        Assert.Null(HttpUtil.PostSerializableObjectEx(m_DownUrl, room));
    }

    [Fact]
    public void GetExternalIPReadsThePageThatTheProxySettingPointsAt()
    {
        // DefaultWebProxy is shared by the whole process, so the finally block puts it back to
        // keep later requests off the proxy.
        IWebProxy saved = WebRequest.DefaultWebProxy;
        try
        {
            // GetExternalIP's request reaches the echo server through the proxy. The echo server
            // answers with the caller's address between [ and ], and GetExternalIP returns just
            // that address.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Servers.StartEchoServer() + "/");
            Assert.Equal("127.0.0.1", HttpUtil.GetExternalIP());
            WebRequest.DefaultWebProxy = new WebProxy(m_DownUrl);
            Assert.Equal("", HttpUtil.GetExternalIP());
        }
        finally
        {
            WebRequest.DefaultWebProxy = saved;
        }
    }
}
