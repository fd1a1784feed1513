/*
 * Holds one chat message (header, sender name, sender level, body) and converts it to a byte array
 * and back using BinaryWriter and BinaryReader with UTF-8. The byte form is the header, user name,
 * level and body in that order, so the byte-array constructor and ToMsgData must keep the same
 * field order and types.
 */
using System.IO;
using System.Text;

namespace DallaRo.Network.Common.Models.Chat {
    public class ChatMessage {
        /// <summary>
        /// 消息头
        /// </summary>
        public string msgHeader { get; set; }

        /// <summary>
        /// 消息主体
        /// </summary>
        public string msgBody { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 用户等级
        /// </summary>
        public ushort userLevel { get; set; }

        /// <summary>
        /// 聊天消息构造函数
        /// </summary>
        public ChatMessage () {
            // 初始化参数
            this.msgHeader = string.Empty;
            // Empty strings rather than null let ToMsgData write a default message, since
            // BinaryWriter throws on a null string.
            this.msgBody = string.Empty;
            this.userName = string.Empty;
            this.userLevel = 0;
        }

        /// <summary>
        /// 聊天消息构造函数
        /// </summary>
        /// <param name="header">消息头</param>
        /// <param name="userLv">用户等级</param>
        /// <param name="userName">发送者用户名</param>
        /// <param name="msgBody">消息内容</param>
        public ChatMessage(string header, string userName, ushort userLv, string msgBody) {
            this.msgHeader = header;
            this.userLevel = userLv;
            this.userName = userName;
            this.msgBody = msgBody;
        }

        /// <summary>
        /// 把传入的字节数组初始化成消息类型
        /// </summary>
        /// <param name="data">data传入的字节数组</param>
        public ChatMessage(byte[] data) {
			// Too-short or cut-off data makes the reads below throw EndOfStreamException.
			using (MemoryStream stream = new MemoryStream (data)) {
				using (BinaryReader reader = new BinaryReader (stream, Encoding.UTF8)) {
					// ReadString expects a 7-bit encoded length prefix followed by UTF-8 bytes,
					// which is what Write(string) produces.
					this.msgHeader = reader.ReadString ();
					this.userName = reader.ReadString ();
					this.userLevel = reader.ReadUInt16 ();
					this.msgBody = reader.ReadString ();
				}
			}
        }

        /// <summary>
        /// 将消息转换为字符串
        /// </summary>
        /// <returns>将消息转换成字符串后输出</returns>
        public string ToMsgString () {
            // For example, header "AL", user "a", level 3 and body "hi" give "Msg AL#a#3#hi".
            return "Msg " + this.msgHeader + "#" + this.userName + "#" + this.userLevel + "#" + this.msgBody;
        }

		/// <summary>
		/// 将消息传换为字节数组，用于网发
		/// </summary>
		/// <returns>消息的字节数组</returns>
		public byte[] ToMsgData () {
			using (MemoryStream stream = new MemoryStream ()) {
				using (BinaryWriter writer = new BinaryWriter (stream, Encoding.UTF8)) {
					writer.Write (this.msgHeader);
					writer.Write (this.userName);
					// userLevel is a ushort, so this writes two bytes, matching ReadUInt16 in the
					// byte-array constructor.
					writer.Write (this.userLevel);
					writer.Write (this.msgBody);

					return stream.ToArray ();
				}
			}
		}
	}
}
