namespace DallaRo.Network.Common.Defines.Chat {
    /// <summary>
    /// 聊天消息的开头内容标识
    /// </summary>
    public class MessageHeader {
        /// <summary>
        /// 发给全体用户
        /// </summary>
        public const string ALL = "AL";

        /// <summary>
        /// 以用户名为目标
        /// </summary>
        public const string USER_NAME = "UN";

        /// <summary>
        /// 官方公告
        /// </summary>
        public const string OFFICAL_ANNOUNCEMENT = "OA";

        /// <summary>
        /// 公网IP
        /// </summary>
        public const string PUBLIC_IP = "PIP";
    }
}
