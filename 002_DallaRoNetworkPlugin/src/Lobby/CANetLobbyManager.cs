/*
 * Wraps a lobby web API as Unity coroutines. Each method appends an endpoint name to webApiUrl
 * (GetExternalIP uses its own URL), sends a UnityWebRequest and yields until it completes. Where a
 * callback is given, the result is handed to it. Nothing is sent until the caller runs the
 * returned IEnumerator, for example with StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DallaRo.Network.Plugin.Defines;
using DallaRo.Network.Plugin.Lobby.Models;
using DallaRo.Network.Plugin.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DallaRo.Network.Plugin.Lobby{
    /// <summary>
    /// 大厅管理器
    /// </summary>
    public class CANetLobbyManager{
        /// <summary>
        /// WebApiURL
        /// </summary>
        public readonly string webApiUrl;

        /// <summary>
        /// 服务器ip
        /// </summary>
        public readonly string serverIP;
        

        /// <summary>
        /// Endpoint names are appended to pApiUrl with no separator, so it must already end with
        /// one. For example, a base ending in a slash plus GetRoomList gives the full path.
        /// </summary>
        public CANetLobbyManager(string pApiUrl,string pServerIP){
            this.webApiUrl=pApiUrl;
            this.serverIP=pServerIP;
        }
        //-------------- 服务器信息相关 -------------------

        /// <summary>
        /// 获取在线用户的数量(总数)
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public IEnumerator GetConcurrentUserCount(Action<int>action){
            using(UnityWebRequest www=UnityWebRequest.Get(this.webApiUrl+"GetConcurrentUserCount")){
               // Yielding the send operation suspends the coroutine until a response or error
               // arrives, so the following lines run on a later frame.
               yield return www.Send();
                string count=www.downloadHandler.text;
                int intCount=-1;
                // If the body is not an integer, TryParse overwrites intCount with 0, so the
                // callback receives 0 rather than the initial value.
                int.TryParse(count,out intCount);
                action(intCount);
            }
        }
        //--------------房间操作相关-------------------
        /// <summary>
        /// 更新单个房间的玩家数量
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public IEnumerator UpdateRoomPlayerCountByGUID(ulong guid,int count){
            // guid and count travel in the query string, and the posted body is a single space.
            // Neither the response nor any error is read, so the caller gets no result.
            using(UnityWebRequest www=UnityWebRequest.Post(this.webApiUrl+"UpdateRoomPlayerCountByGUID?guid="+guid+"&count="+count," ")){
                yield return www.Send();
            }
        }
        /// <summary>
        /// 更新特定房间的状态码：1.0版本只有两个状态码，0已准备好，1游戏中
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="stateCode"></param>
        /// <returns></returns>
        public IEnumerator UpdateRoomStateByGUID(ulong guid,int stateCode){
            // stateCode is forwarded unchecked; RoomStateCode defines WAITING as 0 and PLAYING as
            // 1.
            using(UnityWebRequest www=UnityWebRequest.Post(this.webApiUrl+"UpdateRoomStateByGUID?guid="+guid+"&stateCode="+stateCode," ")){
                yield return www.Send();
            }
        }
        /// <summary>
        /// 创建新的房间
        /// </summary>
        /// <param name="gameRoomInfo"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public IEnumerator CreateRoom(GameRoomInfo gameRoomInfo,Action<int>action){
            Debug.Log(gameRoomInfo);
            // SUCCEED only means no transport error. The response body is not inspected.
            int ifSuccess=HttpResponseCode.FAILED;
            // FormatterHelper.SerializeToDictionary turns the room into form fields that are
            // posted to CreateRoom.
            using(UnityWebRequest www=UnityWebRequest.Post(this.webApiUrl+"CreateRoom",FormatterHelper.SerializeToDictionary(gameRoomInfo))){
                yield return www.Send();

                if (!www.isError) 
                {
                    ifSuccess=HttpResponseCode.SUCCEED;
                }
                // The callback runs exactly once, with FAILED when isError was set.
                action(ifSuccess);
            }
        }

        /// <summary>
        /// 移除房间
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public IEnumerator RemoveRoomByGUID(ulong guid){
            using(UnityWebRequest www=UnityWebRequest.Post(this.webApiUrl+"RemoveRoomByGUID?guid="+guid," ")){
                yield return www.Send();
            }
        }
        /// <summary>
        /// 移除所有房间
        /// </summary>
        /// <returns></returns>
        public IEnumerator RemoveAllRooms(){
            using(UnityWebRequest www=UnityWebRequest.Post(this.webApiUrl + "RemoveAllRooms"," ")){
                yield return www.Send();
            }
        }

        public IEnumerator GetExternalIP(string srcUrl, Action<string,bool>action) {
            using(UnityWebRequest www=UnityWebRequest.Get(srcUrl)){
                string ip=string.Empty;
                yield return www.Send();

                // Example: for the body ab[1.2]c, startIndex is 3 and endIndex is 6, so
                // Substring(3,3) yields 1.2. With no '[', startIndex becomes 0, so everything
                // before the first ']' is returned.
                if(!www.isError){
                    #region
                    //接收返回的数据，并且按照原来的UTF-8的字符串读取方式
                    var data=System.Text.Encoding.UTF8.GetString(www.downloadHandler.data);
                    //获取[]中间的部分，获取ip的前面部分
                    var startIndex=data.IndexOf("[")+1;
                    //截取接下来的内容
                    var endIndex=data.IndexOf("]",startIndex);
                    //没有[]时按失败回调
                    if(endIndex<0){
                        action("0.0.0.0",false);
                        // yield break ends the coroutine so the success callback is skipped, and
                        // the using block still disposes the request.
                        yield break;
                    }
                    //利用这两个位置添加入字符串的方法去获取目标字符串
                    ip=data.Substring(startIndex,endIndex-startIndex);
                    //回调结果
                    action(ip,true);
                    #endregion
                }else{
                    action("0.0.0.0",false);
                }
            }
        }

        public IEnumerator GetServerExternalIP(Action<string> action){
            using(UnityWebRequest www=UnityWebRequest.Get(this.webApiUrl+"GetOuterIp")){
                yield return www.Send();
                // The body text is passed on without an isError check or trimming.
                string ip=www.downloadHandler.text;
                Debug.Log("获得到服务器公网IP："+ip);
                action(ip);
            }

        }

#region 房间列表
        /// <summary>
        /// 请求房间列表
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetRoomList(Action<List<GameRoomInfo>>action){

            using(UnityWebRequest www=UnityWebRequest.Get(this.webApiUrl+"GetRoomList")){
                yield return www.Send();
                if(!www.isError){
                    if(www.downloadHandler!=null){
                        string content=www.downloadHandler.text;
                        var Rooms=FormatterHelper.FromJson<GameRoomInfo>(content);//解析数据包

                        action(Rooms);
                    }


                    
                }else{
                    // On a transport error only the error is logged and the callback is never
                    // invoked, so a caller waiting on it gets no signal.
                    Debug.Log(www.error);
                }

            }
        }
#endregion



   }
}
