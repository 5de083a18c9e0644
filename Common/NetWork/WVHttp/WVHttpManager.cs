/*
 * Runs the camera protocol on top of CameraRequest: opening and closing a connection, long-polling
 * camera information, claiming and yielding control, sending control commands, fetching images and
 * panoramas, and changing the session. Most operations return at once and do the HTTP work on the
 * thread pool or on a dedicated background thread. Results are reported through events raised via
 * CameraRequest.Raise on the thread that created the manager. Request and RequestInOrder start
 * nothing until OpenCameraServer has stored a connection identifier. Claim, yield and control
 * requests are chained so each is sent after the previous one ends, and the two polling loops stop
 * by comparing the generation number they captured at start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// カメラサーバとの通信(カメラ情報、制御権、カメラ制御、映像、パノラマ画像)
    /// 結果は作成したスレッドにイベントで通知する。失敗は各 ...Except イベントに WebException で通知する。
    /// </summary>
    public class WVHttpManager
    {
        #region デリゲート

        /// <summary>値のない完了通知</summary>
        public delegate void CompletedDelegate();

        /// <summary>失敗の通知</summary>
        /// <param name="exception">発生した例外</param>
        public delegate void ExceptDelegate(Exception exception);

        /// <summary>カメラ情報の通知</summary>
        public delegate void CameraInformationCompletedDelegate(CameraInformation cameraInfo);

        /// <summary>制御権要求の応答("enabled" または "disabled")</summary>
        public delegate void ClaimControlRightCompletedDelegate(string responseValue);

        /// <summary>カメラ制御の完了</summary>
        public delegate void ControlCameraCompletedDelegate(ControlCameraParameter cameraParam);

        /// <summary>映像(JPEG)の受信。データは通知の間だけ有効</summary>
        public delegate void VideoImageCompletedDelegate(int serialNumber, IntPtr jpegImageData, int jpegDataSize);

        /// <summary>パノラマ画像の受信</summary>
        public delegate void PanoramaImageCompletedDelegate(byte[] panoramaImageData);

        /// <summary>セッション変更の完了</summary>
        public delegate void ChangeSessionCompletedDelegate(SessionInformation sessionInfo);

        #endregion

        #region イベント

        /// <summary>カメラサーバへの接続の完了</summary>
        public event CompletedDelegate OpenCameraServerCompleted;

        /// <summary>カメラサーバへの接続の失敗</summary>
        public event ExceptDelegate OpenCameraServerExcept;

        /// <summary>カメラ情報・映像ストリーム・セッション変更・パノラマ登録の失敗</summary>
        public event ExceptDelegate NetworkExcept;

        /// <summary>カメラ情報の受信</summary>
        public event CameraInformationCompletedDelegate CameraInformationCompleted;

        /// <summary>制御権要求の応答</summary>
        public event ClaimControlRightCompletedDelegate ClaimControlRightCompleted;

        /// <summary>制御権解放の完了</summary>
        public event CompletedDelegate YieldControlRightCompleted;

        /// <summary>制御権の要求・解放の失敗</summary>
        public event ExceptDelegate ControlRightExcept;

        /// <summary>カメラ制御の完了</summary>
        public event ControlCameraCompletedDelegate ControlCameraCompleted;

        /// <summary>カメラ制御の失敗</summary>
        public event ExceptDelegate ControlCameraExcept;

        /// <summary>映像の受信(GetVideoImage と映像ストリーム)</summary>
        public event VideoImageCompletedDelegate VideoImageCompleted;

        /// <summary>パノラマ画像の受信</summary>
        public event PanoramaImageCompletedDelegate GetPanoramaImageCompleted;

        /// <summary>パノラマ画像の取得の失敗(404 は登録なし)</summary>
        public event ExceptDelegate GetPanoramaImageExcept;

        /// <summary>パノラマ画像の登録の完了</summary>
        public event CompletedDelegate SetPanoramaImageCompleted;

        /// <summary>セッション変更の完了</summary>
        public event ChangeSessionCompletedDelegate ChangeSessionCompleted;

        #endregion

        #region メンバ変数

        /// <summary>映像ストリームの1枚ごとの間隔(ミリ秒)</summary>
        private const int VIDEO_STREAM_INTERVAL = 100;

        /// <summary>カメラへの要求</summary>
        private readonly CameraRequest request;

        /// <summary>カメラサーバとの接続の識別子(未接続なら null)</summary>
        private string connection;

        /// <summary>受信した映像の通し番号</summary>
        private int serialNumber;

        /// <summary>最後に受信したカメラ情報</summary>
        private CameraInformation lastCameraInformation = new CameraInformation(new Dictionary<string, string>());

        /// <summary>カメラ情報の取得中の要求(中断用)</summary>
        private HttpWebRequest cameraInformationRequest;

        /// <summary>カメラ情報の取得の世代(開始・停止のたびに進め、古い取得を終わらせる)</summary>
        private volatile int cameraInformationGeneration;

        /// <summary>映像ストリームの受信の世代</summary>
        private volatile int videoStreamGeneration;

        /// <summary>最後に作られた制御権・カメラ制御の要求の送信(次の要求はこの後に送る)</summary>
        private Task controlSending = Task.FromResult(0);

        /// <summary>controlSending の排他</summary>
        private readonly object controlSendingSync = new object();

        #endregion

        /// <summary>
        /// 接続先を指定して作成する
        /// </summary>
        /// <param name="connectData">接続先</param>
        public WVHttpManager(ConnectionData connectData)
        {
            // The CameraRequest captures the current synchronization context here, so events are
            // raised on the thread that constructs the manager.
            this.request = new CameraRequest(connectData);
        }

        #region カメラサーバ

        /// <summary>
        /// カメラサーバに接続する
        /// </summary>
        public void OpenCameraServer()
        {
            this.request.Run(() =>
            {
                try
                {
                    // Single throws if the response has no connection item or more than one, and
                    // that is reported through OpenCameraServerExcept like a network error.
                    this.connection = this.request.SendForValues("camera/open").Single(value => value.Key == "connection").Value;
                }
                catch (Exception exception)
                {
                    this.request.Raise(() => this.OpenCameraServerExcept?.Invoke(exception));
                    return;
                }
                // Raised only after the identifier has been stored, so completion handlers can
                // issue requests at once.
                this.request.Raise(() => this.OpenCameraServerCompleted?.Invoke());
            });
        }

        /// <summary>
        /// カメラサーバから切断する(保持している制御権も解放される)
        /// </summary>
        public void CloseCameraServer()
        {
            // Runs synchronously on the caller's thread and does nothing when not connected.
            if (this.connection != null)
            {
                try
                {
                    // A WebException, e.g. when the server has already dropped the connection, is
                    // ignored and the identifier is cleared anyway.
                    this.request.SendForValues("camera/close", "connection", this.connection);
                }
                catch (WebException)
                {
                    // 切断済み
                }
                this.connection = null;
            }
        }

        #endregion

        #region カメラ情報

        /// <summary>
        /// カメラ情報の取得を開始する(前の応答から値の変わった項目を CameraInformationCompleted で通知する。最初は全項目)
        /// </summary>
        /// <param name="items">取得する項目(null なら全項目)</param>
        /// <param name="type">取得方法</param>
        /// <param name="interval">変化がないときにカメラが応答を待つ秒数(0 以下ならカメラの既定)</param>
        public void StartGetCameraInformation(string[] items, CameraInformation.CameraInformationType type, int interval)
        {
            // Incrementing the generation makes any earlier polling thread leave its loop at the
            // next check, so the newest loop takes over.
            int generation = ++this.cameraInformationGeneration;
            new Thread(() =>
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                // version is sent as "since" and is replaced by each response's version item; it
                // starts at "0" for the first request.
                string version = "0";
                while (generation == this.cameraInformationGeneration)
                {
                    try
                    {
                        // The timeout is the wait time plus 10 s, and never less than 40 s:
                        // interval 60 gives 70000 ms and interval 0 gives 40000 ms, so a poll that
                        // waits its full time is not cut off. The started callback keeps the
                        // request so StopGetCameraInformationStream can abort it.
                        byte[] body = this.request.Send("camera/info",
                            new[] { "connection", this.connection, "since", version, "wait", interval > 0 ? interval.ToString() : null, "items", items == null ? null : string.Join(",", items) },
                            null, (Math.Max(interval, 30) + 10) * 1000, started => this.cameraInformationRequest = started);
                        Dictionary<string, string> changed = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> value in CameraRequest.ParseValues(body))
                        {
                            // The version item is not reported as camera information; it only
                            // advances "since" for the next poll.
                            if (value.Key == "version")
                            {
                                version = value.Value;
                            }
                            else if (!values.ContainsKey(value.Key) || values[value.Key] != value.Value)
                            {
                                // Only new or changed values go into changed; e.g. a pan value of
                                // 100 that arrives as 100 again is left out.
                                values[value.Key] = changed[value.Key] = value.Value;
                            }
                        }
                        // A fresh copy is stored, so later polls never change a snapshot that
                        // readers already hold.
                        this.lastCameraInformation = new CameraInformation(new Dictionary<string, string>(values));
                        CameraInformation cameraInfo = new CameraInformation(changed);
                        // Checking the generation again keeps a stopped loop from reporting a poll
                        // that finished after the stop, and a response with no changes raises
                        // nothing.
                        if (changed.Count > 0 && generation == this.cameraInformationGeneration)
                        {
                            this.request.Raise(() => this.CameraInformationCompleted?.Invoke(cameraInfo));
                        }
                    }
                    catch (Exception exception)
                    {
                        // Only the current loop reports the failure, and it bumps the generation
                        // to end itself, so polling stops after the first error. An abort from
                        // StopGetCameraInformationStream lands here with the generation already
                        // changed and is not reported.
                        if (generation == this.cameraInformationGeneration)
                        {
                            this.cameraInformationGeneration++;
                            this.request.Raise(() => this.NetworkExcept?.Invoke(exception));
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 最後に受信したカメラ情報の値(CameraInformation.GetLastCameraInformationArray と同じ)
        /// </summary>
        public object[] GetLastCameraInformationArray(string[] names, Type[] types, out CameraInformation.CameraOperator[] operators)
        {
            // Reads the snapshot left by the latest poll; before any poll has finished, every slot
            // is null.
            return this.lastCameraInformation.GetLastCameraInformationArray(names, types, out operators);
        }

        /// <summary>
        /// カメラ情報の取得を止める
        /// </summary>
        public void StopGetCameraInformationStream()
        {
            // Bumping the generation ends the loop, and aborting the pending request wakes a long
            // poll that would otherwise block until its response or timeout.
            this.cameraInformationGeneration++;
            // Read once into a local because the polling thread may replace the field at any time.
            HttpWebRequest pending = this.cameraInformationRequest;
            if (pending != null)
            {
                pending.Abort();
            }
        }

        #endregion

        #region 制御権・カメラ制御

        /// <summary>
        /// カメラの制御権を要求する
        /// </summary>
        /// <returns>要求を送れたか</returns>
        public bool ClaimCameraControlRight()
        {
            // The value of the control item goes to ClaimControlRightCompleted; a response without
            // exactly one control item is reported through ControlRightExcept.
            return this.RequestInOrder(() => this.request.SendForValues("camera/claim", "connection", this.connection).Single(value => value.Key == "control").Value,
                response => this.ClaimControlRightCompleted?.Invoke(response), exception => this.ControlRightExcept?.Invoke(exception));
        }

        /// <summary>
        /// カメラの制御権を解放する
        /// </summary>
        public void YieldCameraControlRight()
        {
            // The returned pairs are not used, and the completion event carries no value.
            this.RequestInOrder(() => this.request.SendForValues("camera/yield", "connection", this.connection),
                response => this.YieldControlRightCompleted?.Invoke(), exception => this.ControlRightExcept?.Invoke(exception));
        }

        /// <summary>
        /// カメラを制御する(制御権が必要。完了は ControlCameraCompleted で通知する)
        /// </summary>
        /// <param name="cameraParam">制御の内容</param>
        public void ControlCamera(ControlCameraParameter cameraParam)
        {
            this.ControlCamera(false, cameraParam);
        }

        /// <summary>
        /// カメラを制御する
        /// </summary>
        /// <param name="isWait">真なら完了を待って結果を返す(完了は通知しない)</param>
        /// <param name="cameraParam">制御の内容</param>
        /// <returns>制御できたか(待たない場合は要求を送れたか)</returns>
        public bool ControlCamera(bool isWait, ControlCameraParameter cameraParam)
        {
            // The connection pair comes first, followed by the control pairs whose null values
            // Send leaves out.
            string[] parameters = new[] { "connection", this.connection }.Concat(cameraParam.ToParameters()).ToArray();
            if (!isWait)
            {
                return this.RequestInOrder(() => this.request.Send("camera/control", parameters, null, 0, null),
                    response => this.ControlCameraCompleted?.Invoke(cameraParam), exception => this.ControlCameraExcept?.Invoke(exception));
            }
            try
            {
                // Waits on the caller's thread behind any control requests queued earlier;
                // GetResult rethrows the original exception instead of an AggregateException.
                this.SendInOrder(() => this.request.Send("camera/control", parameters, null, 0, null)).GetAwaiter().GetResult();
                return true;
            }
            catch (WebException)
            {
                // Only WebException maps to false; other exceptions propagate to the caller.
                return false;
            }
        }

        #endregion

        #region 映像・パノラマ画像

        /// <summary>
        /// 映像を1枚取得する(VideoImageCompleted で通知する)
        /// </summary>
        /// <param name="videoImageParam">取得の指定</param>
        /// <returns>要求を送れたか</returns>
        public bool GetVideoImage(VideoImageParameter videoImageParam)
        {
            return this.Request(this.ReceiveVideoImage, exception => this.NetworkExcept?.Invoke(exception));
        }

        /// <summary>
        /// 映像ストリームの受信を開始する(1枚ごとに VideoImageCompleted で通知する)
        /// </summary>
        /// <param name="videoStreamParam">受信の指定</param>
        public void StartReceiveVideoStream(VideoStreamParameter videoStreamParam)
        {
            // Uses the same generation scheme as the camera information loop: starting again
            // retires the old loop, and StopReceiveVideoStream ends it at the next check.
            int generation = ++this.videoStreamGeneration;
            new Thread(() =>
            {
                while (generation == this.videoStreamGeneration)
                {
                    try
                    {
                        this.ReceiveVideoImage();
                        // The pause between frames limits the stream to about one frame per 100 ms
                        // plus the request time.
                        Thread.Sleep(VIDEO_STREAM_INTERVAL);
                    }
                    catch (Exception exception)
                    {
                        if (generation == this.videoStreamGeneration)
                        {
                            // The first error stops the stream and is reported once through
                            // NetworkExcept.
                            this.videoStreamGeneration++;
                            this.request.Raise(() => this.NetworkExcept?.Invoke(exception));
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 映像ストリームの受信を止める
        /// </summary>
        public void StopReceiveVideoStream()
        {
            // No request is aborted, so a frame already being fetched may still be delivered
            // before the loop exits.
            this.videoStreamGeneration++;
        }

        /// <summary>
        /// カメラのパノラマ画像を取得する(登録がなければ 404 の WebException を GetPanoramaImageExcept で通知する)
        /// </summary>
        /// <param name="panoramaImageParam">取得の指定</param>
        public void GetPanoramaImage(PanoramaImageParameter panoramaImageParam)
        {
            this.Request(() =>
            {
                // A missing panorama makes the GET fail with a 404 WebException, which reaches
                // GetPanoramaImageExcept.
                byte[] data = this.request.Send("camera/panorama", new[] { "connection", this.connection }, null, 0, null);
                this.request.Raise(() => this.GetPanoramaImageCompleted?.Invoke(data));
            }, exception => this.GetPanoramaImageExcept?.Invoke(exception));
        }

        /// <summary>
        /// パノラマ画像(見える範囲とサイズの情報を含むJPEG)をカメラに登録する
        /// </summary>
        /// <param name="panoramaImageData">パノラマ画像</param>
        public void SetPanoramaImage(byte[] panoramaImageData)
        {
            this.Request(() =>
            {
                // Passing a body makes Send POST to the same path that GetPanoramaImage reads.
                this.request.Send("camera/panorama", new[] { "connection", this.connection }, panoramaImageData, 0, null);
                this.request.Raise(() => this.SetPanoramaImageCompleted?.Invoke());
            }, exception => this.NetworkExcept?.Invoke(exception));
        }

        /// <summary>
        /// セッションの映像サイズを変更する
        /// </summary>
        /// <param name="sessionParam">変更の指定</param>
        public void ChangeSession(ControlSessionParameter sessionParam)
        {
            this.Request(() =>
            {
                // The video item is expected as "WIDTHxHEIGHT", e.g. "1280x720" splits into 1280
                // and 720; a missing item or an unparsable size throws and is reported through
                // NetworkExcept.
                string[] size = this.request.SendForValues("camera/session", "connection", this.connection,
                    "width", sessionParam.VidType.Width.ToString(), "height", sessionParam.VidType.Height.ToString())
                    .Single(value => value.Key == "video").Value.Split('x');
                SessionInformation sessionInfo = new SessionInformation { VidType = new VideoType { Width = int.Parse(size[0]), Height = int.Parse(size[1]) } };
                this.request.Raise(() => this.ChangeSessionCompleted?.Invoke(sessionInfo));
            }, exception => this.NetworkExcept?.Invoke(exception));
        }

        /// <summary>
        /// 映像を1枚受信して通知する
        /// </summary>
        private void ReceiveVideoImage()
        {
            byte[] data = this.request.Send("camera/image", new[] { "connection", this.connection }, null, 0, null);
            // Interlocked keeps the numbers unique when GetVideoImage and the stream loop run at
            // the same time; the first frame gets 1.
            int serial = Interlocked.Increment(ref this.serialNumber);
            // Pinning gives handlers a stable address; because Raise waits for the handlers, the
            // pin lasts until they return and is released in finally.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                this.request.Raise(() =>
                {
                    this.VideoImageCompleted?.Invoke(serial, handle.AddrOfPinnedObject(), data.Length);
                });
            }
            finally
            {
                handle.Free();
            }
        }

        #endregion

        #region 通知

        /// <summary>
        /// 接続済みなら要求を別スレッドで処理し、失敗を通知する
        /// </summary>
        /// <param name="work">要求の処理</param>
        /// <param name="except">失敗の通知</param>
        /// <returns>要求を送れたか(カメラサーバに未接続なら偽)</returns>
        private bool Request(Action work, Action<Exception> except)
        {
            // Without a connection nothing is queued and false is returned, so no failure event is
            // raised.
            if (this.connection == null)
            {
                return false;
            }
            this.request.Run(() =>
            {
                try
                {
                    work();
                }
                catch (Exception exception)
                {
                    // Any exception from work goes to the given failure handler on the creating
                    // thread.
                    this.request.Raise(() => except(exception));
                }
            });
            return true;
        }

        /// <summary>
        /// 接続済みなら制御権・カメラ制御の要求を作られた順に送り、結果を別スレッドで通知する
        /// </summary>
        /// <typeparam name="T">応答の型</typeparam>
        /// <param name="send">要求を送り、応答を返す処理</param>
        /// <param name="completed">応答の通知</param>
        /// <param name="except">失敗の通知</param>
        /// <returns>要求を送れたか(カメラサーバに未接続なら偽)</returns>
        private bool RequestInOrder<T>(Func<T> send, Action<T> completed, Action<Exception> except)
        {
            if (this.connection == null)
            {
                return false;
            }
            // The continuation runs on the thread pool once the send ends and routes the outcome
            // to completed or except.
            this.SendInOrder(send).ContinueWith(sent =>
            {
                if (sent.IsFaulted)
                {
                    // InnerException unwraps the task's AggregateException, so handlers get the
                    // original error, e.g. the WebException from Send.
                    this.request.Raise(() => except(sent.Exception.InnerException));
                }
                else
                {
                    this.request.Raise(() => completed(sent.Result));
                }
            });
            return true;
        }

        /// <summary>
        /// 制御権・カメラ制御の要求を、先に作られた要求を送り終えてから送る(通知は待たない)
        /// </summary>
        /// <typeparam name="T">応答の型</typeparam>
        /// <param name="send">要求を送り、応答を返す処理</param>
        /// <returns>送信(完了すると応答を持つ)</returns>
        private Task<T> SendInOrder<T>(Func<T> send)
        {
            lock (this.controlSendingSync)
            {
                // Each send starts after the previous task ends whether it succeeded or failed,
                // since the continuation ignores the previous outcome; e.g. a claim followed by a
                // control sends the claim first even if the claim fails.
                Task<T> sending = this.controlSending.ContinueWith(previous => send());
                // The lock makes reading and replacing the tail one step, so two callers cannot
                // both chain onto the same previous task.
                this.controlSending = sending;
                return sending;
            }
        }

        #endregion
    }
}
