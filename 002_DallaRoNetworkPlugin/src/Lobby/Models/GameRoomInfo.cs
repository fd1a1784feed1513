/*
 * Describes one game room for the lobby: its identity, map pack, host addresses and port, password
 * flag and value, player counts, play state and the host's network type. The DataContract and
 * Serializable attributes let data-contract and binary serializers carry it, and ToString dumps
 * every public property for logging.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Reflection;

namespace DallaRo.Network.Plugin.Lobby.Models
{
    [Serializable]
    [DataContract]
    public class GameRoomInfo
    {
        [DataMember]
        public ulong guid { get; set; }
        [Obsolete]
        [DataMember]
        public string masterName { get; set; }
        [DataMember]
        public string roomName { get; set; }
        [DataMember]
        public string mapPackName { get; set; }
        [DataMember]
        public int mapPackLevel { get; set; }
        [DataMember]
        public int mapPackType { get; set; }
        [DataMember]
        public bool isLimitMultiPlayer { get; set; }
        [DataMember]
        public string externalIP { get; set; }
        [DataMember]
        public int externalPort { get; set; }
        [DataMember]
        public string internalIP { get; set; }
        [DataMember]
        public bool needPassword { get; set; }
        [DataMember]
        public string password { get; set; }
        [DataMember]
        public int maxPlayerCapacity { get; set; }
        [DataMember]
        public int currentPlayerCount { get; set; }
        [DataMember]
        public bool isPlaying { get; set; }
        /// <summary>
        /// 房主网络类型
        /// </summary>
        [DataMember]
        public int natType { get; set; }

        public GameRoomInfo()
        {
            // Only the room name gets a non-default value, so the other strings start as null and
            // numbers and flags start as zero or false.
            roomName = "一个游戏房间";
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Reflection lists each public property, so a newly added property shows up here
            // without further code, one "name:value" line each; a null value appends nothing after
            // the colon.
            PropertyInfo[] ps = GetType().GetProperties();
            foreach (var p in ps)
            {
                sb.Append(p.Name);
                sb.Append(":");
                sb.Append(p.GetValue(this, null));
                sb.Append('\n');
            }
            return sb.ToString();
        }
    }
}
