/*
 * Holds a game rule where the experience needed for the next level grows by 10 per level.
 */
using System.Security.Cryptography;
using DallaRo.Network.Server.DataBase;


namespace VeldaNo.DB
{
    /// <summary>
    /// 仅为临时放置的游戏设计配置类
    /// </summary>
    public static class DBGameConfig
    {
        public static int GetNextLevelNeedExp(int level)
        {
            // For example, level 3 needs 3*10+40 = 70, and level 0 needs 40.
            return level * 10 + 40;
        }
    }


}
