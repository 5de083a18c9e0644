/*
 * Sends HTTP GET or POST requests to the camera with Basic authentication and returns the response
 * body as bytes, or parsed into name/value pairs. It also holds the threading helpers the manager
 * relies on. Run queues work on the thread pool. Raise delivers a notification through the
 * synchronization context captured when the object was created, so events reach the creating
 * thread. Send blocks its caller until the whole body has been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// カメラへの要求の送受信
    /// 要求は "/パス?名前=値&amp;..." で、基本認証の資格情報を付けて送る。
    /// 応答の本文は "名前=値" の行(値はURLエンコード)または画像のバイト列。
    /// 200 の応答に Livescope-Status ヘッダ(200 以外)があれば、"Livescope-Status:NNN" の WebException とする。
    /// </summary>
    internal class CameraRequest
    {
        /// <summary>応答待ちの既定の時間(ミリ秒)</summary>
        private const int DEFAULT_TIMEOUT = 30000;

        /// <summary>接続先</summary>
        private readonly ConnectionData connectData;

        /// <summary>結果を通知するスレッドの同期コンテキスト(なければ要求を処理したスレッドで通知する)</summary>
        private readonly SynchronizationContext context;

        /// <summary>
        /// 接続先と、作成したスレッドの同期コンテキストを保持する
        /// </summary>
        /// <param name="connectData">接続先</param>
        internal CameraRequest(ConnectionData connectData)
        {
            this.connectData = connectData;
            // Captured at construction: an instance created on a UI thread notifies that thread,
            // while one created where no context is set keeps null and Raise calls the handler
            // directly.
            this.context = SynchronizationContext.Current;
        }

        /// <summary>
        /// 要求を送り、応答の本文を返す
        /// </summary>
        /// <param name="path">パス(例 "admin/get")</param>
        /// <param name="parameters">名前と値を交互に並べた引数(値が null の組は送らない)</param>
        /// <param name="body">POST する本文(null なら GET)</param>
        /// <param name="timeout">応答待ちの時間(ミリ秒、0 なら既定)</param>
        /// <param name="started">要求を作成したときに呼ぶ処理(中断用、null 可)</param>
        /// <returns>応答の本文</returns>
        internal byte[] Send(string path, string[] parameters, byte[] body, int timeout, Action<HttpWebRequest> started)
        {
            StringBuilder url = new StringBuilder();
            url.Append(this.connectData.ConnectType == ConnectionData.ConnectionType.SSL ? "https://" : "http://");
            url.Append(this.connectData.HostName).Append('/').Append(path);
            char separator = '?';
            // Pairs are read two at a time. A trailing name without a value is ignored, and a null
            // value drops its name too; e.g. {"connection","abc","wait",null} yields
            // "?connection=abc".
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                if (parameters[i + 1] != null)
                {
                    // Only values are escaped; names are appended as given.
                    url.Append(separator).Append(parameters[i]).Append('=').Append(Uri.EscapeDataString(parameters[i + 1]));
                    separator = '&';
                }
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.ToString());
            // A timeout of 0 or less falls back to 30000 ms, and the same limit is applied to each
            // read and write on the streams.
            request.Timeout = timeout > 0 ? timeout : DEFAULT_TIMEOUT;
            request.ReadWriteTimeout = request.Timeout;
            // The header is set directly, so the credentials go with the first request instead of
            // waiting for a 401 challenge.
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                Encoding.UTF8.GetBytes(this.connectData.UserName + ":" + this.connectData.Password));
            if (!string.IsNullOrEmpty(this.connectData.ProxyUserName) && request.Proxy != null)
            {
                request.Proxy.Credentials = new NetworkCredential(this.connectData.ProxyUserName, this.connectData.ProxyPassword);
            }
            if (started != null)
            {
                // Called before anything is sent, so the caller can keep the request and call
                // Abort from another thread to cut a long wait.
                started(request);
            }
            if (body != null)
            {
                request.Method = "POST";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            // 本文を読み終えて接続を返す。応答は例外から状態を読めるよう破棄しない
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream data = new MemoryStream())
            {
                stream.CopyTo(data);
                string status = response.Headers["Livescope-Status"];
                // An HTTP 200 can still carry a failing camera status; e.g. a header value of 404
                // throws WebException "Livescope-Status:404" with the response attached, so
                // catchers can read it.
                if (!string.IsNullOrEmpty(status) && status != "200")
                {
                    throw new WebException("Livescope-Status:" + status, null, WebExceptionStatus.ProtocolError, response);
                }
                return data.ToArray();
            }
        }

        /// <summary>
        /// 要求を送り、応答の "名前=値" の行を順に返す
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="parameters">名前と値を交互に並べた引数</param>
        /// <returns>応答の名前と値の組</returns>
        internal List<KeyValuePair<string, string>> SendForValues(string path, params string[] parameters)
        {
            return ParseValues(this.Send(path, parameters, null, 0, null));
        }

        /// <summary>
        /// "名前=値" の行を解析する
        /// </summary>
        /// <param name="body">応答の本文</param>
        /// <returns>名前と値の組</returns>
        internal static List<KeyValuePair<string, string>> ParseValues(byte[] body)
        {
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            // Lines are split on '\n' with empty lines dropped, and a trailing '\r' is trimmed
            // before unescaping. Lines with no '=' or beginning with '=' are skipped, and repeated
            // names are all kept in order; e.g. "a=b%20c\r" gives ("a", "b c").
            foreach (string line in Encoding.UTF8.GetString(body).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    values.Add(new KeyValuePair<string, string>(line.Substring(0, index), Uri.UnescapeDataString(line.Substring(index + 1).TrimEnd('\r'))));
                }
            }
            return values;
        }

        /// <summary>
        /// 処理を別スレッドで行う
        /// </summary>
        /// <param name="work">処理</param>
        internal void Run(Action work)
        {
            // Exceptions thrown inside work are not caught here, so callers wrap their own.
            ThreadPool.QueueUserWorkItem(state => work());
        }

        /// <summary>
        /// 作成したスレッドで結果を通知する(同期コンテキストがなければこのスレッドで)
        /// </summary>
        /// <param name="notify">通知する処理</param>
        internal void Raise(Action notify)
        {
            if (this.context == null)
            {
                notify();
            }
            else
            {
                // Send is synchronous: the worker waits until the handler has finished on the
                // context's thread, and callers depend on this when they free data after Raise
                // returns.
                this.context.Send(state => notify(), null);
            }
        }
    }
}
