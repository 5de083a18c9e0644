/*
 * Acts as the WPF application object for the view-restriction tool. The constructor picks the UI
 * culture, starts a WMI power-event watcher, sets HTTP connection and certificate policy, and
 * loads the saved image size. Application_Startup then loads resources, takes the exclusive start
 * lock and, in normal mode, builds the AdminSetManager and WVHttpManager from one ConnectionData
 * before navigating to MainPage. Fatal conditions such as unhandled exceptions, resume from
 * suspend, a missing host or a second instance all go through ShowMessageAndDisabled, which
 * disables the window, tears down the camera connections via CloseCameraServer and shows one
 * message. Application_Exit persists the image size, closes the connections, warns about unsaved
 * settings and releases the lock.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Web;
using System.Windows.Navigation;
using System.Deployment.Application;
using System.Management;
using Microsoft.Win32;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Control;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;

namespace Selnevel.AdminTool.ViewRestrict
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Has the same shape as the one-argument ShowMessageAndDisabled overload.
        /// </summary>
        private delegate void ShowMessageAndDisabledDelegate(ViewRestrictMessageBox.MessageCode msgCode);

        /// <summary>
        /// The first ShowMessageAndDisabled call sets this to true and nothing here clears it, so
        /// only the first fatal message in a session is shown and every later call is ignored.
        /// </summary>
        private bool isShowMessage = false;
        /// <summary>
        /// Set at startup from whether the browser source is a file, and afterwards from the user's
        /// answer to the certificate prompt; it only lets through a certificate whose hash equals
        /// acceptedCertificateHash.
        /// </summary>
        private bool isSSLChecked = false;
        /// <summary>受け入れた証明書のハッシュ</summary>
        private string acceptedCertificateHash = null;
        /// <summary>
        /// Created and started in the constructor; stopped both when the application is disabled
        /// and on exit.
        /// </summary>
        private ManagementEventWatcher powerModeChangedEventWatcher = null;
        // 20140415-1 Added for exclusive start control --------------------start-------
        private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();
        /// <summary>表示画像のサイズ</summary>
        private Size displayImageSize = new Size();
        // 20140415-1 Added for exclusive start control ----------------------end-------
        /// <summary>サーバー切断中</summary>
        public bool IsDisconnecting = false;

        /// <summary>
        /// WindowsOSのAPI関数。引数で指定したウィンドウの親および所有者を取得することができる。
        /// </summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <param name="flags">ウィンドウハンドルの親を取得する = 2</param>
        /// <returns></returns>
        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        /// <summary>
        /// WindowsOSのAPI関数。指定されたメッセージをスレッドのメッセージキューにポストし、そのスレッドで動作するウィンドウプロシージャにより処理されるようにする。
        /// </summary>
        /// <param name="hwnd">メッセージをポストするウインドウへのハンドル</param>
        /// <param name="msg">ポストされるメッセージ = 16</param>
        /// <param name="wparam">追加の情報</param>
        /// <param name="lparam">追加の情報</param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// カメラサーバーとの通信を行うサービスと制御を行う
        /// </summary>
        public AdminSetManager AdminSetMan { get; set; }

        /// <summary>
        /// カメラサーバー(JPEG転送用)と通信を行うサービスと制御を行う
        /// </summary>
        public WVHttpManager WVHttpMan { get; set; }

        /// <summary>
        /// メッセージ
        /// </summary>
        // 20140407-1 Mod for not modal DialogBox ----------------------start-------
        public MessageBoxEx MsgBoxEx { get; set; }
        // 20140407-1 Mod for not modal DialogBox ----------------------end-------

        /// <summary>
        /// トップページを変えずに保存した場合にtrue
        /// </summary>
        public bool IsSavedSetting { get; set; }
        /// <summary>
        /// 表示画像のサイズを取得する
        /// </summary>
        public Size DisplayImageSize
        {
            get
            {
                return this.displayImageSize;
            }
        }
        /// <summary>
        /// カメラの種別を取得する
        /// </summary>
        public ConnectionData.CameraType CameraType
        {
            get;
            private set;
        }
        /// <summary>
        /// カメラの映像シリーズを取得または設定する
        /// </summary>
        public ImageSizeForVBAdminTools.VideoSeriesType VideoSeries
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {
            // .Net Frameworkのバージョンが4未満であった場合、Visual Studioで作成したC Runtimeを紐付ける
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }
            // V1 is the default series until other code sets VideoSeries.
            this.VideoSeries = ImageSizeForVBAdminTools.VideoSeriesType.V1;

            // QueryStringから言語情報を取得する
            bool isSpecifyCulture = false;
            // Any exception in this block, such as an unknown culture name from the query, is
            // swallowed and leaves isSpecifyCulture false, so the registry value is used instead.
            try
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    // ClickOnceのURLからジャンプした時はQueryStringにlangの指定があるので、それを参照する
                    string query = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    // For example, an activation query of ?lang=en yields lang = "en"; a missing
                    // key yields null and the culture is left unchanged here.
                    NameValueCollection queryp = HttpUtility.ParseQueryString(query);
                    string lang = queryp.Get("lang");
                    if (!string.IsNullOrEmpty(lang))
                    {
                        // コマンドから指定した言語タイプが中文（繁体）の場合は中文（繁体）のデータを返すように判別する。
                        if (lang.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // ZH is replaced by ZH_HANS before the culture lookup, the same
                            // mapping that is applied to the registry value below.
                            lang = ViewLanguage.ZH_HANS;
                        }
                        Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(lang);
                        isSpecifyCulture = true;
                    }
                }
            }
            catch { }
            // The registry is consulted only when the activation URI gave no usable language;
            // unlike the query branch, this lookup has no try/catch around it.
            if (!isSpecifyCulture)
            {
                // レジストリから言語情報を取得してカルチャを設定する
                string cultureInfo = LanguageModeOnRegistry.GetLanguageData();
                if (!string.IsNullOrEmpty(cultureInfo))
                {
                    // 現在のUIのカルチャ情報にレジストリか取得したカルチャ情報を設定する
                    // コマンドから指定した言語タイプが中文（繁体）の場合は中文（繁体）のデータを返すように判別する。
                    if (cultureInfo.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase))
                    {
                        cultureInfo = ViewLanguage.ZH_HANS;
                    }
                    Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(cultureInfo);
                }
            }
            // 20140407-1 Mod for not modal DialogBox ----------------------start-------
            this.MsgBoxEx = new MessageBoxEx();
            // 20140407-1 Mod for not modal DialogBox ----------------------end-------

            // 電源状態変更検知Event
            WqlEventQuery powerModeChangedQuery = new WqlEventQuery("Win32_PowerManagementEvent");
            // Watches Win32_PowerManagementEvent so SystemEvents_PowerModeChanged can react to
            // suspend and resume; these events arrive on a WMI thread, not the dispatcher thread.
            this.powerModeChangedEventWatcher = new ManagementEventWatcher(powerModeChangedQuery);
            this.powerModeChangedEventWatcher.EventArrived += new EventArrivedEventHandler(this.SystemEvents_PowerModeChanged);
            this.powerModeChangedEventWatcher.Start();

            // 20140407-2 Added for change maximum http connection -------------start---
            ServicePointManager.DefaultConnectionLimit = 16;
            // 20140407-2 Added for change maximum http connection---------------end-----

            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;
            // Starts true so that exiting without changes shows no unsaved-settings warning in
            // Application_Exit.
            this.IsSavedSetting = true;
            // Restores the size that Application_Exit stores through SetDisplayImageSize.
            this.displayImageSize = ImageSizeForVBAdminTools.GetDisplayImageSize();
        }

        /// <summary>
        /// このメソッドはアプリケーションを起動した際に実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // ウィンドウ設定
            WindowLayout.SetWindowOption();

            // ファイルから起動されたかを記録する（証明書はユーザーが受け入れたものだけを信頼する）
            if (BrowserInteropHelper.Source != null)
            {
                // A file source sets isSSLChecked, but a certificate is still trusted only if its
                // hash matches one the user accepted, and that hash is null until the first prompt
                // is answered Yes.
                this.isSSLChecked = BrowserInteropHelper.Source.IsFile;
            }

            // 言語を設定する
            ResourceDictionary viewrestrictResourceDic = (ResourceDictionary)ResourceLoader.LoadResource("viewrestrict.resources.dll", "ViewRestrictResources.baml");
            // A null result means no localized BAML was loaded from the satellite assembly, so the
            // embedded XAML dictionary is merged instead.
            if (viewrestrictResourceDic != null)
            {
                //ViewRestrictResources.baml の差し替え（日本語が読まれないようにする）
                this.Resources.MergedDictionaries.Add(viewrestrictResourceDic);
            }
            else
            {
                // Without a localized dictionary, a UI culture whose two-letter code is not a
                // global-model language is switched to EN.
                if (!ViewLanguage.IsGlobalModelTwoLetter(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower()))
                {
                    Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(ViewLanguage.EN);
                }
                this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ViewRestrict;component/ViewRestrictResources.xaml") });
            }
            // Both dictionaries must be merged before FindResource reads Other_ApplicationName
            // below, because FindResource throws when the key is missing.
            ResourceDictionary commonResourceDic = (ResourceDictionary)ResourceLoader.LoadResource("Common.resources.dll", "CommonResources.baml");
            if (commonResourceDic != null)
            {
                //Common.baml の差し替え（日本語が読まれないようにする)
                this.Resources.MergedDictionaries.Add(commonResourceDic);
            }
            else
            {
                this.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/Common;component/CommonResources.xaml") });
            }

            // メッセージのタイトル設定
            MsgBoxEx.Caption = (string)this.FindResource("Other_ApplicationName");

            // 20140415-1 Mod for exclusive start control --------------------start-------
            if (exclusiveStartControl.Start())
            // 20140415-1 Mod for exclusive start control ---------------------end--------
            {
                // Reached only when the exclusive start lock was obtained; the registry launch
                // mode selects version display, the message debug page or the normal camera
                // connection.
                switch (LaunchModeOnRegistry.GetLaunchMode())
                {
                    case LaunchModeOnRegistry.LaunchMode.Version:
                        Version ver = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                        MsgBoxEx.Show(ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString() + "." + ver.Revision.ToString(), System.Windows.MessageBoxButton.OK, MessageBoxImage.None);
                        ApplicationDisabled();
                        break;
                    case LaunchModeOnRegistry.LaunchMode.Debug:
                        if (MainWindow != null)
                        {
                            string[] messageCodes, messages;
                            // Fetches parallel arrays of codes and texts so the debug page can
                            // trigger each message through ViewRestrictMessageBox.ShowMessage.
                            ViewRestrictMessageBox.GetMessageList(out messageCodes, out messages);
                            MessageDebugPage mdp = new MessageDebugPage(MsgBoxEx, messageCodes, messages);
                            mdp.ShowMessage += new MessageDebugPage.ShowMessageDelegate(ViewRestrictMessageBox.ShowMessage);
                            ((NavigationWindow)MainWindow).NavigationService.Navigate(mdp);
                        }
                        break;
                    default:
                        // 起動した時点でカメラ情報を持っていないのでインスタンス化する
                        ConnectionData connData = new ConnectionData();
                        #region ホスト名の取得に失敗した場合の動作
                        // Without a host name no manager is created, so later CloseCameraServer
                        // calls find both managers null.
                        if ((string.IsNullOrEmpty(connData.HostName)))
                        {
                            this.ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_CouldNotConnect);
                            return;
                        }
                        #endregion
                        // Both managers are built from the same ConnectionData instance.
                        this.AdminSetMan = new AdminSetManager(connData);
                        this.WVHttpMan = new WVHttpManager(connData);
                        if (MainWindow != null)
                        {
                            MainPage page = new MainPage();
                            page.Control_CommonControl_Camera.CamType = connData.CamType;
                            // CameraType is set only on this path; Version and Debug modes leave
                            // it at its default.
                            this.CameraType = connData.CamType;
                            string wTitle = MsgBoxEx.Caption;
                            // For example, caption "Tool" and host "cam1" give the title "Tool -
                            // cam1".
                            wTitle += " - " + connData.HostNameForWindowTitle;
                            page.WindowTitle = wTitle;
                            ((NavigationWindow)MainWindow).NavigationService.Navigate(page);
                        }
                        else
                        {
                            // With a null MainWindow the managers are still created, but disabling
                            // the application closes them again.
                            this.ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Other, "MainWindow is null.");
                        }
                        break;
                }
            }
            else
            {
                // 20140415-1 Mod for exclusive start control --------------------start-------
                ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_ConflictInSamePC);
                // 20140415-1 Mod for exclusive start control ----------------------end-------
            }
        }

        /// <summary>
        /// このメソッドはアプリケーションを終了した際に実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // 表示画像サイズを保存
            ImageSizeForVBAdminTools.SetDisplayImageSize(this.DisplayImageSize);

            // 電源状態検知を停止する
            this.powerModeChangedEventWatcher.Stop();

            // 通信関係を終了する
            this.CloseCameraServer();

            // 設定を保存せずにViewRestrictを終了したことを知らせる
            if (!IsSavedSetting)
            {
                // The warning is shown after the connections are closed and before
                // exclusiveStartControl.End runs.
                ViewRestrictMessageBox.ShowMessage(MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_CloseWithoutSaving);
            }

            // 20140415-1 Added for exclusive start control --------------------start-------
            exclusiveStartControl.End();
            // 20140415-1 Added for exclusive start control ----------------------end-------
        }

        /// <summary>
        /// 電源状態変更検知Eventの委譲
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
        {
            // EventType is read from the WMI event object; values other than 4 and 7 fall through
            // the switch with no action.
            int EventType = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);

            switch (EventType)
            {
                // サスペンド
                case 4:
                    // On suspend (4) only the connections are closed; the window stays enabled
                    // until resume.
                    this.CloseCameraServer();
                    break;
                // サスペンドからの復帰時は再起動を促す
                case 7:
                    // On resume (7) the application is disabled and the user is asked to restart;
                    // the call is marshalled to the dispatcher when it is raised on a background
                    // thread.
                    ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart);
                    break;
            }
        }

        /// <summary>
        /// カメラサーバーとの接続を切断する
        /// </summary>
        private void CloseCameraServer()
        {
            // サーバー切断中にする
            this.IsDisconnecting = true;

            // IsDisconnecting is set before any teardown and is not reset here. AdminSetMan is
            // closed but not nulled, so it is closed again on every later call.
            if (this.AdminSetMan != null)
            {
                // 途中経過が5xxなどであったら、サーバーの設定初期化を中止する
                this.AdminSetMan.Close(true);
            }
            // WVHttpMan is nulled afterwards, so the repeated calls from disable, suspend and exit
            // tear it down only once.
            if (this.WVHttpMan != null)
            {
                // Eventをすべて解除する
                this.WVHttpMan.StopGetCameraInformationStream();
                // Both streams are stopped before the server connection itself is closed.
                this.WVHttpMan.StopReceiveVideoStream();
                // カメラサーバーと切断する
                this.WVHttpMan.CloseCameraServer();
                // WVHTTPのインスタンスを破棄する
                this.WVHttpMan = null;
            }
        }

        /// <summary>
        /// 致命的な例外発生時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Exception types map to message codes: WebException to Error_Connection,
            // OutOfMemoryException to Error_OutOfMemory, and anything else to Error_Other with the
            // full exception text.
            if (e.Exception is System.Net.WebException)
            {
                ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Connection);
            }
            else if (e.Exception is OutOfMemoryException)
            {
                ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                // 不明なエラーは詳細情報とともにメッセージを表示する
                ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }
            // Marking the exception handled keeps WPF from terminating the process; the
            // application is left disabled, and for Error_Other or Error_OutOfMemory its window is
            // asked to close.
            e.Handled = true;
        }

        #region アプリケーション共通処理
        /// <summary>
        /// 指定したメッセージを表示して、操作を無効化する。
        /// （引数で指定した状態に関わらず、強制的に無効化が行われる）
        /// </summary>
        /// <param name="msgCode">メッセージコード</param>
        public void ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode msgCode)
        {
            // A null errorInfo selects the plain message without detail text.
            ShowMessageAndDisabled(msgCode, null);
        }

        /// <summary>
        /// 指定したメッセージを表示して、操作を無効化する。
        /// （引数で指定した状態に関わらず、強制的に無効化が行われる）
        /// </summary>
        /// <param name="msgCode"></param>
        public void ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode msgCode, string errorInfo)
        {
            // Marshals to the UI thread only when called from a background thread while the
            // dispatcher is alive; a foreground non-UI thread runs the body directly.
            if (this.Dispatcher.Thread.IsAlive && Thread.CurrentThread != this.Dispatcher.Thread && Thread.CurrentThread.IsBackground)
            {
                // Invoke is synchronous, so the calling thread waits until the nested call returns
                // on the UI thread.
                this.Dispatcher.Invoke(new Action(() => this.ShowMessageAndDisabled(msgCode, errorInfo)));
            }
            else
            {
                if (!this.isShowMessage)
                {
                    // 重複タスクを防いで、エラーの連鎖防止を狙う
                    this.isShowMessage = true;
                    // The window is disabled and the connections are closed before the message is
                    // shown, so no further camera traffic can raise more errors while it is open.
                    this.ApplicationDisabled();
                    if (this.MsgBoxEx != null)
                    {
                        if (errorInfo == null)
                        {
                            ViewRestrictMessageBox.ShowMessage(this.MsgBoxEx, msgCode);
                        }
                        else
                        {
                            ViewRestrictMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                        }
                        this.MsgBoxEx.HideAll();
                    }
                    // リサイズは再起動が必須、リソースの解放に失敗しているとエラーを多発するので、ウィンドウを閉じる
                    if (msgCode == ViewRestrictMessageBox.MessageCode.Error_Other ||
                        msgCode == ViewRestrictMessageBox.MessageCode.Error_OutOfMemory)
                    {
                        if (MainWindow != null)
                        {
                            WindowInteropHelper wi = new WindowInteropHelper(this.MainWindow);
                            // GetAncestor with GA_ROOT finds the top-level window. Posting
                            // WM_CLOSE to it is asynchronous, so the close happens after this
                            // handler returns.
                            IntPtr ParentWindowHandle = GetAncestor(wi.Handle, 2);//2:GA_ROOT(The root window by owner relationship.)
                            PostMessage(ParentWindowHandle, 0x0010, IntPtr.Zero, IntPtr.Zero);//0x0010:WM_CLOSE
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 操作を無効化する。
        /// </summary>
        public void ApplicationDisabled()
        {
            // Unlike ShowMessageAndDisabled, this marshals from any non-UI thread, whether it is a
            // background thread or not.
            if (this.Dispatcher.Thread.IsAlive && Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new Action(this.ApplicationDisabled));
            }
            else
            {
                // 電源変化に対する再起動指示を止める
                if (this.powerModeChangedEventWatcher != null)
                {
                    // Stopping the watcher keeps a later resume event from raising the restart
                    // warning on an application that is already disabled.
                    this.powerModeChangedEventWatcher.Stop();
                }
                if (MainWindow != null)
                {
                    MainWindow.IsEnabled = false;
                    // IsVisualizedImage is turned off only when MainPage is the current content.
                    if (MainWindow.Content is MainPage)
                    {
                        ((MainPage)MainWindow.Content).Control_CommonControl_Video.IsVisualizedImage = false;
                    }
                }
                // Runs last, so the UI is already disabled when the connections go away.
                this.CloseCameraServer();
            }
        }
        #endregion

        private bool OnRemoteCertificateValidationCallback(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A null certificate gives a null hash, which never matches, so such a certificate
            // always leads to the prompt unless there are no policy errors.
            string certificateHash = (certificate != null) ? certificate.GetCertHashString() : null;
            // Accepts at once when validation reported no errors, or when the user earlier
            // answered Yes for a certificate with this exact hash, compared case-insensitively.
            if (sslPolicyErrors == SslPolicyErrors.None || (this.isSSLChecked && certificateHash != null && string.Equals(this.acceptedCertificateHash, certificateHash, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // The user's answer replaces both fields: Yes remembers this hash and No clears it, so
            // a different or rejected certificate prompts again.
            this.isSSLChecked = (MessageBoxResult.Yes == ViewRestrictMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Error_ConnectionDestinationNotSafe));
            this.acceptedCertificateHash = this.isSSLChecked ? certificateHash : null;
            return this.isSSLChecked;
        }

        /// <summary>
        /// 表示画像のサイズを変更する。
        /// </summary>
        /// <param name="width">表示する画像の幅</param>
        /// <param name="height">表示する画像の高さ</param>
        public void ChangeDisplayImageSize(int width, int height)
        {
            // The new size is only stored here; Application_Exit persists it through
            // SetDisplayImageSize.
            this.displayImageSize = new Size(width, height);
        }
    }
}
