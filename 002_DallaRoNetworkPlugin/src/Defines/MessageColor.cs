/*
 * Groups read-only static Unity Color values that other code reads by name. None of them is
 * computed or changed at run time.
 */
using UnityEngine;

namespace DallaRo.Network.Plugin.Defines{
    public class MessageColor{
        //------ 系统 -------
        public static readonly Color SYSTEM=new Color(0.7f,0.7f,0.7f);//系统消息的背景颜色
        //------ 用户 -------
        public static readonly Color USER_NAME=Color.yellow;//用户名的颜色
        //备用------------------------
        public static readonly Color OFFICAL_ANNOUNCEMENT=Color.magenta;//官方公告的前缀提示符"[公告]"的前景绘制颜色(文字颜色)
        public static readonly Color MESSAGE=Color.white;//内容的颜色
    }
}
