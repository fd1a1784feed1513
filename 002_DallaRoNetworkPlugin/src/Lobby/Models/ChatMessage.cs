/*
 * Carries one lobby chat message (header, sender name, sender level and body) and converts it to
 * and from two wire forms: a '#'-separated text line that starts with "Msg " and ends in CRLF, and
 * a binary record. The byte-array constructor and ToMsgData read and write the same field order,
 * so the two must be changed together.
 */
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;

namespace DallaRo.Network.Plugin.Lobby.Models
{
    public class ChatMessage
    {
        /// <summary>
        /// 消息头
        /// </summary>
        public string msgHeader { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public string msgBody { get; set; }
        /// <summary>
        /// 发送方的用户名
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 发送方的用户等级
        /// </summary>
        public ushort userLevel { get; set; }

        public ChatMessage()
        {
            this.msgHeader = string.Empty;
            this.msgBody = string.Empty;
            this.userName = string.Empty;
            this.userLevel = 0;
        }

        public ChatMessage(string header, string userName, ushort userLv, string msgBody)
        {
            this.msgHeader = header;
            this.userLevel = userLv;
            this.userName = userName;
            this.msgBody = msgBody;
        }

        /// <summary>
        /// Expects the ToMsgData layout: length-prefixed UTF-8 strings for header and name, a
        /// two-byte little-endian level, then the body string; an array cut short makes the reader
        /// throw EndOfStreamException.
        /// </summary>
        public ChatMessage(byte[] data)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            msgHeader = reader.ReadString();
            userName = reader.ReadString();
            userLevel = reader.ReadUInt16();
            msgBody = reader.ReadString();
        }

        public string ToMsgString()
        {
            // The level is appended as decimal text, so header "A", user "Bob", level 3 and body
            // "hi" give "Msg A#Bob#3#hi\r\n".
            return "Msg " + msgHeader + "#" + userName + "#" + userLevel + "#" + msgBody + "\r\n";
        }

        public byte[] ToMsgData()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter write = new BinaryWriter(ms);
            write.Write(this.msgHeader);
            write.Write(this.userName);
            write.Write(this.userLevel);
            write.Write(this.msgBody);
            byte[] data = ms.ToArray();
            ms.Close();
            ms.Dispose();
            write.Close();
            return data;
        }
    }
}
