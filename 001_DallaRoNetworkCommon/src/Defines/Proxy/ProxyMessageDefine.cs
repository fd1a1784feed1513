namespace DallaRo.Network.Common.Defines.Proxy {
    /// <summary>
    /// 消息穿透服务消息格式定义
    /// </summary>
    public class ProxyMessageDefine {
        #region 公共部分
        // 创建连接用的长度
        public const ushort BUILD = 0xFFFF;

        // 目标使用
        public const ushort TARGET = 0xFFFE;

        // 删除连接用的长度
        public const ushort DESTROY = 0xFFFD;

        // 获取公网终端
        public const ushort PUBLIC_ENDPOINT = 0xFFFC;

        // 心跳
        public const ushort HEARTBEAT = 0xFFFB;
        #endregion //公共部分
    }
}
