/*
 * Holds short const string tags that label message headers by kind.
 */
namespace DallaRo.Network.Plugin.Defines{
    public class MessageHeader{
        //全体消息
        public const string ALL="AL";
        //平台（所有用户）公告
        public const string OFFICAL_ANNOUNCEMENT="OA";
        //用户获取自己的公网IP
        public const string PUBLIC_IP="PIP";
    }
}
