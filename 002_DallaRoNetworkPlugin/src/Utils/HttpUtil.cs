/*
 * Sends JSON to HTTP endpoints by POST and fetches JSON from URLs, logging errors through Unity's
 * Debug.Log. PostSerializableObject serializes an object with JavaScriptSerializer and passes the
 * text to PostJsonString, which builds and sends the request and returns the open response. The
 * two Ex variants wrap these calls, read the whole reply body into a byte array, and log and
 * swallow exceptions. The two Get methods download a URL as UTF-8 text and deserialize it, one to
 * loosely typed objects and one to a typed list. GetExternalIP pulls the bracketed address out of
 * a fixed web page.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;

using UnityEngine;

namespace DallaRo.Network.Plugin.Utils
{
    public static class HttpUtil
    {
        /// <summary>
        /// Returns the response without disposing it, so the caller owns it.
        /// HttpWebRequest.GetResponse throws WebException for error status codes, so only success
        /// replies come back.
        /// </summary>
        public static WebResponse PostJsonString(string url, string jsonString)
        {
            // 以UTF-8编码帮JSON字串转换Byte
            byte[] data = Encoding.UTF8.GetBytes(jsonString);

            // 宣告HttpWebRequest 作为POST用途
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/json;charset=utf-8";
            // The length is the UTF-8 byte count, not the character count: a 3-character Chinese
            // string gives 9 bytes.
            request.ContentLength = data.Length;

            // 写入要POST的内容
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            // Logged once the body is written, before any reply has been received.
            UnityEngine.Debug.Log("Post至" + url + "成功");
            // 获取HTTP回传状态
            return request.GetResponse();
        }

        public static byte[] PostJsonStringEx(string url, string jsonString)
        {
            byte[] byteArray = null;
            try
            {
                using (WebResponse response = PostJsonString(url, jsonString))
                {
                    Stream dataStream = response.GetResponseStream();
                    // ContentLength is -1 when the reply has no length header: the reply is then read
                    // to its end.
                    if (response.ContentLength < 0)
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        dataStream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                    byteArray = new byte[response.ContentLength];

                    // 读取回传的资料
                    int total = 0;
                    int read;
                    // Read may return fewer bytes than asked for, so it loops: with ContentLength
                    // 10, reads of 6 then 4 fill the buffer. If the stream ends early, the tail
                    // stays zero and the full-length array is still returned.
                    while (total < byteArray.Length && (read = dataStream.Read(byteArray, total, byteArray.Length - total)) > 0)
                    {
                        total += read;
                    }
                }
            }
            catch (WebException ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
            // Null if the request failed before the buffer was allocated; a failure while reading
            // returns the partly filled buffer.
            return byteArray;
        }

        public static WebResponse PostSerializableObject(string url, object obj)
        {
            // JSON 序列化
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonString = serializer.Serialize(obj);

            return PostJsonString(url, jsonString);
        }

        public static byte[] PostSerializableObjectEx(string url, object obj)
        {
            byte[] byteArray = null;
            try
            {
                using (WebResponse response = PostSerializableObject(url, obj))
                {
                    Stream dataStream = response.GetResponseStream();
                    // Same reply handling as PostJsonStringEx: an unknown length (-1) is read to
                    // the end of the stream.
                    if (response.ContentLength < 0)
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        dataStream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                    byteArray = new byte[response.ContentLength];

                    // 读取回传的资料
                    int total = 0;
                    int read;
                    while (total < byteArray.Length && (read = dataStream.Read(byteArray, total, byteArray.Length - total)) > 0)
                    {
                        total += read;
                    }
                }
            }
            catch (WebException ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
            return byteArray;
        }

        /// <summary>
        /// No exception handling here, so network or parse errors reach the caller.
        /// JavaScriptSerializer.DeserializeObject yields dictionaries for JSON objects and arrays
        /// for JSON arrays.
        /// </summary>
        public static object GetObjectFromUrl(string url)
        {
            object rst = null;
            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                string data = webClient.DownloadString(url);

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                rst = serializer.DeserializeObject(data);
            }
            return rst;
        }

        public static List<T> GetObjectsFromUrl<T>(string url)
        {
            // Starts as an empty list, so a failed download or parse returns an empty list rather
            // than null.
            List<T> rst = new List<T>();
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    string data = webClient.DownloadString(url);

                    rst = FormatterHelper.FromJson<T>(data);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
            return rst;
        }

        public static string GetExternalIP()
        {
            string url = "http://www.ip138.com/ip2city.asp";
            string ip = string.Empty;
            try
            {
                WebRequest wr = WebRequest.Create(url);
                Stream s = wr.GetResponse().GetResponseStream();
                // Decodes with the platform's default encoding, unlike the UTF-8 used by the other
                // methods.
                StreamReader sr = new StreamReader(s, Encoding.Default);
                string all = sr.ReadToEnd(); //读取网站的数据
                sr.Close();
                s.Close();

                // Takes the text between the first '[' and the next ']'. A missing ']' makes
                // Substring throw, which is caught and leaves ip empty.
                int startIndex = all.IndexOf("[") + 1; //获取本机IP起始索引
                int endIndex = all.IndexOf("]", startIndex); //获取本机IP结束索引
                ip = all.Substring(startIndex, endIndex - startIndex); //截取本机IP
            }
            catch (Exception)
            {
            }
            return ip;
        }
    }
}
