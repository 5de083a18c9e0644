/*
 * Hosts the WPF application object. Its constructor sets the UI culture, starts a WMI power-event
 * watcher and installs an HTTPS certificate callback. On startup it then takes one of four paths:
 * it refuses a second instance, shows a message debug page, shows the deployment version, or
 * builds the AdminSet and WVHttp managers from the command-line connection data and navigates to
 * the main page. Closing the app goes through ShowMessageAndShutdown, which moves
 * background-thread callers onto the dispatcher thread, shows at most one message per run and then
 * posts WM_CLOSE to the root window. CloseCameraServer is shared by suspend handling and exit, and
 * the display image size is loaded from the registry at construction and written back at exit.
 */
namespace Selnevel.AdminTool.Preset
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Selnevel.Common;
    using System.Threading;
    using System.Windows.Threading;
    using System.Globalization;
    using System.Management;
    using System.Net;
    using Selnevel.Common.NetWork;
    using Selnevel.Common.NetWork.AdminSet;
    using Selnevel.Common.NetWork.WVHttp;
    using Selnevel.Common.Tools;
    using System.Windows.Interop;
    using Selnevel.Common.Control;
    using System.Runtime.InteropServices;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Deployment.Application;
    using System.Collections.Specialized;
    using System.Web;

    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>GetAncestor: ルートウィンドウを取得する</summary>
        private const int GaRoot = 2;

        /// <summary>WM_CLOSE</summary>
        private const int WmClose = 0x0010;

        /// <summary>
        /// メッセージ表示
        /// </summary>
        private bool isShowMessage = false;

        /// <summary>
        /// SSLチェック
        /// </summary>
        private bool isSSLChecked = false;
        /// <summary>
        /// ユーザーが受け入れた証明書のハッシュ
        /// </summary>
        private string acceptedCertificateHash = null;
        /// <summary>
        /// バージョン情報
        /// </summary>
        private bool isShowVersion = false;
        /// <summary>
        /// メッセージ表示のデリゲート
        /// </summary>
        /// <param name="msgCode">メッセージコード</param>
        private delegate void ShowMessageAndShutdownDelegate(PresetMessageBox.MessageCode msgCode);

        /// <summary>拡張 メッセージボックス</summary>
        public MessageBoxEx MsgBoxEx { get; set; }

        /// <summary>AdminSet操作Manager</summary>
        public AdminSetManager AdminSetMan { get; set; }

        /// <summary>WVHTTP操作Manager</summary>
        public WVHttpManager WVHttpMan { get; set; }

        /// <summary>排他起動</summary>
        private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();

        /// <summary>[表示状態]ページの表示イメージサイズ</summary>
        private Size displayImageSize = new Size();

        /// <summary>WMI PowerModeChangedEvent</summary>
        private ManagementEventWatcher powerModeChangedEventWatcher;

        /// <summary>設定保存済</summary>
        public bool IsSavedSetting { get; set; }

        /// <summary>カメラとの接続解除中</summary>
        public bool IsDisconnecting = false;

        /// <summary>
        /// 祖先ウィンドウを取得する
        /// </summary>
        [DllImport("user32", EntryPoint = "GetAncestor", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        /// <summary>
        /// ウィンドウへメッセージを送る
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// [表示状態]ページの表示イメージサイズ
        /// </summary>
        public Size DisplayImageSize
        {
            // The size is read from the registry in the constructor and is only replaced by
            // ChangeDisplayImageSize; Application_Exit writes whatever value is held here back to
            // the registry.
            get
            {
                return this.displayImageSize;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {
            // On a runtime older than major version 4, the C runtime DLL is loaded before anything
            // else in the constructor runs.
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }

            bool isFindCultureInfo = false;
            try
            {
                // The culture and the version flag come only from a network-deployed activation
                // URI; for any other start this block is skipped and the registry language is
                // used.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    string query = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    NameValueCollection nvc = HttpUtility.ParseQueryString(query);
                    // Example: an activation query of ?lang=ja-JP&version=1 sets the UI culture to
                    // ja-JP, and the version check below also sets isShowVersion.
                    string culture = nvc.Get("lang");
                    if (!string.IsNullOrEmpty(culture))
                    {
                        // An invalid lang value makes CreateSpecificCulture throw, and the empty
                        // catch then leaves isFindCultureInfo false. Because the version check
                        // comes after this line, it is skipped as well in that case.
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(culture);
                        isFindCultureInfo = true;
                    }
                    // isShowVersion can only become true here, when the app is network deployed,
                    // which is what lets Application_Startup read
                    // ApplicationDeployment.CurrentDeployment without a further check.
                    isShowVersion = null != nvc.Get("version");
                }
            }
            catch
            {
                // クエリから言語情報を取得できない場合は、レジストリの言語情報を使用する
            }
            if (!isFindCultureInfo)
            {
                // レジストリから言語情報を取得する
                var languageData = LanguageModeOnRegistry.GetLanguageData();
                // An empty or missing registry value leaves the thread's existing UI culture
                // unchanged.
                if (!string.IsNullOrEmpty(languageData))
                {
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(languageData);
                }
            }

            // メッセージボックスクラス
            MsgBoxEx = new MessageBoxEx();

            // WMI PowerModeChangedEvent を受信するための設定
            WqlEventQuery query2 = new WqlEventQuery("Win32_PowerManagementEvent");
            // The watcher raises EventArrived on its own thread rather than the dispatcher thread,
            // so SystemEvents_PowerModeChanged relies on ShowMessageAndShutdown to move the
            // shutdown back to the dispatcher.
            powerModeChangedEventWatcher = new ManagementEventWatcher(query2);
            powerModeChangedEventWatcher.EventArrived += new EventArrivedEventHandler(this.SystemEvents_PowerModeChanged);
            // The watcher is started here and stopped in Application_Exit, so it runs for the
            // whole life of the application.
            powerModeChangedEventWatcher.Start();
            
            // HTTPの多重接続数を変更する
            ServicePointManager.DefaultConnectionLimit = 16;
            
            // 証明書の確認
            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;
            
            // 設定保存済をデフォルト「保存済み」にしておく
            this.IsSavedSetting = true;
            
            //[表示状態]ページの表示イメージサイズを取得する
            this.displayImageSize = DisplayStatusForVBAdminToolsOnRegistry.GetDisplayImageSize();
        }

        /// <summary>
        /// 起動時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生パラメータ</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            WindowLayout.SetWindowOption();

            // ファイルから起動されたかを記録する（証明書はユーザーが受け入れたものだけを信頼する）
            var navigateUri = BrowserInteropHelper.Source;
            if (null != navigateUri)
            {
                // isSSLChecked starts as true only when the page was loaded from a file.
                // OnRemoteCertificateValidationCallback still prompts on the first certificate
                // error, because acceptedCertificateHash is still null at that point.
                this.isSSLChecked = navigateUri.IsFile;
            }

            // メッセージ用キャプション設定
            this.MsgBoxEx.Caption = (string)FindResource("Other_ApplicationName");

            // When Start returns false, another instance holds the exclusive start, and the
            // conflict warning ends this run.
            if (exclusiveStartControl.Start() == true)
            {
                // ConnectionDataクラスを使用して、コマンドライン引数をチェックする
                ConnectionData conData = new ConnectionData();

                // The VBHttp camera type opens a page listing every message code and text instead
                // of connecting, and each display request from that page is routed to
                // PresetMessageBox.ShowMessage.
                if (conData.CamType == ConnectionData.CameraType.VBHttp)
                {
                    if (null != this.MainWindow)
                    {
                        // 文字列リストを取得
                        string[] code;
                        string[] msg;
                        PresetMessageBox.GetMessageList(out code, out msg);
                        // デバック用文字列確認画面
                        var page = new MessageDebugPage(this.MsgBoxEx, code, msg);
                        page.ShowMessage += new MessageDebugPage.ShowMessageDelegate(PresetMessageBox.ShowMessage);
                        ((NavigationWindow)this.MainWindow).NavigationService.Navigate(page);
                    }
                }
                else
                {
                    //バージョン情報
                    if (this.isShowVersion)
                    {
                        Version version = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                        this.MsgBoxEx.Show(version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision, MessageBoxButton.OK, MessageBoxImage.None);
                        this.ApplicationShutdown();
                    }
                    else
                    {
                        //ConnectionDataクラスのコンストラクタが正常に終了した場合、ホスト名が存在しない場合は、画面表示せずに終了する
                        if (string.IsNullOrEmpty(conData.HostName))
                        {
                            // An empty host name leaves nothing to connect to, so the warning is
                            // shown and the app closes before either manager is created.
                            this.ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_CouldNotConnect);
                        }
                        else
                        {
                            //AdminSetManager管理クラスを初期化、保存しておく
                            this.AdminSetMan = new AdminSetManager(conData);

                            //WVHttpManager管理クラスを初期化、保存しておく
                            this.WVHttpMan = new WVHttpManager(conData);

                            // Both managers are created even without a MainWindow, but the main
                            // page is only navigated to when one exists.
                            if (null != this.MainWindow)
                            {
                                MainPage mainPage = new MainPage();
                                var windowTitle = this.MsgBoxEx.Caption;
                                // Example: a caption C and the host text H give the window title
                                // "C - H".
                                windowTitle = windowTitle + " - " + conData.HostNameForWindowTitle;
                                mainPage.WindowTitle = windowTitle;
                                // Preset Toolの起動
                                ((NavigationWindow)this.MainWindow).NavigationService.Navigate(mainPage);
                            }
                        }
                    }
                }
            }
            else
            {
                // すでに実行中のアプリケーションがある場合は、エラーメッセージを出して終了する
                this.ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_ConflictInSamePC);
            }
        }

        /// <summary>
        /// アプリケーション終了時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生パラメータ</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // [表示状態]ページの表示イメージサイズをレジストリDisplayStatusForVBAdminTools保存しておく
            DisplayStatusForVBAdminToolsOnRegistry.SetDisplayImageSize(this.DisplayImageSize);

            // WMI PowerModeChangedEventの受信を終了する
            powerModeChangedEventWatcher.Stop();

            // CameraServerを終了させる
            this.CloseCameraServer();

            // The constructor sets IsSavedSetting to true, so this warning appears only if other
            // code has cleared it. It is shown after the camera connections have already been
            // closed.
            if (this.IsSavedSetting == false)
            {
                PresetMessageBox.ShowMessage(this.MsgBoxEx, PresetMessageBox.MessageCode.Warning_CloseWithoutSaving);
            }

            //排他起動終了
            exclusiveStartControl.End();
        }

        /// <summary>
        /// WMI PowerModeChangedEventを受信した場合
        /// </summary>
        /// <param name="sender">ManagementEventWatcher</param>
        /// <param name="e">EventArrivedEventArgs</param>
        private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
        {
            // e.EvnetType => PowerEventsのうち、ハンドルすべきイベント
            switch (Convert.ToInt32(e.NewEvent.Properties["EventType"].Value))
            {
                // サスペンドに移行する場合
                case 4:
                    // CameraServerを終了する
                    this.CloseCameraServer();
                    break;

                // サスペンドから復帰した場合
                case 7:
                    // Resuming from suspend always ends the app, since the camera connections
                    // closed in case 4 are not reopened; any other event type falls through the
                    // switch with no action.
                    this.ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_UrgedRestart);
                    break;
            }
        }

        /// <summary>
        /// CameraServerを終了する
        /// </summary>
        private void CloseCameraServer()
        {
            // The flag is raised before any connection is closed and is never reset here, so once
            // set it stays true for the rest of the run.
            this.IsDisconnecting = true;
            if (this.AdminSetMan != null)
            {
                // AdminSetMan stays assigned after Close(true), so a later call, such as the one
                // in Application_Exit after a suspend, calls Close(true) on it again.
                this.AdminSetMan.Close(true);
            }
            if (this.WVHttpMan != null)
            {
                // The information stream is stopped before the camera server is closed, and the
                // field is then cleared so that repeated calls skip this block.
                this.WVHttpMan.StopGetCameraInformationStream();
                this.WVHttpMan.CloseCameraServer();
                this.WVHttpMan = null;
            }
        }

        /// <summary>
        /// ハンドルされていない例外が発生した場合
        /// </summary>
        /// <param name="sender">発生オブジェクト</param>
        /// <param name="e">発生イベントパラメータ</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The checks use is, so subclasses of WebException or OutOfMemoryException take the
            // matching branch. Anything else passes its full ToString text, including the stack
            // trace, as error information.
            if (e.Exception is WebException)
            {
                this.ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_Connection);
            }
            else if (e.Exception is OutOfMemoryException)
            {
                this.ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                this.ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }
            // Marking the exception handled keeps the dispatcher from ending the process itself,
            // leaving ShowMessageAndShutdown to close the window.
            e.Handled = true;
        }

        /// <summary>
        /// メッセージを表示し、シャットダウンする
        /// </summary>
        /// <param name="msgCode">メッセージコード</param>
        public void ShowMessageAndShutdown(PresetMessageBox.MessageCode msgCode)
        {
            // Passing null selects the plain message path below, without error information.
            this.ShowMessageAndShutdown(msgCode, null);
        }

        /// <summary>
        /// エラー情報付きメッセージを表示し、シャットダウンする
        /// </summary>
        /// <param name="msgCode">メッセージコード</param>
        /// <param name="errorInfo">エラー情報</param>
        public void ShowMessageAndShutdown(PresetMessageBox.MessageCode msgCode, string errorInfo)
        {
            // 別スレッドからの呼び出しの場合は、メインスレッドへコールバックしてもらう
            // バックグラウンドスレッドを終了しても、アプリケーションが終了しない場合がある（デバッガ起動時、メモリ不足時）ため、
            //    バックグラウンドスレッドを終了させるためにメインスレッドで呼び出してもらう
            if (this.Dispatcher.Thread.IsAlive && !Object.ReferenceEquals(Thread.CurrentThread, this.Dispatcher.Thread) && Thread.CurrentThread.IsBackground)
            {
                // Invoke is synchronous, so the background caller waits until the message has been
                // dismissed on the dispatcher thread. A foreground thread that is not the
                // dispatcher thread does not match this test and continues on its own thread.
                this.Dispatcher.Invoke(new Action(() => this.ShowMessageAndShutdown(msgCode, errorInfo)));
                return;
            }

            //今回1度のみ、メッセージを表示する
            if (!this.isShowMessage)
            {
                // The flag is set before the message box opens and is never cleared. Any later
                // call, including one that arrives while this box is still open, therefore shows
                // nothing and does not post another close.
                this.isShowMessage = true;
                
                if (null != this.MainWindow)
                {
                    // RadioButton で処理が止まるように、操作不可にする
                    this.MainWindow.IsEnabled = false;
                }

                // メッセージの表示
                if (errorInfo == null)
                {
                    PresetMessageBox.ShowMessage(this.MsgBoxEx, msgCode);
                }
                else
                {
                    PresetMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                }

                // すべてのMessageBoxを消去する
                this.MsgBoxEx.HideAll();

                // アプリケーションの終了
                this.ApplicationShutdown();
            }
        }

        /// <summary>
        /// アプリケーションのシャットダウン
        /// </summary>
        public void ApplicationShutdown()
        {
            // With no MainWindow nothing is posted, so the application keeps running.
            if (this.MainWindow != null)
            {
                // スレッド終了後、メインスレッドが終了していないため、メインウィンドウを閉じる
                var windowInteropHelper = new WindowInteropHelper(this.MainWindow);
                // GetAncestor with GaRoot walks up to the top-level window that contains the main
                // window, and WM_CLOSE is posted there. PostMessage returns at once, so the close
                // happens later, when that window processes its message queue.
                var hwnd = GetAncestor(windowInteropHelper.Handle, GaRoot);
                PostMessage(hwnd, WmClose, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// 証明書の確認
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="certificate">A System.Security.Cryptography.X509Certificates.X509Certificate object that represents the server certificate used to authenticate the remote party.</param>
        /// <param name="chain">A System.Security.Cryptography.X509Certificates.X509Chain object that represents the chain of certificate authorities associated with the remote certificate.</param>
        /// <param name="sslPolicyErrors">A System.Net.Security.SslPolicyErrors value that represents the errors associated with the remote certificate.</param>
        /// <returns>Whether the server certificate has no policy errors or has been accepted.</returns>
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate with no policy errors is accepted without touching the stored flag or
            // hash.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            string certificateHash = (certificate != null) ? certificate.GetCertHashString() : null;
            // The user is asked unless a certificate has already been accepted and this one's hash
            // matches it. The comparison ignores letter case, and a null certificate always
            // prompts.
            if (this.isSSLChecked == false || certificateHash == null || !string.Equals(this.acceptedCertificateHash, certificateHash, StringComparison.OrdinalIgnoreCase))
            {
                if (PresetMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Error_ConnectionDestinationNotSafe) == MessageBoxResult.Yes)
                {
                    // Accepting stores this certificate's hash, so later errors from the same
                    // certificate return true without a prompt, while a different certificate
                    // prompts again.
                    this.isSSLChecked = true;
                    this.acceptedCertificateHash = certificateHash;
                }
                else
                {
                    // Declining only clears the flag and keeps the previously accepted hash, but
                    // with the flag false the next error prompts again.
                    this.isSSLChecked = false;
                }
            }
            // The result is the flag after any prompt, so it is true only when this certificate
            // matches the accepted one or the user has just agreed.
            return this.isSSLChecked;
        }

        /// <summary>
        /// [表示状態]ページの表示イメージサイズを変更する
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void ChangeDisplayImageSize(int width, int height)
        {
            // The new size is only held in memory until Application_Exit writes it to the
            // registry.
            this.displayImageSize = new Size(width, height);
        }
    }
}
