// Stand-in for the Unity engine's web requests, which are not rebuilt here: real HTTP through the
// framework's WebRequest on a worker thread, in UTF-8. As in Unity, isError is a transport failure
// only; an HTTP error status still gives its body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string m_Url;
        readonly string m_Method;
        readonly byte[] m_Body;

        public bool isError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, string method, string body)
        {
            m_Url = url;
            m_Method = method;
            m_Body = body == null ? null : Encoding.UTF8.GetBytes(body);
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, "GET", null);
        }

        /// <summary>
        /// This stub sends the body exactly as given, unlike Unity's Post with a string body, which
        /// URL-encodes it first.
        /// </summary>
        public static UnityWebRequest Post(string url, string postData)
        {
            return new UnityWebRequest(url, "POST", postData);
        }

        public static UnityWebRequest Post(string url, Dictionary<string, string> formFields)
        {
            return Post(url, string.Join("&", formFields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        }

        public AsyncOperation Send()
        {
            var operation = new AsyncOperation();
            // A thread of its own: a blocked pool thread would hold up the sockets' callbacks.
            new Thread(() =>
            {
                Run();
                operation.isDone = true;
            }) { IsBackground = true }.Start();
            return operation;
        }

        void Run()
        {
            try
            {
                var request = WebRequest.Create(m_Url);
                request.Method = m_Method;
                if (m_Body != null)
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(m_Body, 0, m_Body.Length);
                }
                using (var response = request.GetResponse())
                    Read(response);
            }
            catch (WebException e) when (e.Response != null)
            {
                using (e.Response)
                    Read(e.Response);
            }
            catch (Exception e)
            {
                isError = true;
                error = e.Message;
            }
        }

        void Read(WebResponse response)
        {
            using (var stream = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(stream);
                downloadHandler.data = stream.ToArray();
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose frees the request's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
