/*
 * Hosts a camera panorama tool: the constructor picks the UI language from the launch URL or the
 * registry, watches Windows power events and installs a certificate check for HTTPS. Startup
 * allows one instance only, reads the connection settings, builds the two camera-server managers
 * and opens the main page. Exit restores the saved camera settings before it closes those
 * managers. Every fatal path, whether an unhandled exception, a power resume or a failed startup
 * check, goes through ShowMessageAndShutdown. That method shows one message and then posts a close
 * to the top-level window.
 */
using System;
using System.Collections.Specialized;
using System.Deployment.Application;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Navigation;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Panorama
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set by the first ShowMessageAndShutdown call so that later failures neither show a
        /// second dialog nor post another close.
        /// </summary>
        private bool isShowMessage;
        /// <summary>
        /// Starts true when the app was launched from a local file. It then becomes the user's
        /// answer to the certificate prompt, and a remembered certificate passes only while this is
        /// true.
        /// </summary>
        private bool isSSLChecked;
        /// <summary>
        /// ユーザーが受け入れた証明書のハッシュ
        /// </summary>
        private string acceptedCertificateHash;
        /// <summary>
        /// Camera settings captured by SetCamerSettingsToApp; they are sent to the camera at exit
        /// so that the camera returns to that state.
        /// </summary>
        private ControlCameraParameter CtrlCameraParam;

        /// <summary>
        /// バージョン表示フラグ
        /// </summary>
        private bool isShowVersion;
        /// <summary>
        /// 多重起動制御クラス
        /// </summary>
        private readonly ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();
        /// <summary>
        /// Raises SystemEvents_PowerModeChanged on each Win32_PowerManagementEvent; it is started
        /// in the constructor and stopped at exit.
        /// </summary>
        private ManagementEventWatcher powerModeChangedEventWatcher;

        /// <summary>
        /// アプリケーションを初期化します。
        /// </summary>
        public App()
        {
            #region .NET Framework 4以前の場合、C RuntimeのDLLをロードしておく
            // Runs first in the constructor, before any other initialisation, on runtimes older
            // than CLR 4.
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }
            #endregion

            #region URLのパラメーターから言語設定を取得する
            // Stays false unless the URL supplied a non-empty "lang", so the registry is read only
            // as a fallback.
            bool tempIsURLParameterSetting = false;    //URLパラメータからの言語設定取得可・不可判定用
            try
            {
                // Only a network-deployed launch has an activation URL; for other launches both
                // the language and the version flag are left at their defaults.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    string urlQuery = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    NameValueCollection paramsList = HttpUtility.ParseQueryString(urlQuery);
                    string lang = paramsList.Get("lang");
                    if (!string.IsNullOrEmpty(lang))
                    {
                        // A culture name that CreateSpecificCulture rejects throws, and the catch
                        // below swallows it, so the flag stays false and the registry value is
                        // tried.
                        System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(lang);
                        tempIsURLParameterSetting = true;
                    }

                    // Only the presence of "version" counts, so "?version" and "?version=0" both
                    // turn the flag on.
                    isShowVersion = paramsList.Get("version") != null;
                }
            }
            catch
            {
                //何もしない
            }
            #endregion

            #region レジストリから言語設定を取得する
            if (!tempIsURLParameterSetting)
            {
                string lang = LanguageModeOnRegistry.GetLanguageData();
                if (!string.IsNullOrEmpty(lang))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(lang);
                }
            }
            #endregion

            #region MessageBoxEx(ダイアログ生成処理)の生成
            // Created here rather than in Startup because the certificate callback and the error
            // handlers may need a dialog before or during Startup.
            MsgBoxEx = new MessageBoxEx();
            #endregion

            WqlEventQuery powerEventQuery = new WqlEventQuery("Win32_PowerManagementEvent");
            powerModeChangedEventWatcher = new ManagementEventWatcher(powerEventQuery);
            powerModeChangedEventWatcher.EventArrived += SystemEvents_PowerModeChanged;
            powerModeChangedEventWatcher.Start();
            // Raises the per-endpoint HTTP connection limit to 16, so that camera streams and
            // control requests to the same host can run concurrently.
            System.Net.ServicePointManager.DefaultConnectionLimit = 16;
            // Applies to every HTTPS request in the process; see
            // OnRemoteCertificateValidationCallback.
            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;
            IsShowRecommendRegisterPanoramaMsg = false;
        }

        #region "Member"
        /// <summary>
        /// クライアントから接続先となる設定情報
        /// </summary>
        public ConnectionData ConnectData { get; set; }
        /// <summary>
        /// カメラサーバー操作を管理する
        /// </summary>
        public AdminSetManager AdminSetMan { get; set; }
        /// <summary>
        /// カメラサーバーからウィザード画面情報を取得する
        /// </summary>
        public WVHttpManager WVHttpMan { get; set; }
        /// <summary>
        /// メッセージ・ダイアログ生成処理
        /// </summary>
        public MessageBoxEx MsgBoxEx { get; set; }
        /// <summary>
        /// 推奨の登録方法でパノラマ画面登録を促すメッセージの表示有無
        /// </summary>
        public bool IsShowRecommendRegisterPanoramaMsg { get; set; }
        /// <summary>
        /// 露出モード
        /// </summary>
        public PanoramaTake.PanoramaTakeParameter ExposureMode { get; set; }
        /// <summary>
        /// ホワイトバランスモード
        /// </summary>
        public PanoramaTake.PanoramaTakeParameter WhitebalanceMode { get; set; }
        /// <summary>
        /// フォーカスモード
        /// </summary>
        public PanoramaTake.PanoramaTakeParameter FocusMode { get; set; }
        #endregion

        #region アプリケーションイベント処置

        /// <summary>
        /// Application_Startupを定義します。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">StartupEventArgsが格納されています。</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //ウィンドウサイズ設定
            WindowLayout.SetWindowOption();

            // Source is null when the app is not hosted in a browser; the initial value of
            // isSSLChecked is then left at false.
            if (BrowserInteropHelper.Source != null)
            {
                this.isSSLChecked = BrowserInteropHelper.Source.IsFile;
            }

            #region MessageBoxEx(ダイアログ)の共通設定

            // Also used as the window-title prefix further down.
            MsgBoxEx.Caption = (string)FindResource("Other_ApplicationName");

            #endregion //MessageBoxEx(ダイアログ)の共通設定

            //多重起動制御
            if (exclusiveStartControl.Start())
            {
                // 接続情報の取得
                ConnectData = new ConnectionData();

                // This camera type shows only the message debug page. The return skips the
                // creation of AdminSetMan and WVHttpMan, so they stay null, and the null checks at
                // exit allow for that.
                if (ConnectData.CamType == ConnectionData.CameraType.Network_Camera)
                {
                    if (MainWindow != null)
                    {
                        string[] messageArray;
                        string[] captionArray;
                        PanoramaMessageBox.GetMessageList(out messageArray, out captionArray);
                        MessageDebugPage page = new MessageDebugPage(this.MsgBoxEx, messageArray, captionArray);
                        page.ShowMessage += PanoramaMessageBox.ShowMessage;

                        ((NavigationWindow)MainWindow).NavigationService.Navigate(page);
                    }

                    return;
                }

                #region バージョン表示フラグチェック
                // Checked only after the single-instance check and the camera-type check.
                if (isShowVersion)
                {
                    Version currentVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                    MsgBoxEx.Show(currentVersion.Major.ToString() + "." + currentVersion.Minor.ToString() + "." + currentVersion.Build.ToString() + "." + currentVersion.Revision.ToString(), MessageBoxButton.OK, MessageBoxImage.None);

                    ApplicationShutdown();
                    return;
                }
                #endregion

                #region HostName空文字チェック

                // An empty host means the launch supplied no connection target, so nothing can be
                // contacted.
                if (string.IsNullOrEmpty(ConnectData.HostName))
                {
                    //接続情報が起動時パラメーターが存在しない場合,終了する
                    ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Warning_CouldNotConnect);
                    return;
                }

                #endregion

                //カメラサーバーを操作する(管理者同梱ツールと共通)
                this.AdminSetMan = new AdminSetManager(this.ConnectData);
                // Both managers share the same ConnectionData instance.
                this.WVHttpMan = new WVHttpManager(this.ConnectData);

                if (this.MainWindow != null)
                {
                    MainPage mainPage = new MainPage();

                    string winTitle = MsgBoxEx.Caption;
                    // For example, a caption "Panorama" and a host "cam01" give the title
                    // "Panorama - cam01".
                    winTitle += " - " + ConnectData.HostNameForWindowTitle;
                    mainPage.WindowTitle = winTitle;

                    (this.MainWindow as NavigationWindow).NavigationService.Navigate(mainPage);
                }
            }
            else
            {
                // The single-instance check failed because another instance is already running on
                // this PC.
                ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Warning_ConflictInSamePC);
            }
        }

        /// <summary>
        /// Application_Exitを定義します。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">ExitEventArgsが格納されています。</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Stopped first, so that a power event during teardown cannot start a second close or
            // shutdown.
            powerModeChangedEventWatcher.Stop();

            #region アプリ終了前に撮影モードを2ペイン(REMOTEタブ)モードに戻す
            // Must run before CloseCameraServer, because it sends the settings through WVHttpMan
            // while the connection is still open.
            ChangeCameraSettings();
            #endregion

            #region カメラサーバー開放
            CloseCameraServer();
            #endregion

            #region 推奨の登録方法でパノラマ画面登録を促すメッセージ
            // This flag is set elsewhere; the constructor clears it.
            if (this.IsShowRecommendRegisterPanoramaMsg)
            {
                //推奨の登録方法でパノラマ画面登録を促すメッセージ
                PanoramaMessageBox.ShowMessage(this.MsgBoxEx, PanoramaMessageBox.MessageCode.Warning_CloseWithoutSaving);
            }
            #endregion

            //多重起動制御
            exclusiveStartControl.End();
        }

        /// <summary>
        /// Handles the power events received from the WMI watcher set up in the constructor.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
        {
            // EventType arrives as a WMI property value and is converted to int before the switch.
            switch (Convert.ToInt32(e.NewEvent.Properties["EventType"].Value))
            {
                case 0x4:  //Suspend
                    // Releases the camera servers before the PC sleeps; the app itself keeps
                    // running.
                    CloseCameraServer();
                    break;
                case 0x7:  //ResumeAutomatic
                    // After resume, the released sessions are not reopened, so the user is asked
                    // to restart and the app shuts down.
                    ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Warning_UrgedRestart);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// カメラサーバーを開放する
        /// </summary>
        private void CloseCameraServer()
        {
            // Each manager is checked for null because Startup can return before creating them.
            if (this.AdminSetMan != null)
            {
                this.AdminSetMan.Close(true);//カメラサーバを起動とは別のスレッドで開放
            }
            if (this.WVHttpMan != null)
            {
                // The information stream is stopped before the server connection is closed.
                this.WVHttpMan.StopGetCameraInformationStream();
                this.WVHttpMan.CloseCameraServer();//カメラサーバを起動とは別のスレッドで開放
            }
        }

        /// <summary>
        /// Stores the converted settings for ChangeCameraSettings; passing null clears them, so
        /// nothing is sent at exit.
        /// </summary>
        public void SetCamerSettingsToApp(CameraSetting cameraSetting)
        {
            this.CtrlCameraParam = SetControlCameraParameter(cameraSetting);
        }

        /// <summary>
        /// Translates the camera's string-valued settings into typed ControlCameraParameter fields.
        /// Strings it does not recognise leave the field at its default.
        /// </summary>
        public ControlCameraParameter SetControlCameraParameter(CameraSetting cameraSetting)
        {
            if (cameraSetting == null)
            {
                return null;
            }
            else
            {
                ControlCameraParameter ctrlCameraParam = new ControlCameraParameter();

                // Exposure is always mapped. White balance and focus are mapped only when the
                // app-level modes below are not Invalidity.
                switch (cameraSetting.exp)
                {
                    case "auto":
                        ctrlCameraParam.Exposure = ControlCameraParameter.ExposureMode.Auto;
                        break;
                    case "flickerfree":
                        ctrlCameraParam.Exposure = ControlCameraParameter.ExposureMode.FlickerFree;
                        break;
                    case "tv":
                        ctrlCameraParam.Exposure = ControlCameraParameter.ExposureMode.TV;
                        break;
                    case "manual":
                        ctrlCameraParam.Exposure = ControlCameraParameter.ExposureMode.Manual;
                        // Only the empty string skips parsing. int.Parse throws on non-numeric
                        // text, and there is no catch here.
                        if (cameraSetting.meShutter != string.Empty)
                        {
                            ctrlCameraParam.MESS = int.Parse(cameraSetting.meShutter);
                        }
                        if (cameraSetting.meIris != string.Empty)
                        {
                            ctrlCameraParam.MEIris = int.Parse(cameraSetting.meIris);
                        }
                        if (cameraSetting.meGain != string.Empty)
                        {
                            ctrlCameraParam.MEGain = int.Parse(cameraSetting.meGain);
                        }
                        break;
                    default:
                        break;
                }

                // When WhitebalanceMode is Invalidity, the white balance fields are left at their
                // defaults whatever cameraSetting.wb holds.
                if (WhitebalanceMode != PanoramaTake.PanoramaTakeParameter.Invalidity)
                {
                    string[] rgb;
                    switch (cameraSetting.wb)
                    {
                        case "auto":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Auto;
                            break;
                        case "manual":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Manual;
                            if (cameraSetting.wbValue != string.Empty)
                            {
                                // For example, "1200-900" gives an R gain of 1200 and a B gain of
                                // 900. A value without exactly one '-' gives a length other than
                                // 2, so both gains are left unset.
                                rgb = cameraSetting.wbValue.Split('-');

                                if (rgb.Length == 2)
                                {
                                    // "-900" gives an empty first part, so only the B gain is set.
                                    if (rgb[0] != string.Empty)
                                        ctrlCameraParam.WhiteBlanceRGain = int.Parse(rgb[0]);

                                    if (rgb[1] != string.Empty)
                                        ctrlCameraParam.WhiteBlanceBGain = int.Parse(rgb[1]);
                                }
                            }
                            break;
                        case "fluorescent_l":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Fluorescent_L;
                            break;
                        case "fluorescent_h":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Fluorescent_H;
                            break;
                        case "fluorescent_w":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Fluorescent_W;
                            break;
                        case "sodium":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Sodium;
                            break;
                        case "halogen":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Halogen;
                            break;
                        case "mercury":
                            ctrlCameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Mercury;
                            break;
                        default:
                            break;
                    }
                }

                // Focus is mapped only when the app-level FocusMode is not Invalidity.
                if (FocusMode != PanoramaTake.PanoramaTakeParameter.Invalidity)
                {
                    if (cameraSetting.focus == "auto")
                    {
                        ctrlCameraParam.Focus = ControlCameraParameter.FocusMode.AutoFocus;
                    }
                    else if (cameraSetting.focus == "infinity")
                    {
                        ctrlCameraParam.Focus = ControlCameraParameter.FocusMode.InfinityFocus;
                    }
                    else
                    {
                        // Any focus value other than "auto" or "infinity" is treated as manual.
                        ctrlCameraParam.Focus = ControlCameraParameter.FocusMode.ManualFocus;
                        if (cameraSetting.focusValue != string.Empty)
                        {
                            ctrlCameraParam.FocusValue = int.Parse(cameraSetting.focusValue);
                        }
                    }
                }

                // Only "on" sets Shade; any other value leaves the default from the
                // ControlCameraParameter constructor.
                if (cameraSetting.Shade == "on")
                {
                    ctrlCameraParam.Shade = ControlCameraParameter.OnOff.On;
                }

                // Pan, tilt and zoom are copied in every case, including when no exposure or white
                // balance case matched.
                ctrlCameraParam.Pan = cameraSetting.Pan;
                ctrlCameraParam.Tilt = cameraSetting.Tilt;
                ctrlCameraParam.Zoom = cameraSetting.Zoom;

                return ctrlCameraParam;
            }
        }

        /// <summary>
        /// パノラマ画面終了時に撮影モードを2ペイン(REMOTEタブ)モードに戻す
        /// </summary>
        private void ChangeCameraSettings()
        {
            // Does nothing if no settings were captured or if Startup never created WVHttpMan.
            if (this.CtrlCameraParam != null && this.WVHttpMan != null)
            {
                this.WVHttpMan.ControlCamera(true, this.CtrlCameraParam);
            }
        }
        #endregion //アプリケーションイベント処置

        #region 例外発生時イベント処置
        private delegate void ShowMessageAndShutdownDelegate(PanoramaMessageBox.MessageCode msgCode);

        /// <summary>
        /// WPFで例外が発生すると、親スレッドでこのイベントが呼ばれるので、<br />
        /// 基本的にはここで例外を補足し処理を行う。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">DispatcherUnhandledExceptionEventArgsが格納されています。</param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Web exceptions map to a connection error, out-of-memory to its own message, and
            // anything else to a generic error with the full exception text.
            if (e.Exception is System.Net.WebException)
            {
                this.ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Error_Connection);
            }
            else if (e.Exception is System.OutOfMemoryException)
            {
                this.ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                this.ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }

            // Marks the exception as handled so WPF does not terminate the process itself; the app
            // closes through the posted close instead.
            e.Handled = true;
        }

        /// <summary>
        /// メッセージを表示し、プログラムを終了させる
        /// </summary>
        /// <param name="msgCode">表示するメッセージに対応するエラーコード</param>
        public void ShowMessageAndShutdown(PanoramaMessageBox.MessageCode msgCode)
        {
            // A null errorInfo selects the plain message without error details.
            this.ShowMessageAndShutdown(msgCode, null);
        }

        public void ShowMessageAndShutdown(PanoramaMessageBox.MessageCode msgCode, string errorInfo)
        {
            // A call from a live, non-UI background thread is redirected to the UI thread. Invoke
            // is synchronous, so the caller waits until the dialog is dismissed.
            if (this.Dispatcher.Thread.IsAlive &&
                this.Dispatcher.Thread != Thread.CurrentThread &&
                Thread.CurrentThread.IsBackground)
            {
                this.Dispatcher.Invoke(new Action(() => this.ShowMessageAndShutdown(msgCode, errorInfo)));
                return;
            }

            // The first caller wins; any later calls, for example from several failing requests,
            // return without showing a dialog.
            if (this.isShowMessage == false)
            {
                this.isShowMessage = true;

                if (this.MainWindow != null)
                {
                    // Disables the window first, so that no further input reaches it while the
                    // modal message is open.
                    this.MainWindow.IsEnabled = false;
                }

                if (errorInfo == null)
                {
                    PanoramaMessageBox.ShowMessage(this.MsgBoxEx, msgCode);
                }
                else
                {
                    PanoramaMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                }

                // Closes any other dialogs managed by MsgBoxEx before the close is posted.
                this.MsgBoxEx.HideAll();

                this.ApplicationShutdown();
            }
        }

        /// <summary>
        /// アプリケーションを安全に終了する。
        /// </summary>
        public void ApplicationShutdown()
        {
            // With no MainWindow, nothing is posted and the app keeps running.
            if (this.MainWindow != null)
            {
                WindowInteropHelper WindowHelper = new WindowInteropHelper(this.MainWindow);
                // Looks up the top-level ancestor of MainWindow, so that the close goes to the
                // outermost window that contains it.
                IntPtr HWND_ROOT = GetAncestor(WindowHelper.Handle, 2); //GA_ROOT

                // PostMessage only queues the close, so this method returns before the window
                // actually closes.
                App.PostMessage(HWND_ROOT, 0x0010, IntPtr.Zero, IntPtr.Zero); //Post WM_CLOSE Message
            }
        }
        #endregion //例外発生時イベント処置

        #region Win32API
        /// <summary>
        /// GetAncestor is imported under its exact name, because ExactSpelling turns off the A/W
        /// name lookup.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        [SuppressMessage("Microsoft.Security", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "私アプリの使用だけなので問題無と判断。")]
        [SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification = "私アプリの使用だけなので問題無と判断。")]
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        #endregion

        #region SSLチェック

        /// <summary>
        /// Accepts a certificate without prompting when there are no policy errors, or when
        /// isSSLChecked is true and its hash matches the one the user accepted earlier. Otherwise
        /// the user is asked, and a Yes stores this certificate's hash.
        /// </summary>
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A null certificate gives a null hash, which can never match, so that case always
            // leads to a prompt.
            string certificateHash = (certificate != null) ? certificate.GetCertHashString() : null;
            // acceptedCertificateHash starts as null, so on the first error a prompt appears even
            // when isSSLChecked was set at startup. Example: the user answers Yes for certificate
            // A; later requests with A pass silently; certificate B prompts again.
            if (sslPolicyErrors == SslPolicyErrors.None || (this.isSSLChecked && certificateHash != null && string.Equals(this.acceptedCertificateHash, certificateHash, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
            else
            {
                // The dialog is modal and blocks the thread that made the request until the user
                // answers.
                this.isSSLChecked = MessageBoxResult.Yes == PanoramaMessageBox.ShowMessage((Current as App).MsgBoxEx, PanoramaMessageBox.MessageCode.Error_ConnectionDestinationNotSafe);
                // A No clears the stored hash and sets isSSLChecked to false, so the same
                // certificate is prompted for again on the next request.
                this.acceptedCertificateHash = this.isSSLChecked ? certificateHash : null;
                return this.isSSLChecked;
            }
        }

        #endregion
    }
}
