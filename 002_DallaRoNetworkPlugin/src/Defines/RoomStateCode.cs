namespace DallaRo.Network.Plugin.Defines{

    /// <summary>
    /// These are the values UpdateRoomStateByGUID sends as stateCode.
    /// </summary>
    public class RoomStateCode{
        /// <summary>
        /// 游戏就绪
        /// </summary>
        public const int WAITING=0;
        /// <summary>
        /// 游戏中
        /// </summary>
        public const int PLAYING=1;
    }
}
