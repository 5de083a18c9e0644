/*
 * Loads a camera's preset, home position, visible area and preset tour settings through
 * AdminSetManager, shows them in the preset settings control, and writes edits back. Loading is a
 * chain of callbacks. A successful open asks for the preset count, and each AdminGetCompleted
 * reply issues the next Get. The chain ends with the preset tour reply, which fills the control
 * and starts the WVHttpManager camera information, video and panorama requests. A save runs Set,
 * then AdminSetCompleted updates the cached arrays and calls Save, then AdminSaveCompleted
 * refreshes the control. The cached arrays, the first-load and save-kind flags and the reconnect
 * data are page fields shared by all these callbacks, and most failures end in
 * ShowMessageAndShutdown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Net;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using System.Runtime.CompilerServices;
using Selnevel.Common.Control;
using System.Windows.Controls;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        # region  定数定義
        // AdminSetでプリセット連番を取得するためのパラメータ
        const string PRESET_NUM_PARAM = "ra04";
        // AdminSetでカメラ連番を取得するためのパラメータ
        const string CAMERA_NUM_PARAM = "ra03";
        // AdminSetで視野角情報を取得するためのパラメータ
        const string VISIBLE_AREA_PARAM = "db20-{0},db21-{0},db22-{0},db23-{0},db24-{0},db25-{0},db26-{0}";
        // AdminSetでPTZ情報を取得するためのパラメータ
        const string PRESET_INFO_PARAM = "ea00-{0},ea01-{0},ea02-{0},ea03-{0},ea04-{0},ea05-{0},ea06-{0},ea07-{0},ea09-{0},ea10-{0},ea12-{0},ea13-{0},ea14-{0},ea15-{0}";
        // AdminSetでHome位置情報を取得するためのパラメータ
        const string HOME_POSITION_PARAM = "db11-{0},db12-{0},db13-{0},db14-{0},db27-{0},db28-{0},db60-{0},db61-{0},db62-{0},db63-{0}";
        // AdminSetでプリセットツアー情報を取得するためのパラメータ
        const string PRESET_TOUR_PARAM = "ec10,ec11";
        // 描画モードを特定のレジストリキーに書き込む
        const string REGISTRY_KEY_RENDERINGMODE = "RenderingMode";
        #endregion

        #region メンバ変数
        // プリセット情報
        Selnevel.Common.Tools.PresetInfo[] presetInfos;

        // Home位置情報
        Selnevel.Common.Tools.HomeInfo[] homeInfos;

        // プリセットツアー情報
        PresetTourInfo presetTourInfo;

        // 視野角情報
        Selnevel.Common.Tools.VisibleAreaInfo[] visibleAreaInfos;

        // カメラソフト再起動時の接続情報
        Selnevel.Common.NetWork.ConnectionData connectionDataForReconnect = null;

        // ネットワークエラーが発生済みか
        bool isOccurredNetworkError = false;
        #endregion

        #region 初期化

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            TextFormattingModeSetup.SetTextFormattingMode(this);

            // Software rendering is chosen only when the registry value is an Int32 equal to 1 and
            // the main window already exists. A missing value (null), a value of another type or
            // any other number leaves rendering unchanged. The type test before the cast keeps a
            // non-integer value from throwing.
            object value = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_RENDERINGMODE);
            if (value != null && value is Int32 && (int)value == 1 && ((App)Application.Current).MainWindow != null)
            {
                // The main window's handle is wrapped in an HwndSource to reach its composition
                // target, so the render mode set below applies to the whole main window and not
                // only to this page.
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(((App)Application.Current).MainWindow).Handle);
                HwndTarget target = source.CompositionTarget;
                target.RenderMode = RenderMode.SoftwareOnly; // 描画モードをソフトウェアモードにする
            }
        }

        // プリセット設定のみ行うか
        bool isPresetSettingsFirstLoaded = true;
        // ImageFlip機能のTiltLimitMin値を保持
        int currentTiltMinValue = int.MinValue;
        // ImageFlip機能のTiltLimitMax値を保持
        int currentTiltMaxValue = int.MinValue;
        // プリセット情報かプリセットツアー情報の保存かの判断ができるようにする
        bool isSavedPresetSetting = true;

        /// <summary>
        /// ページの初期化終了時に実行する処理
        /// </summary>
        /// <param name="sender">センダ</param>
        /// <param name="e">イベント</param>
        private void Page_Main_Initialized(object sender, EventArgs e)
        {
            // The C runtime DLL is loaded only when the running CLR major version is below 4. On
            // version 4 and later this handler does nothing.
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }
        }
        #endregion

        #region 状態遷移コールバック関数

        /// <summary>
        /// カメラサーバオープン処理
        /// </summary>
        void OpenCameraServerCompleted()
        {
            ((App)Application.Current).AdminSetMan.Open();
        }

        /// <summary>
        /// カメラサーバオープン例外
        /// </summary>
        /// <param name="code">エラーコード</param>
        void AdminException(AdminSetManager.Code code)
        {
            // Error_Connection is the fallback, so CANCELED and any code not listed below still
            // show that message before shutdown.
            PresetMessageBox.MessageCode msgCode = PresetMessageBox.MessageCode.Error_Connection;
            // SUCCESS is ignored, and nothing happens at all when there is no current Application
            // object.
            if (Application.Current != null && code != AdminSetManager.Code.SUCCESS)
            {
                switch (code)
                {
                    case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY:
                        msgCode = PresetMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                    case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY_LV:
                        // With this authority code both managers are dropped from the App before
                        // the password-changed message and the shutdown.
                        msgCode = PresetMessageBox.MessageCode.Warning_PasswordChanged;
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        break;
                    case AdminSetManager.Code.CANCELED:
                    default:
                        break;
                }
                ((App)Application.Current).ShowMessageAndShutdown(msgCode);
            }
        }

        /// <summary>
        /// カメラ排他確保契機の失敗処理
        /// </summary>
        /// <param name="code">エラーコード</param>
        void AdminOpenException(AdminSetManager.Code code)
        {
            if (Application.Current != null)
            {
                // Only this authority code leads to re-authentication. Every other code goes
                // through AdminException, which picks a message and shuts down.
                if (code == AdminSetManager.Code.CONTROL_WRITE_AUTHORITY_LV)
                {
                    // カメラ認証画面オープン
                    Control_CommonControl_CameraCtrl.CloseAdminControl();
                    // The canvas stays disabled until GetPanoramaImageCompleted enables it again
                    // after a later connection succeeds.
                    Control_Canvas_Main.IsEnabled = false;
                    PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_CameraAuthentication);
                    // Dispatcher.Invoke runs the open synchronously on the page's thread, even
                    // when this callback arrives on another thread.
                    this.Dispatcher.Invoke(new Action(() => { Control_UserControl_LoginControl.Open(true);}));
                }
                else
                {
                    AdminException(code);
                }
            }
        }

        /// <summary>
        /// カメラサーバオープン契機処理失敗
        /// </summary>
        /// <param name="exception">エラーコード</param>
        void OpenCameraServerExcept(Exception exception)
        {
            // Only an HTTP response of 401 or 407 sends the user back to the login control. A
            // missing response, another status or a non-web exception falls through: the managers
            // are cleared and NetworkExcept is called.
            WebException wex = exception as WebException;
            if (wex != null)
            {
                HttpWebResponse res = wex.Response as HttpWebResponse;
                if (res != null)
                {
                    // 401 and 407 are treated alike, so a rejected camera login and a rejected
                    // proxy login both reopen the same login control.
                    if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        // カメラ認証画面オープン
                        Control_CommonControl_CameraCtrl.CloseAdminControl();
                        Control_Canvas_Main.IsEnabled = false;
                        PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_CameraAuthentication);
                        this.Dispatcher.Invoke(new Action(() => { Control_UserControl_LoginControl.Open(true); }));
                        // Returning here keeps both managers on the App and skips NetworkExcept,
                        // so no shutdown message is shown for an authentication failure.
                        return;
                    }
                }
            }

            ((App)Application.Current).AdminSetMan = null;
            ((App)Application.Current).WVHttpMan = null;
            NetworkExcept(exception);
        }

        /// <summary>
        /// ネットワーク例外処理時画面終了
        /// </summary>
        /// <param name="exception">発生した例外</param>
        void NetworkExcept(Exception exception)
        {
            // isOccurredNetworkError makes this handler one-shot for the page. The first failure
            // sets it, and every later call returns at once, so at most one message and shutdown
            // come from here. Calls during disconnect or after the Application is gone are ignored
            // as well.
            if (Application.Current == null || ((App)Application.Current).IsDisconnecting || isOccurredNetworkError)
            {
                // アプリケーション終了中は呼び出されない
                return;
            }

            isOccurredNetworkError = true;
            // Error_Connection is kept whenever neither switch below picks something more
            // specific, for example for a non-web exception.
            PresetMessageBox.MessageCode msgCode = PresetMessageBox.MessageCode.Error_Connection;
            // The HTTP status switch runs first and the WebExceptionStatus switch second. For
            // ReceiveFailure or Timeout, the restart warning therefore replaces whatever the
            // status code chose.
            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        // An authentication failure at this stage is reported as a changed
                        // password, and both managers are dropped.
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
                            msgCode = PresetMessageBox.MessageCode.Warning_PasswordChanged;
                            ((App)Application.Current).AdminSetMan = null;
                            ((App)Application.Current).WVHttpMan = null;
                            break;
                        case System.Net.HttpStatusCode.Forbidden:
                            // 権限が取れない（管理者レベルが変更された、管理ツールが使用禁止にされたなど）
                            msgCode = PresetMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;
                        case System.Net.HttpStatusCode.OK:
                            // A 200 response can still carry an error in the exception message.
                            // After the 17-character status prefix, the next three characters are
                            // read: 408 maps to Warning_Conflict and 507 to
                            // Warning_InsifficientPrivilege. Any other value keeps
                            // Error_Connection.
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exception).Message.Substring(17, 3))
                                {
                                    case "408":
                                        msgCode = PresetMessageBox.MessageCode.Warning_Conflict;
                                        break;
                                    case "507":
                                        msgCode = PresetMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                        break;
                                }
                            }
                            break;
                    }
                }

                // This switch also runs when the exception has no HTTP response, which is the
                // usual case for receive failures and timeouts.
                switch (((WebException)exception).Status)
                {
                    case WebExceptionStatus.ReceiveFailure:
                        msgCode = PresetMessageBox.MessageCode.Warning_UrgedRestart;
                        break;
                    // Timeout gives the same restart warning as ReceiveFailure but also drops both
                    // managers.
                    case WebExceptionStatus.Timeout:
                        msgCode = PresetMessageBox.MessageCode.Warning_UrgedRestart;
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        break;
                    // TrustFailure only drops the managers and keeps whichever message was chosen
                    // above.
                    case WebExceptionStatus.TrustFailure:
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        break;
                }
            }

            ((App)Application.Current).ShowMessageAndShutdown(msgCode);
        }

        /// <summary>
        /// 制御権を取得できなかった場合の対処
        /// </summary>
        private void ControlRightExcept(Exception exception)
        {
            // Only 401 and 407 responses are acted on here. Any other exception, status or missing
            // response is ignored, and the page keeps running.
            WebException wex = exception as WebException;
            if (wex != null)
            {
                HttpWebResponse res = wex.Response as HttpWebResponse;
                if (res != null)
                {
                    // The managers are nulled before ShowMessageAndShutdown, in the same order as
                    // the other authentication paths.
                    if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {// Basic認証NG、パスワード変更または管理者レベルが認証レベルになっていない可能性があるため
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_PasswordChanged);
                    }
                }
            }
        }
        /// <summary>
        /// カメラ映像チャンク取得リトライ契機失敗
        /// </summary>
        private void ControlCameraExcept(Exception exception)
        {
            // This follows the same rule as ControlRightExcept: a 401 or 407 ends the session with
            // the password-changed warning, and every other failure is left without any reaction.
            WebException wex = exception as WebException;
            if (wex != null)
            {
                HttpWebResponse res = wex.Response as HttpWebResponse;
                if (res != null)
                {
                    if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {// Basic認証NG、パスワード変更または管理者レベルが認証レベルになっていない可能性があるため
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_PasswordChanged);
                    }
                }
            }
        }

        /// <summary>
        /// カメラ排他確保完了処理
        /// </summary>
        /// <param name="code">エラーコード</param>
        void AdminSetOpenCompleted(AdminSetManager.Code code)
        {
            // The manager is read from the App on each call, so this handler always works on
            // whichever AdminSetManager LoginWindowClosed created most recently.
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            switch (code)
            {
                // SUCCESS starts the load chain by requesting the preset count. From then on,
                // AdminGetCompleted decides every further Get.
                case AdminSetManager.Code.SUCCESS:
                    // Reconnect data is applied and cleared on the first success.
                    // CameraInformationCompleted does the same, so whichever callback arrives
                    // first applies it, and only once.
                    if (connectionDataForReconnect != null)
                    {
                        connectionDataForReconnect.SetConnectionData();
                        connectionDataForReconnect = null;
                    }
                    // カメラサーバ情報の取得
                    adminSetMan.Get(PRESET_NUM_PARAM.Split(','));
                    break;

                // Another client holds control of the camera, so the user is asked whether to take
                // it over.
                case AdminSetManager.Code.HTTP_ERROR_CONFLICT:
                    // On Yes, CloseCompleted is hooked before Close so that AdminSetCloseCompleted
                    // can reopen afterwards. On No, the manager is dropped and the application
                    // shuts down without a message.
                    if (MessageBoxResult.Yes == PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Information_AdminConflict))
                    {
                        // カメラ制御権の強制取得
                        adminSetMan.CloseCompleted += new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetCloseCompleted);
                        adminSetMan.Close();
                    }
                    else
                    {
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).ApplicationShutdown();
                    }
                    break;

                // The lower authority level asks for fresh credentials instead of shutting down,
                // using the same sequence as AdminOpenException.
                case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY_LV:
                    // カメラ認証を要求
                    Control_CommonControl_CameraCtrl.CloseAdminControl();
                    Control_Canvas_Main.IsEnabled = false;
                    PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_CameraAuthentication);
                    this.Dispatcher.Invoke(new Action(() => { Control_UserControl_LoginControl.Open(true); }));
                    break;

                case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY:
                    // カメラ書込権限エラー
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;

                // CANCELED is left alone: no message and no shutdown.
                case AdminSetManager.Code.CANCELED:
                    break;

                // Any other code, including timeouts and connection errors, ends with the
                // connection error message.
                default:
                    // 再起動を促す
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// カメラ排他確保解放完了処理
        /// </summary>
        /// <param name="code">エラーコード</param>
        void AdminSetCloseCompleted(AdminSetManager.Code code)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            // The handler unsubscribes itself first, so one forced takeover triggers exactly one
            // reopen, and a later unrelated Close does not reopen again.
            adminSetMan.CloseCompleted -= new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetCloseCompleted);

            // On SUCCESS, Open runs again, which comes back to AdminSetOpenCompleted. Any other
            // code shows a connection error and shuts down.
            if (code == AdminSetManager.Code.SUCCESS)
            {
                // カメラ排他確保
                adminSetMan.Open();
            }
            else
            {
                ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_Connection);
            }
        }

        /// <summary>
        /// Getコールバック関数
        /// </summary>
        /// <param name="code">エラーコード</param>
        /// <param name="items">鍵項目配列</param>
        /// <param name="values">値配列</param>
        void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            // Every path ends in the finally block. A non-success code, whether received or set by
            // the catch, picks a message there and shuts down.
            try
            {
                if (code != AdminSetManager.Code.SUCCESS)
                {
                    // Returning still runs the finally block, which handles the failing code.
                    return;
                }

                // Replies are matched by joining the returned keys again. For example, a Get for
                // preset 2 returns "ea00-2,ea01-2,…,ea15-2", which equals
                // string.Format(PRESET_INFO_PARAM, 2).
                string result = string.Join(",", items);

                // The first value of the count reply sizes presetInfos. A non-numeric value makes
                // Int32.Parse throw, which the catch turns into a load error.
                if (result.CompareTo(PRESET_NUM_PARAM) == 0)
                {
                    // プリセットカウント取得
                    presetInfos = new PresetInfo[Int32.Parse(values[0])];
                    // The camera count is requested only after the preset count is known, which
                    // keeps the chain strictly one request at a time.
                    adminSetMan.Get(CAMERA_NUM_PARAM.Split(','));
                }
                else if (result.CompareTo(CAMERA_NUM_PARAM)==0)
                {
                    // カメラカウント取得
                    homeInfos = new HomeInfo[Int32.Parse(values[0])];
                    // One camera count sizes both homeInfos and visibleAreaInfos, so the two
                    // arrays have the same length.
                    visibleAreaInfos = new VisibleAreaInfo[Int32.Parse(values[0])];
                    // Loading continues with visible area index 0.
                    adminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
                }
                else if (result.StartsWith(VISIBLE_AREA_PARAM.Substring(0, 5)))
                {
                    // 視野角情報取得
                    for (int i = 0; i < visibleAreaInfos.Length; ++i)
                    {
                        // The five-character prefix only selects the group. The exact index is
                        // found by comparing the reply against each formatted key list in turn,
                        // and a reply with no matching index changes nothing and requests nothing.
                        if (result.CompareTo(string.Format(VISIBLE_AREA_PARAM, i)) == 0)
                        {
                            visibleAreaInfos[i] = Selnevel.Common.Tools.VisibleAreaInfo.Parse(values);
                            // Visible areas are walked from 0 to n-1. For example, with 2 cameras
                            // the reply for 0 requests 1, and the reply for 1 requests preset 0.
                            if (i < visibleAreaInfos.Length - 1)
                            {
                                adminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, i + 1).Split(','));
                            }
                            else
                            {
                                // Preset info loading begins at index 0 once every visible area
                                // entry is stored.
                                adminSetMan.Get(string.Format(PRESET_INFO_PARAM, 0).Split(','));
                            }
                        }
                    }
                }
                else if (result.StartsWith(PRESET_INFO_PARAM.Substring(0, 5)))
                {
                    // PTZ情報取得
                    for (int i = 0; i < presetInfos.Length; ++i)
                    {
                        if (result.CompareTo(string.Format(PRESET_INFO_PARAM, i)) == 0)
                        {
                            presetInfos[i] = PresetInfo.Parse(values);
                            // On first load, presets are walked from 0 to n-1 and then home
                            // position 0 is requested. After ReloadPresetSetting reloads a single
                            // preset, the chain jumps straight to the preset tour.
                            if (isPresetSettingsFirstLoaded)
                            {
                                if (i < presetInfos.Length - 1)
                                {
                                    adminSetMan.Get(string.Format(PRESET_INFO_PARAM, i + 1).Split(','));
                                }
                                else
                                {
                                    // After the last preset, loading moves on to home positions
                                    // starting at index 0.
                                    adminSetMan.Get(string.Format(HOME_POSITION_PARAM, 0).Split(','));
                                }
                            }
                            else
                            {
                                // A reload needs only this one entry before the tour reply
                                // refreshes the control.
                                adminSetMan.Get(PRESET_TOUR_PARAM.Split(','));
                            }
                        }
                    }
                }
                else if (result.StartsWith(HOME_POSITION_PARAM.Substring(0, 5)))
                {
                    // Home位置取得
                    for (int i = 0; i < homeInfos.Length; ++i)
                    {
                        if (result.CompareTo(string.Format(HOME_POSITION_PARAM, i)) == 0)
                        {
                            homeInfos[i] = HomeInfo.Parse(values);
                            // Home positions are walked in full only on first load. On a reload,
                            // the single home entry is followed directly by the tour request.
                            if (isPresetSettingsFirstLoaded)
                            {
                                if (i < homeInfos.Length - 1)
                                {
                                    adminSetMan.Get(string.Format(HOME_POSITION_PARAM, i + 1).Split(','));
                                }
                                else
                                {
                                    // The tour request is issued once every home entry has been
                                    // parsed.
                                    adminSetMan.Get(PRESET_TOUR_PARAM.Split(','));
                                }
                            }
                            else
                            {
                                adminSetMan.Get(PRESET_TOUR_PARAM.Split(','));
                            }
                        }
                    }
                }
                else if (result.CompareTo(PRESET_TOUR_PARAM) == 0)
                {
                    // The tour reply closes the chain for both first load and reload. Only index 0
                    // of homeInfos and visibleAreaInfos is handed to the control.
                    presetTourInfo = PresetTourInfo.Parse(values);

                    if (isPresetSettingsFirstLoaded)
                    {
                        // The list is set only when all three arrays exist. The tour info is set
                        // separately, so either can be shown without the other.
                        if (presetInfos != null && homeInfos != null && visibleAreaInfos != null)
                        {
                            Control_UserControl_PresetSettingMasterCtrl.SetPresetList(presetInfos, homeInfos[0], visibleAreaInfos[0]);
                        }

                        if (presetTourInfo != null)
                        {
                            Control_UserControl_PresetSettingMasterCtrl.SetPresetTourInfo(presetTourInfo);
                        }

                        // カメラ情報の取得
                        WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
                        // Camera information is started for video and panorama with the argument
                        // 30, and then the first video frame and the panorama image are requested.
                        // VideoImageCompleted keeps the video loop going, and
                        // GetPanoramaImageCompleted enables the canvas.
                        wvHttpMan.StartGetCameraInformation(null, CameraInformation.CameraInformationType.VIDEO_PANO, 30);
                        wvHttpMan.GetVideoImage(new VideoImageParameter());
                        wvHttpMan.GetPanoramaImage(new PanoramaImageParameter());

                        // Control state changes go through the Dispatcher.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // The admin control gets its first-time status only here.
                            Control_CommonControl_CameraCtrl.SetAdminControlFirstStatus(true);
                            Control_UserControl_PresetSettingMasterCtrl.IsEnabled = true;
                        }));
                        // プリセット設定情報読み込み処理終了
                        isPresetSettingsFirstLoaded = false;
                    }
                    else
                    {
                        // On a reload, the cached arrays already hold the freshly parsed entry, so
                        // the whole list is pushed to the control again.
                        if (presetInfos != null && homeInfos != null && visibleAreaInfos != null)
                        {
                            // プリセット情報をリロードした時
                            Control_UserControl_PresetSettingMasterCtrl.SetPresetList(presetInfos, homeInfos[0], visibleAreaInfos[0]);
                        }

                        if (presetTourInfo != null)
                        {
                            // プリセットツアー情報をリロードした時
                            Control_UserControl_PresetSettingMasterCtrl.SetPresetTourInfo(presetTourInfo);
                        }

                        // After a reload the control is re-enabled here, undoing the disable done
                        // in ReloadPresetSetting.
                        Control_UserControl_PresetSettingMasterCtrl.IsEnabled = true;
                    }

                }
            }
            catch
            {
                // Any exception while parsing or indexing, such as a non-numeric count, becomes
                // code -100. That value matches no case below and so leads to Error_LoadSettings.
                code = (AdminSetManager.Code)(-100);
            }
            finally
            {
                // A successful reply skips this block and leaves the page running.
                if (code != AdminSetManager.Code.SUCCESS)
                {
                    PresetMessageBox.MessageCode msgCode = PresetMessageBox.MessageCode.None;

                    switch (code)
                    {
                        // Missing resources, the lower authority level, connection errors and
                        // timeouts all show the connection error message.
                        case AdminSetManager.Code.HTTP_ERROR_NOT_FOUND:
                        case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY_LV:
                        case AdminSetManager.Code.CONNECTION_ERROR:
                        case AdminSetManager.Code.TIMEOUT:
                            msgCode = PresetMessageBox.MessageCode.Error_Connection;
                            break;

                        // Insufficient write authority shows the privilege warning instead of a
                        // load error.
                        case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY: // 制御権の不足
                            msgCode = PresetMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;

                        case AdminSetManager.Code.CANCELED:
                            break;

                        // Invalid responses, device errors and the -100 set by the catch all show
                        // the load-settings error.
                        case AdminSetManager.Code.INVALID_RESPONSE:
                        case AdminSetManager.Code.CAMERA_DEVICE_ERROR:
                        default:
                            msgCode = PresetMessageBox.MessageCode.Error_LoadSettings;
                            break;
                    }

                    // CANCELED shuts down without a message. Every other failure shows the chosen
                    // message first.
                    if (code == AdminSetManager.Code.CANCELED)
                    {
                        ((App)Application.Current).ApplicationShutdown();
                    }
                    else
                    {
                        ((App)Application.Current).ShowMessageAndShutdown(msgCode);
                    }
                }
            }
        }

        /// <summary>
        /// VideoImage取得完了コールバック関数
        /// </summary>
        /// <param name="serialNumber">取得したVideoImageの連番</param>
        /// <param name="jpegImageData">VideoImageのバイナリアドレス(EXIF含む)</param>
        /// <param name="jpegDataSize">VideoImageのバイナリのバイト数</param>
        void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            // The frame is passed to the video control before the next one is requested, so frames
            // are handled one at a time in arrival order.
            Control_CommonControl_VideoCtrl.VideoImageCompleted(serialNumber, jpegImageData, jpegDataSize);

            // Each finished frame requests the next one, so the video keeps streaming until the
            // App or its WVHttpMan is gone. Several error paths end the loop by setting WVHttpMan
            // to null.
            if (Application.Current != null && ((App)Application.Current).WVHttpMan != null)
            {
                ((App)Application.Current).WVHttpMan.GetVideoImage(new VideoImageParameter());
            }
        }

        /// <summary>
        /// 設定読み込み完了処理
        /// </summary>
        /// <param name="code">エラーコード</param>
        void AdminSetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            switch (code)
            {
                case AdminSetManager.Code.SUCCESS:
                    // items holds the keys that were set, so the same key-list matching as in
                    // AdminGetCompleted finds the cache entry the values belong to.
                    string result = string.Join(",", items);
                    if (result.StartsWith(PRESET_TOUR_PARAM.Substring(0, 5)))
                    {
                        // プリセットツアー情報更新
                        presetTourInfo = PresetTourInfo.Parse(values);
                        // false tells AdminSaveCompleted to refresh the tour instead of the preset
                        // list.
                        isSavedPresetSetting = false;
                    }
                    else
                    {
                        // Preset and home values update the cache only when all three arrays are
                        // loaded. Otherwise the Set is still saved, but nothing is cached.
                        if (presetInfos != null && homeInfos != null && visibleAreaInfos != null)
                        {
                            if (result.StartsWith(PRESET_INFO_PARAM.Substring(0, 5)))
                            {
                                // PTZ情報更新
                                for (int index = 0; index < presetInfos.Length; ++index)
                                {
                                    // Only the index whose full key list equals the reply is
                                    // replaced. A reply that matches no index leaves the cache as
                                    // it was.
                                    if (result.CompareTo(string.Format(PRESET_INFO_PARAM, index)) == 0)
                                    {
                                        presetInfos[index] = PresetInfo.Parse(values);
                                    }
                                }
                            }
                            else if (result.StartsWith(HOME_POSITION_PARAM.Substring(0, 5)))
                            {
                                // Home位置情報更新
                                for (int index = 0; index < homeInfos.Length; ++index)
                                {
                                    if (result.CompareTo(string.Format(HOME_POSITION_PARAM, index)) == 0)
                                    {
                                        // Home entries are matched the same way, although
                                        // SavePresetSetting only ever sets index 0.
                                        homeInfos[index] = HomeInfo.Parse(values);
                                    }
                                }
                            }
                        }
                        // true here makes the save refresh the preset list, even when no cache
                        // entry matched.
                        isSavedPresetSetting = true;
                    }
                    // 保存処理（Interval == 0 の場合、設定直後に再起動がかかってしまうのを防ぐため）
                    adminSetMan.Save();
                    break;

                // Insufficient write authority on a Set ends the session with the privilege
                // warning.
                case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY: // 制御権の不足
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;
                // A conflict drops only the AdminSetManager and leaves WVHttpMan in place before
                // the conflict warning and shutdown.
                case AdminSetManager.Code.HTTP_ERROR_CONFLICT: // 他クライアント制御
                    ((App)Application.Current).AdminSetMan = null;
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_Conflict);
                    break;
                // CANCELED skips the save and leaves the control disabled.
                case AdminSetManager.Code.CANCELED:
                    break;

                default:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// カメラボディの設定情報保存Setコールバック関数
        /// </summary>
        /// <param name="code">エラーコード</param>
        void AdminSaveCompleted(AdminSetManager.Code code)
        {
            switch (code)
            {
                case AdminSetManager.Code.SUCCESS:
                    // isSavedPresetSetting, set in AdminSetCompleted, chooses which part of the
                    // control is refreshed. Home and visible area index 0 are always the ones
                    // shown.
                    if (isSavedPresetSetting)
                    {
                        // 最新の設定情報を再表示
                        Control_UserControl_PresetSettingMasterCtrl.SetPresetList(presetInfos, homeInfos[0], visibleAreaInfos[0]);
                    }
                    else
                    {
                        Control_UserControl_PresetSettingMasterCtrl.SetPresetTourInfo(presetTourInfo);
                    }
                    // The control is re-enabled here, undoing the disable done when the save
                    // began.
                    Control_UserControl_PresetSettingMasterCtrl.IsEnabled = true;

                    // SaveSettings on the control runs only after the camera reports a successful
                    // save and the control has been re-enabled.
                    Control_UserControl_PresetSettingMasterCtrl.SaveSettings();
                    break;
                // 制御権の不足
                case AdminSetManager.Code.CONTROL_WRITE_AUTHORITY:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;
                // 他クライアント制御
                case AdminSetManager.Code.HTTP_ERROR_CONFLICT:
                    ((App)Application.Current).AdminSetMan = null;
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_Conflict);
                    break;
                // As in AdminSetCompleted, CANCELED leaves the control as it is.
                case AdminSetManager.Code.CANCELED:
                    break;

                default:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// カメラ情報取得完了時の処理
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // The same reconnect data as in AdminSetOpenCompleted is applied here if that callback
            // has not done so already.
            if (connectionDataForReconnect != null)
            {
                connectionDataForReconnect.SetConnectionData();
                connectionDataForReconnect = null;
            }

            // Both tilt limits are read as ints from the latest camera information, and entries
            // that come back null are skipped. The getItems order fixes the meaning of each index
            // in info.
            string[] getItems = new string[] { "c.1.tilt.limit.min", "c.1.tilt.limit.max" };
            Type[] type = new Type[] { typeof(int), typeof(int) };
            CameraInformation.CameraOperator[] ope;
            object[] info = cameraInfo.GetLastCameraInformationArray(getItems, type, out ope);
            bool isRefresh = false;
            for (int i = 0; i < info.Length; ++i)
            {
                if (info[i] != null)
                {
                    switch (getItems[i])
                    {
                        case "c.1.tilt.limit.min":
                            // Int32.MinValue marks a limit that has not been seen yet. The first
                            // value is stored, and any later different value flags a refresh. For
                            // example, min is stored as 10; a next report of 20 sets isRefresh,
                            // while a report of 10 simply stores it again.
                            if (currentTiltMinValue != Int32.MinValue && currentTiltMinValue != (int)info[i])
                            {
                                isRefresh = true;
                            }
                            else
                            {
                                currentTiltMinValue = (int)info[i];
                            }
                            break;
                        case "c.1.tilt.limit.max":
                            if (currentTiltMaxValue != Int32.MinValue && currentTiltMaxValue != (int)info[i])
                            {
                                isRefresh = true;
                            }
                            else
                            {
                                currentTiltMaxValue = (int)info[i];
                            }
                            break;
                    }
                }
            }
            // A change in either tilt limit ends the session with the image flip warning.
            if (isRefresh)
            {
                ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_ImageFlip);
            }
        }

        /// <summary>
        /// パノラマ画像取得完了処理
        /// </summary>
        /// <param name="panoramaImageData">パノラマ画像のバイナリ配列（パケットが存在しない場合は、null）</param>
        void GetPanoramaImageCompleted(byte[] panoramaImageData)
        {
            // Receiving the panorama, or the 404 case handled as having none, is what enables the
            // main canvas after a connect.
            Control_Canvas_Main.IsEnabled = true;
        }
        /// <summary>
        /// パノラマ画像取得失敗
        /// </summary>
        /// <param name="exception">発生した例外</param>
        void GetPanoramaImageExcept(Exception exception)
        {
            // パケット存在しない（カメラに設定が存在しないとき起こり得る）エラー
            WebException wex = exception as WebException;
            if (wex != null)
            {
                HttpWebResponse res = wex.Response as HttpWebResponse;
                if (res != null)
                {
                    // A 404 means no panorama exists and is handled as a completed request with
                    // null data. Every other failure goes to NetworkExcept.
                    if (res.StatusCode == HttpStatusCode.NotFound)
                    {
                        GetPanoramaImageCompleted(null);
                        return;
                    }
                }
            }

            NetworkExcept(exception);
        }
        #endregion

        #region プリセット設定変更コールバック関数

        /// <summary>
        /// プリセット設定再読み込み契機処理
        /// </summary>
        /// <param name="presetIndex">プリセット設定インデックス</param>
        private void ReloadPresetSetting(int presetIndex)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            // The control stays disabled until the reload chain finishes. The tour reply in
            // AdminGetCompleted enables it again.
            Control_UserControl_PresetSettingMasterCtrl.IsEnabled = false;
            // An index of -1 or below means the home position, and only entry 0 is reloaded.
            if (presetIndex > -1)
            {
                adminSetMan.Get(string.Format(PRESET_INFO_PARAM, presetIndex).Split(','));
            }
            else
            {
                adminSetMan.Get(string.Format(HOME_POSITION_PARAM, 0).Split(','));
            }
        }

        /// <summary>
        /// プリセット設定を保存する契機処理
        /// </summary>
        /// <param name="info">PTZ情報</param>
        /// <param name="presetIndex">プリセット設定インデックス</param>
        private void SavePresetSetting(Selnevel.Common.Tools.PTZInfo info, int presetIndex)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            ((App)Application.Current).MsgBoxEx.HideModeless();
            // A null info sends nothing and leaves the control enabled.
            if (info != null)
            {
                Control_UserControl_PresetSettingMasterCtrl.IsEnabled = false;
                if (presetIndex > -1)
                {
                    // The 14 values line up by position with the 14 keys of PRESET_INFO_PARAM, and
                    // the fourth is always sent as "0". Pan, tilt and zoom are divided by 100
                    // before conversion, so Pan 1234 becomes 12.34. Int32.MinValue sends an empty
                    // string.
                    string[] keyValues = new string[]{
                                                      info.IsApply ? "1" : "0",
                                                      info.PresetName,
                                                      info.PresetNameML,
                                                      "0",
                                                      int.MinValue == info.Pan ? "" : DoubleForVBAdminTools.ConvertString(info.Pan/100d, true),
                                                      int.MinValue == info.Tilt ? "" : DoubleForVBAdminTools.ConvertString(info.Tilt / 100d, true),
                                                      int.MinValue == info.Zoom ? "" : DoubleForVBAdminTools.ConvertString(info.Zoom / 100d, true),
                                                      info.Brightness.ToString(),
                                                      ((int)info.Focus).ToString(),
                                                      info.FocusValue.ToString(),
                                                      ((int)info.ShadeCorrection).ToString(),
                                                      ((int)info.WhiteBalance).ToString(),
                                                      info.WhiteBalanceRGain.ToString(),
                                                      info.WhiteBalanceBGain.ToString()
                                                     };
                    // The reply to this Set reaches AdminSetCompleted, which caches the values and
                    // starts the save.
                    adminSetMan.Set(string.Format(PRESET_INFO_PARAM, presetIndex).Split(','), keyValues);
                }
                else
                {
                    // The home position uses the last 10 values of the preset layout, matching the
                    // 10 keys of HOME_POSITION_PARAM for camera 0.
                    string[] keyValues = new string[]{
                                                      int.MinValue == info.Pan ? "" : DoubleForVBAdminTools.ConvertString(info.Pan / 100d, true),
                                                      int.MinValue == info.Tilt ? "" : DoubleForVBAdminTools.ConvertString(info.Tilt / 100d, true),
                                                      int.MinValue == info.Zoom ? "" : DoubleForVBAdminTools.ConvertString(info.Zoom / 100d, true),
                                                      info.Brightness.ToString(),
                                                      ((int)info.Focus).ToString(),
                                                      info.FocusValue.ToString(),
                                                      ((int)info.ShadeCorrection).ToString(),
                                                      ((int)info.WhiteBalance).ToString(),
                                                      info.WhiteBalanceRGain.ToString(),
                                                      info.WhiteBalanceBGain.ToString()
                                                     };
                    adminSetMan.Set(string.Format(HOME_POSITION_PARAM, 0).Split(','), keyValues);
                }
            }
        }

        /// <summary>
        /// プリセットツアー設定を保存する契機処理
        /// </summary>
        /// <param name="presetTourInfo">プリセットツアー情報</param>
        private void SavePresetTourSetting(PresetTourInfo presetTourInfo)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            if (presetTourInfo != null)
            {
                Control_UserControl_PresetSettingMasterCtrl.IsEnabled = false;
                // The two values match the two keys of PRESET_TOUR_PARAM: the auto tour setting
                // and a comma-separated schedule.
                string[] keyValues = new string[2];

                keyValues[0] = presetTourInfo.AutoPresetTour.ToString();

                keyValues[1] = string.Empty;
                // Null schedule entries are skipped, and a comma is added only before the second
                // and later entries. A null array, or one with only null entries, therefore gives
                // an empty string.
                if (presetTourInfo.PresetTourSchedule != null)
                {
                    for (int index = 0; index < presetTourInfo.PresetTourSchedule.Length; ++index)
                    {
                        if (presetTourInfo.PresetTourSchedule[index] != null)
                        {
                            if (!string.IsNullOrEmpty(keyValues[1]))
                            {
                                keyValues[1] += ",";
                            }

                            // Pan-tilt speed goes in the upper four bits and zoom speed in the
                            // lower four. For example, pan-tilt 3 and zoom 5 give 3<<4 + 5 = 53.
                            // The byte casts keep only the low eight bits.
                            byte speed =(byte) ( presetTourInfo.PresetTourSchedule[index].RealPanTiltSpeed << 4);
                            speed += (byte)presetTourInfo.PresetTourSchedule[index].RealZoomSpeed;

                            // Each entry is written as preset:speed:pause, for example "2:53:10".
                            keyValues[1] += presetTourInfo.PresetTourSchedule[index].PresetNumber.ToString() + ":";
                            keyValues[1] += speed.ToString() + ":";
                            keyValues[1] += presetTourInfo.PresetTourSchedule[index].PauseTime.ToString();
                        }
                    }
                }
                // The tour Set reply sets isSavedPresetSetting to false in AdminSetCompleted, so
                // the save refreshes the tour view.
                adminSetMan.Set(PRESET_TOUR_PARAM.Split(','), keyValues);
            }
        }
        #endregion

        /// <summary>
        /// ログインWindowをCloseした場合
        /// </summary>
        /// <param name="isOK">OKボタンで閉じたか</param>
        private void LoginWindowClosed(bool isOK)
        {
            // OK reconnects with the entered settings. Cancel applies the host, connection type
            // and user name with empty passwords, then shows the restart warning and shuts down.
            if (isOK)
            {
                // EIPPortが指定されている場合、有効な数字かチェック
                if (Control_UserControl_LoginControl.IsProxyAuthVersion)
                {
                    int num = 0;
                    // The port must parse as an integer from 1 to 65535. Otherwise a warning is
                    // shown and the login control is reopened, and the current connection is left
                    // untouched.
                    if (!Int32.TryParse(Control_UserControl_LoginControl.PortNumber, out num) || num < 1 || 65535 < num)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_CouldNotConnect);
                        }));
                        this.Dispatcher.Invoke(new Action(() => { Control_UserControl_LoginControl.Open(); }));
                        return;
                    }
                }

                // プリセット設定用イベントの解除
                Control_UserControl_PresetSettingMasterCtrl.ReloadPresetSetting -= new PresetSettingMasterControl.ReloadPresetSettingDelegate(ReloadPresetSetting);
                // Removing a delegate matches by target and method, so these new delegate
                // instances detach the earlier subscriptions. All of this runs before
                // Page_Title_Main_Loaded is called below.
                Control_UserControl_PresetSettingMasterCtrl.SavePresetSetting -= new PresetSettingMasterControl.SavePresetSettingDelegate(SavePresetSetting);
                Control_UserControl_PresetSettingMasterCtrl.SavePresetTourSetting -= new PresetSettingMasterControl.SavePresetTourSettingDelegate(SavePresetTourSetting);

                // カメラ制御用イベントの解除
                Control_CommonControl_CameraCtrl.ScreenLock -= new CameraControl.ScreenLockDelegate(Control_CommonControl_VideoCtrl.ScreenLock);
                this.PreviewKeyDown -= new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyDown);
                this.PreviewKeyUp -= new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyUp);
                this.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(Control_CommonControl_VideoCtrl.OnGotKeyboardFocus);
                Control_CommonControl_CameraCtrl.ScreenResize -= new CameraControl.ScreenResizeDelegate(Control_CommonControl_VideoCtrl.ScreenResize);
                // The App's display resize handler is detached here too, not only the page's own
                // controls.
                Control_CommonControl_CameraCtrl.ScreenResize -= new CameraControl.ScreenResizeDelegate(((App)Application.Current).ChangeDisplayImageSize);
                Control_CommonControl_VideoCtrl.PreviewMouseWheel -= new MouseWheelEventHandler(Control_CommonControl_CameraCtrl.OnPreviewMouseWheel);

                // These delegate-typed properties are set to null rather than unsubscribed, so
                // each control is left with no handler for them.
                Control_CommonControl_CameraCtrl.GetLastCameraInformationArray = null;
                Control_CommonControl_VideoCtrl.GetLastCameraInformationArray = null;
                Control_UserControl_PresetSettingMasterCtrl.GetLastCameraInformationArray = null;

                Control_CommonControl_CameraCtrl.ClaimControlRight = null;
                Control_CommonControl_CameraCtrl.YieldControlRight = null;
                Control_UserControl_PresetSettingMasterCtrl.ClaimControlRight = null;

                Control_CommonControl_CameraCtrl.CtrlCamera = null;
                Control_CommonControl_VideoCtrl.ControlCamera = null;
                Control_UserControl_PresetSettingMasterCtrl.ControlCamera = null;
                Control_CommonControl_CameraCtrl.ChangeSession = null;

                // リトライするときに使用する情報
                connectionDataForReconnect = new Selnevel.Common.NetWork.ConnectionData()
                {
                    HostName = Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(Control_UserControl_LoginControl.PortNumber) ? string.Empty : (":" + Control_UserControl_LoginControl.PortNumber)),
                    ConnectType = Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.HTTP,
                    UserName = Control_UserControl_LoginControl.UserName,
                    Password = Control_UserControl_LoginControl.Password,
                    ProxyUserName = Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = Control_UserControl_LoginControl.ProxyPassword,
                    CamType = ConnectionData.CameraType.VBS
                };

                // カメラサーバー情報の取得
                ((App)Application.Current).AdminSetMan = new Selnevel.Common.NetWork.AdminSet.AdminSetManager(connectionDataForReconnect);
                ((App)Application.Current).WVHttpMan = new Selnevel.Common.NetWork.WVHttp.WVHttpManager(connectionDataForReconnect);
                ((App)Application.Current).MainWindow.Title = ((App)Application.Current).MsgBoxEx.Caption + " - " + connectionDataForReconnect.HostNameForWindowTitle;

                // The canvas is disabled during the reconnect. The host name built above adds ":"
                // and the port only when a port is given, so "cam" with "8080" gives "cam:8080".
                // The new managers share connectionDataForReconnect, which is applied on the first
                // success.
                Control_Canvas_Main.IsEnabled = false;
                // OpenCameraServerがLoginControlのClosedイベントから呼ばれる形にしていると、
                // Close() が通知されないケースがあるため、AdminSetManager.Open() のコールバックから呼ばれる ClaimControlRight.Open() で呼び出すのを確認したが、
                // 他のコールバック先から呼ばれるケースもあるため、LoginWindow.Closeed から同期的に呼び出すようにした。
                Page_Title_Main_Loaded(null,null);
            }
            else
            {
                // URLジャンプに必要な情報のうち、UserNameを取得する
                Selnevel.Common.NetWork.ConnectionData connectionDataForJump
                    = new Selnevel.Common.NetWork.ConnectionData()
                    {
                        HostName = Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(Control_UserControl_LoginControl.PortNumber) ? string.Empty : (":" + Control_UserControl_LoginControl.PortNumber)),
                        ConnectType = Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.HTTP,
                        UserName = string.IsNullOrEmpty(Control_UserControl_LoginControl.UserName) ? string.Empty : Control_UserControl_LoginControl.UserName,
                        Password = string.Empty,
                        ProxyUserName = Control_UserControl_LoginControl.ProxyUserName,
                        ProxyPassword = string.Empty,
                        CamType = ConnectionData.CameraType.VBS
                    };

                // URLジャンプ
                connectionDataForJump.SetConnectionData();

                ((App)Application.Current).ShowMessageAndShutdown(PresetMessageBox.MessageCode.Warning_UrgedRestart);
            }
        }
    }
}
