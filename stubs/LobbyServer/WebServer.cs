// Stand-in for the game's lobby Web API and the outside IP page, which are not in this repository:
// rooms kept in memory, the chat server's user count, and the addresses that each request shows.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using DallaRo.Network.Plugin.Defines;
using DallaRo.Network.Plugin.Lobby.Models;
using DallaRo.Network.Plugin.Utils;

namespace LobbyServer
{
    public class WebServer
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly ChatServer m_Chat;
        readonly Dictionary<ulong, GameRoomInfo> m_Rooms = new Dictionary<ulong, GameRoomInfo>();

        public WebServer(int port, ChatServer chat)
        {
            m_Chat = chat;
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_Listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context = m_Listener.GetContext();
                HttpListenerResponse response = context.Response;
                int status = 200;
                string answer;
                try
                {
                    answer = Handle(context.Request);
                    if (answer == null)
                        status = 404;
                }
                catch (Exception e)
                {
                    answer = e.Message;
                    status = 500;
                }
                try
                {
                    response.StatusCode = status;
                    byte[] data = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                    response.ContentType = "text/plain; charset=utf-8";
                    response.ContentLength64 = data.Length;
                    response.OutputStream.Write(data, 0, data.Length);
                    response.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("web: " + e.Message);
                }
            }
        }

        string Handle(HttpListenerRequest request)
        {
            NameValueCollection query = request.QueryString;
            GameRoomInfo room = null;
            if (query["guid"] != null && !m_Rooms.TryGetValue(ulong.Parse(query["guid"]), out room))
                return HttpResponseCode.ROOM_NOT_FOUND.ToString();

            switch (request.Url.Segments.Last())
            {
                case "GetConcurrentUserCount":
                    return m_Chat.userCount.ToString();
                case "CreateRoom":
                    return CreateRoom(request).ToString();
                case "GetRoomList":
                    return FormatterHelper.ToJson(m_Rooms.Values.ToList());
                case "UpdateRoomPlayerCountByGUID":
                    room.currentPlayerCount = int.Parse(query["count"]);
                    return HttpResponseCode.SUCCEED.ToString();
                case "UpdateRoomStateByGUID":
                    room.isPlaying = int.Parse(query["stateCode"]) == RoomStateCode.PLAYING;
                    return HttpResponseCode.SUCCEED.ToString();
                case "RemoveRoomByGUID":
                    m_Rooms.Remove(room.guid);
                    return HttpResponseCode.SUCCEED.ToString();
                case "RemoveAllRooms":
                    m_Rooms.Clear();
                    return HttpResponseCode.SUCCEED.ToString();
                case "GetOuterIp":
                    return request.LocalEndPoint.Address.ToString();
                case "ip2city.asp":
                    return "<html><body>[" + request.RemoteEndPoint.Address + "]</body></html>";
            }
            return null;
        }

        int CreateRoom(HttpListenerRequest request)
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            var room = new GameRoomInfo();
            foreach (var property in typeof(GameRoomInfo).GetProperties())
            {
                if (form[property.Name] != null)
                    property.SetValue(room, Convert.ChangeType(form[property.Name], property.PropertyType));
            }
            if (m_Rooms.ContainsKey(room.guid))
                return HttpResponseCode.ROOM_ALREADY_EXIST;
            m_Rooms.Add(room.guid, room);
            Console.WriteLine("web: room " + room.guid + " created");
            return HttpResponseCode.SUCCEED;
        }
    }
}
