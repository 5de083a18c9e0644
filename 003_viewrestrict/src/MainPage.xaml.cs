/*
 * Drives a WPF page that loads, previews and saves a camera's visible-area frame (top, bottom,
 * left, right, tele and wide edges plus an apply switch) through the application's shared
 * AdminSetManager and WVHttpManager. First loading is a chain of callbacks: opening the admin
 * session leads to reading ra04 and ra03, then each preset, each home position and each
 * visible-area group in turn, then the panorama image, then the camera information stream, which
 * finally switches the video session and starts the video stream. Reloading re-enters that chain
 * at the visible-area step. Saving validates the edge controls, checks presets and the home
 * position against the frame, then calls Set and Save. The flags isFirstLoading, isReloading and
 * isSaving decide which branch each callback takes and keep the settings panel disabled until all
 * are clear, while most failures end in ShowMessageAndDisabled.
 */
namespace Selnevel.AdminTool.ViewRestrict {
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Selnevel.Common;
    using Selnevel.Common.Control;
    using Selnevel.Common.NetWork;
    using Selnevel.Common.NetWork.AdminSet;
    using Selnevel.Common.NetWork.WVHttp;
    using Selnevel.Common.Tools;

    public partial class MainPage : Page {
        /// <summary>
        /// Read first during loading; its single value becomes totalPresetNumber, which bounds the
        /// per-index preset requests that follow.
        /// </summary>
        private const string PRESET_NUM_PARAM = "ra04";
        /// <summary>
        /// Read right after ra04 in the first load; its value becomes totalCameraNumber, which
        /// bounds the home-position and visible-area walks.
        /// </summary>
        private const string CAMERA_NUM_PARAM = "ra03";
        /// <summary>
        /// Each format yields four item names for one preset index, e.g. index 2 gives
        /// ea03-2,ea04-2,ea05-2,ea06-2 after Split(','). AdminGetCompleted recognises such a reply
        /// by the five-character prefix ea03- and then matches the exact joined list against each
        /// index.
        /// </summary>
        private const string PRESET_DATA_PARAM = "ea03-{0},ea04-{0},ea05-{0},ea06-{0}";
        /// <summary>
        /// Four item names per camera index, recognised in AdminGetCompleted by the prefix db11-;
        /// the reply values go to HomeInfo.Parse.
        /// </summary>
        private const string HOME_POSITION_PARAM = "db11-{0},db12-{0},db13-{0},db14-{0}";
        /// <summary>
        /// Seven item names per camera index; Control_Button_Save_Click sends exactly seven values
        /// in this order for index 0, and a Get for index 0 is how a reload starts.
        /// </summary>
        private const string VISIBLE_AREA_PARAM = "db20-{0},db21-{0},db22-{0},db23-{0},db24-{0},db25-{0},db26-{0}";
        /// <summary>
        /// Registry value name read in the constructor; an int value of 1 switches the main window
        /// to software rendering.
        /// </summary>
        private const string REGISTRY_KEY_RENDERINGMODE = "RenderingMode";

        /// <summary>
        /// Raised with the preset total so SetCurrentPresetsLength can allocate currentPresets
        /// before the first preset reply is handled.
        /// </summary>
        private event UpdateCurrentTotalNumberCompleted CurrentTotalPresetNumberReceived;

        /// <summary>
        /// Raised with the camera total; its handler allocates currentHomes.
        /// </summary>
        private event UpdateCurrentTotalNumberCompleted CurrentTotalCameraNumberReceived;

        /// <summary>
        /// Raised once per matched preset reply with the parsed PresetInfo and its index.
        /// </summary>
        private event UpdateCurrentPresetCompleted CurrentPresetReceived;

        /// <summary>
        /// Raised once per matched home-position reply with the parsed HomeInfo and its camera
        /// index.
        /// </summary>
        private event UpdateCurrentHomeCompleted CurrentHomeReceived;

        /// <summary>
        /// Raised from CameraInformationCompleted with three values where int.MinValue means not
        /// reported; two handlers are attached and run in subscription order.
        /// </summary>
        private event UpdateCurrentDigitalZoomCompleted CurrentDigitalZoomReceived;

        /// <summary>
        /// Raised only when c.1.is is non-empty, after the text has been mapped to ISTypeEnum.
        /// </summary>
        private event UpdateCurrentISTypeCompleted CurrentImageStabilizerReceived;

        /// <summary>
        /// True while any of the three operations is in flight; the *Completed methods re-enable
        /// the settings panel only when it is false, so any other operation still running keeps the
        /// panel disabled.
        /// </summary>
        private bool IsCommunicating {
            get {
                return isFirstLoading || isReloading || isSaving;
            }
        }

        /// <summary>
        /// Sets the tilt and zoom trackers to int.MinValue, which the rest of the class treats as
        /// not yet received, and starts in first-loading mode so the opening callbacks are allowed
        /// to proceed.
        /// </summary>
        public MainPage() {
            currentTiltMinValue = int.MinValue;
            currentTiltMaxValue = int.MinValue;
            currentZoomMin = int.MinValue;
            isFirstLoading = true;
            this.InitializeComponent();

            TextFormattingModeSetup.SetTextFormattingMode(this);
            // The rendering switch applies only when the read value is an int equal to 1 and a
            // main window exists; a null read, another type or another value leaves rendering
            // unchanged.
            System.Object value = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_RENDERINGMODE);
            if ((value != null) && (value is int) && ((int)value) == 1 && ((App)App.Current).MainWindow != null) {
                // RenderMode is set on the window's HwndTarget, so the handle of the main window
                // is needed to reach it.
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(((App)App.Current).MainWindow).Handle);
                HwndTarget hwndTarget = source.CompositionTarget;
                hwndTarget.RenderMode = RenderMode.SoftwareOnly;
            }

            // These handlers keep the cached presets and homes in step with the values
            // AdminGetCompleted receives.
            this.CurrentTotalPresetNumberReceived += this.SetCurrentPresetsLength;
            this.CurrentTotalCameraNumberReceived += this.SetCurrentHomesLength;
            this.CurrentPresetReceived += this.SetCurrentPreset;
            this.CurrentHomeReceived += this.SetCurrentHome;
            // Subscribed before UpdateDigitalZoomLabels on the same event, so the cache is created
            // and filled before the label handler reads currentDigitalZoom.IsActive; reversing the
            // two subscriptions would make the first label update read a null cache.
            this.CurrentDigitalZoomReceived += this.SetCurrentDigitalZoom;
            // Camera and video controls are wired to each other here, and key, focus and wheel
            // input on the page is forwarded to the video control.
            this.Control_CommonControl_Camera.ScreenLock += this.Control_CommonControl_Video.ScreenLock;
            this.PreviewKeyDown += this.Control_CommonControl_Video.OnKeyDown;
            this.PreviewKeyUp += this.Control_CommonControl_Video.OnKeyUp;
            this.Control_CommonControl_Camera.ScreenResize += this.Control_CommonControl_Video.ScreenResize;
            this.Control_CommonControl_Camera.ScreenResize += ((App)App.Current).ChangeDisplayImageSize;
            this.GotKeyboardFocus += this.Control_CommonControl_Video.OnGotKeyboardFocus;
            // Added after the video control's focus handler; it records the newly focused element
            // so it can be restored after communication.
            this.GotKeyboardFocus += UpdateCurrentKeyboardFocus;
            this.Control_CommonControl_Video.PreviewMouseWheel += this.Control_CommonControl_Camera.OnPreviewMouseWheel;

            // Must stay after the SetCurrentDigitalZoom subscription above for the cache to exist
            // when labels are updated.
            this.CurrentDigitalZoomReceived += this.UpdateDigitalZoomLabels;
            this.CurrentImageStabilizerReceived += this.UpdateISTypeLabels;

            // All six take-in buttons share Control_Button_Preview_Click, which tells them apart
            // by comparing sender with each button.
            this.Control_UserControl_TopEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            this.Control_UserControl_BottomEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            this.Control_UserControl_LeftEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            this.Control_UserControl_RightEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            this.Control_UserControl_TeleEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);
            this.Control_UserControl_WideEdge.Control_Button_TakeIn.Click += new RoutedEventHandler(Control_Button_Preview_Click);

            // Any dirty-state change on the apply control or on an edge recomputes whether Save is
            // enabled.
            this.Control_UserControl_Apply.IsDirtyChanged += this.UpdateSaveButtonEnable;
            this.Control_UserControl_TopEdge.IsDirtyChanged += this.UpdateSaveButtonEnable;
            this.Control_UserControl_BottomEdge.IsDirtyChanged += this.UpdateSaveButtonEnable;
            this.Control_UserControl_LeftEdge.IsDirtyChanged += this.UpdateSaveButtonEnable;
            this.Control_UserControl_RightEdge.IsDirtyChanged += this.UpdateSaveButtonEnable;
            this.Control_UserControl_TeleEdge.IsDirtyChanged += this.UpdateSaveButtonEnable;
            this.Control_UserControl_WideEdge.IsDirtyChanged += this.UpdateSaveButtonEnable;
            // Only the tele and wide text boxes are limited to positive input.
            this.Control_UserControl_TeleEdge.Control_TextBox_Value.IsOnlyPlus = true;
            this.Control_UserControl_WideEdge.Control_TextBox_Value.IsOnlyPlus = true;

            // Changing the apply selection enables or disables all edge editing, the panorama and
            // the preview button together.
            this.Control_UserControl_Apply.SelectionChanged += this.EnablePageControlsByApplyButton;
        }

        /// <summary>
        /// On a runtime whose major version is below 4, a C runtime DLL is loaded when the page
        /// title initializes; on 4 and later nothing happens.
        /// </summary>
        private void Page_Title_Main_Initialized(object sender, EventArgs e) {
            if (CLRInfo.GetRuntimeMajorVersion() < 4) {
                LoadCRuntimeDLL.LoadDLL();
            }
        }

        /// <summary>
        /// カメラとの通信（Opencgiの接続）を開始したときに
        /// したときに呼び出されるメソッドです。
        /// </summary>
        private void OpenCameraServerCompleted() {
            // Only the first load opens the admin session from here; a call while not
            // first-loading is ignored.
            if (!this.isFirstLoading) {
                return;
            }

            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
            adminSetMan.Open();
        }

        /// <summary>
        /// Admin Set(AutoOpen/AutoClose)の開始が完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="code">コールバックされたステータス</param>
        private void AdminSetOpenCompleted(AdminSetManager.Code code) {
            // Ignored outside the first load, so a later open result does not restart the read
            // chain.
            if (!this.isFirstLoading) {
                return;
            }

            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
            switch (code) {
            case AdminSetManager.Code.Unauthorized:
                //Adminユーザー以外
                this.AdminOpenException(code);
                break;
            case AdminSetManager.Code.Normal:
                // A pending login from LoginWindowClosed is stored via SetConnectionData only once
                // the admin session opens normally, then cleared so it is not stored again.
                if (this.connectionDataForReconnect != null) {
                    this.connectionDataForReconnect.SetConnectionData();
                    this.connectionDataForReconnect = null;
                }

                // Starts the read chain: the reply to ra04 arrives in AdminGetCompleted, which
                // requests each following group in turn.
                adminSetMan.Get(PRESET_NUM_PARAM.Split(','));
                break;
            case AdminSetManager.Code.Conflict:
                //既に他の端末で設定中の場合
                MessageBoxResult result = ViewRestrictMessageBox.ShowMessage(((App)App.Current).MsgBoxEx,
                                                                      ViewRestrictMessageBox.MessageCode.Information_AdminConflict);
                // On Yes the session is closed and, if the close succeeds, AdminSetCloseCompleted
                // opens it again; on any other answer the manager is dropped and the application
                // disabled.
                if (result == MessageBoxResult.Yes) {
                    // Subscribed only for this retry; AdminSetCloseCompleted removes itself first
                    // thing.
                    adminSetMan.CloseCompleted += this.AdminSetCloseCompleted;
                    adminSetMan.Close();
                }
                else {
                    ((App)App.Current).AdminSetMan = null;
                    ((App)App.Current).ApplicationDisabled();
                }

                break;
            case AdminSetManager.Code.InsufficientPrivilege:
            //管理者権がない場合
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege);
                break;
            default:
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Connection);
                break;
            }
        }

        /// <summary>
        /// Admin Set(AutoOpen/AutoClose)の終了が完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="code">コールバックされたステータス</param>
        private void AdminSetCloseCompleted(AdminSetManager.Code code) {
            // The handler detaches itself before acting, so only the close started by a conflict
            // retry is handled here.
            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
            adminSetMan.CloseCompleted -= this.AdminSetCloseCompleted;

            switch (code) {
            case AdminSetManager.Code.Normal:
                // Reopening leads back into AdminSetOpenCompleted, which can meet Conflict again
                // and ask the user once more.
                adminSetMan.Open();
                break;
            default:
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Connection);
                break;
            }
        }

        /// <summary>
        /// AdminSetのGet処理が完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="code">状態コード</param>
        /// <param name="items">コマンドのランプ名の配列</param>
        /// <param name="values">コマンドの値の配列</param>
        private void AdminGetCompleted(Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code code, string[] items, string[] values) {
            // A reply is recognised by joining its item names with commas and comparing the result
            // with a requested list, so it matches only when items come back exactly as that list.
            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;

            try {
                // A non-Normal code returns here, but the finally block still runs and reports it.
                if (code != Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code.Normal) {
                    return;
                }

                string comparisonItem = string.Join(",", items);
                // CompareTo returns 0 only for an exact string match.
                if (comparisonItem.CompareTo(PRESET_NUM_PARAM) == 0) {
                    // int.Parse throws on non-numeric text or a missing value, which the catch
                    // turns into a load failure.
                    this.totalPresetNumber = int.Parse(values[0]);
                    if (this.CurrentTotalPresetNumberReceived != null) {
                        // Dispatcher.Invoke runs the handlers synchronously on the UI thread, so
                        // currentPresets is allocated before the next Get is issued.
                        this.Dispatcher.Invoke(this.CurrentTotalPresetNumberReceived, int.Parse(values[0]));
                    }

                    // Only the first load continues to ra03 from here; outside it the reply just
                    // updates the total.
                    if (this.isFirstLoading) {
                        adminSetMan.Get(CAMERA_NUM_PARAM.Split(','));
                    }
                }
                else if (comparisonItem.CompareTo(CAMERA_NUM_PARAM) == 0) {
                    this.totalCameraNumber = int.Parse(values[0]);
                    if (this.CurrentTotalCameraNumberReceived != null) {
                        this.Dispatcher.Invoke(this.CurrentTotalCameraNumberReceived, int.Parse(values[0]));
                    }

                    // After ra03 the first load starts presets at index 0, while a reload goes
                    // straight to visible-area index 0.
                    if (this.isFirstLoading) {
                        adminSetMan.Get(string.Format(PRESET_DATA_PARAM, 0).Split(','));
                    }
                    else if (this.isReloading) {
                        adminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
                    }
                }
                else if (comparisonItem.StartsWith(PRESET_DATA_PARAM.Substring(0, 5))) {
                    for (int i = 0; i < this.totalPresetNumber; ++i) {
                        if (comparisonItem.CompareTo(string.Format(PRESET_DATA_PARAM, i)) == 0) {
                            if (this.CurrentPresetReceived != null) {
                                // The received values are shifted right by three inside an array
                                // four longer, e.g. four values [a,b,c,d] become
                                // ['','','',a,b,c,d,'0']: Array.Copy handles the overlapping
                                // ranges, the three leading slots are emptied and the last slot is
                                // set to "0" before the array goes to PresetInfo.Parse.
                                Array.Resize(ref values, values.Length + 4);
                                Array.Copy(values, 0, values, 3, values.Length - 3);
                                values[0] = string.Empty;
                                values[1] = string.Empty;
                                values[2] = string.Empty;
                                values[7] = "0";
                                this.Dispatcher.Invoke(this.CurrentPresetReceived, PresetInfo.Parse(values), i);
                            }

                            if (this.isFirstLoading) {
                                // The chain walks indices 0 to totalPresetNumber - 1 one request
                                // at a time; after the last preset it moves to home index 0.
                                if (i < this.totalPresetNumber - 1) {
                                    adminSetMan.Get(string.Format(PRESET_DATA_PARAM, i + 1).Split(','));
                                }
                                else {
                                    adminSetMan.Get(string.Format(HOME_POSITION_PARAM, 0).Split(','));
                                }
                            }

                            // Stops searching once the matching index has been handled.
                            break;
                        }
                    }
                }
                else if (comparisonItem.StartsWith(HOME_POSITION_PARAM.Substring(0, 5))) {
                    // Home replies use the same per-index walk bounded by totalCameraNumber and
                    // hand over to visible-area index 0 after the last camera.
                    for (int i = 0; i < this.totalCameraNumber; ++i) {
                        if (comparisonItem.CompareTo(string.Format(HOME_POSITION_PARAM, i)) == 0) {
                            if (this.CurrentHomeReceived != null) {
                                this.Dispatcher.Invoke(this.CurrentHomeReceived, HomeInfo.Parse(values), i);
                            }

                            if (this.isFirstLoading) {
                                if (i < this.totalCameraNumber - 1) {
                                    adminSetMan.Get(string.Format(HOME_POSITION_PARAM, i + 1).Split(','));
                                }
                                else {
                                    adminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
                                }
                            }

                            break;
                        }
                    }
                }
                else if (comparisonItem.StartsWith(VISIBLE_AREA_PARAM.Substring(0, 5))) {
                    // Visible-area replies only advance the chain; their values are not read in
                    // this method.
                    for (int i = 0; i < this.totalCameraNumber; ++i) {
                        if (comparisonItem.CompareTo(string.Format(VISIBLE_AREA_PARAM, i)) == 0) {
                            // Both the first load and a reload walk every camera index, then
                            // request the panorama image, whose completion continues in
                            // GetPanoramaImageCompleted.
                            if (this.isFirstLoading || this.isReloading) {
                                if (i < this.totalCameraNumber - 1) {
                                    adminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, i + 1).Split(','));
                                }
                                else {
                                    WVHttpManager WVHttpMan = ((App)App.Current).WVHttpMan;
                                    WVHttpMan.GetPanoramaImage(new PanoramaImageParameter());
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch {
                // Any exception while parsing or requesting becomes a non-Normal code so the
                // finally block reports it like a failed reply.
                code = (AdminSetManager.Code)(-100);
            }
            finally {
                // Runs after every path, including the early return above, so each non-Normal code
                // ends with the application disabled.
                if (code != AdminSetManager.Code.Normal) {
                    ViewRestrictMessageBox.MessageCode msg = ViewRestrictMessageBox.MessageCode.None;
                    switch (code) {
                    // An Unauthorized reply drops both managers, so a later action has to log in
                    // again.
                    case AdminSetManager.Code.Unauthorized:
                        msg = ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged;
                        ((App)App.Current).AdminSetMan = null;
                        ((App)App.Current).WVHttpMan = null;
                        break;
                    case AdminSetManager.Code.NotFound:
                    case AdminSetManager.Code.ServerError:
                    case AdminSetManager.Code.ServiceNotFound:
                        msg = ViewRestrictMessageBox.MessageCode.Error_Connection;
                        break;
                    case AdminSetManager.Code.InsufficientPrivilege:
                        msg = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                    // Any other code, including the one set by the catch, is reported as a
                    // settings load failure.
                    default:
                        msg = ViewRestrictMessageBox.MessageCode.Error_LoadSettings;
                        break;
                    }

                    // ServiceUnavailable disables the application without showing the computed
                    // message.
                    if (code == AdminSetManager.Code.ServiceUnavailable) {
                        ((App)App.Current).ApplicationDisabled();
                    }
                    else {
                        ((App)App.Current).ShowMessageAndDisabled(msg);
                    }
                }
            }
        }

        /// <summary>
        /// GetPanoramaImageが完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="panoramaImageData">パノラマ画像イメージデータ</param>
        private void GetPanoramaImageCompleted(byte[] panoramaImageData) {
            // Outside the first load and a reload the image result is ignored.
            if (!(this.isFirstLoading || this.isReloading)) {
                return;
            }

            WVHttpManager WVHttpMan = ((App)App.Current).WVHttpMan;
            // On reload, ReloadCompleted clears isReloading on the UI thread, then the running
            // camera information stream is stopped before a new one is started below.
            if (this.isReloading) {
                this.Dispatcher.Invoke(new CommunicationCompleted(this.ReloadCompleted));
                WVHttpMan.StopGetCameraInformationStream();
            }
            // Starts the camera information request for the SplitArea type with 30 as its last
            // argument; results arrive in CameraInformationCompleted.
            WVHttpMan.StartGetCameraInformation(null, CameraInformation.CameraInformationType.SplitArea, 30);
        }

        /// <summary>
        /// カメラの情報をリアルタイムに取得する処理が
        /// 完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="cameraInfo">カメラの情報を格納するクラス</param>
        private void CameraInformationCompleted(CameraInformation cameraInfo) {

            // A pending reconnect is stored here as well, then cleared, so it is stored whichever
            // success callback comes first.
            if (this.connectionDataForReconnect != null) {
                this.connectionDataForReconnect.SetConnectionData();
                this.connectionDataForReconnect = null;
            }

            // items and types are parallel: each name is read as the type at the same index, and
            // values comes back in the same order.
            string[] items = {
                "v.list",
                "c.1.tilt.limit.min",
                "c.1.tilt.limit.max",
                "c.1.zoom.limit.min",
                "c.1.zoom.limit.max",
                "c.1.zoom.d",
                "c.1.is"
            };
            Type[] types = {
                typeof(string),
                typeof(int),
                typeof(int),
                typeof(int),
                typeof(int),
                typeof(int),
                typeof(string)
            };

            //情報を取得
            CameraInformation.CameraOperator[] operatorTypes;
            object[] values = cameraInfo.GetLastCameraInformationArray(items, types, out operatorTypes);
            // int.MinValue and null mark values the camera did not report.
            int zoomLimitMin = int.MinValue;
            int zoomLimitMax = int.MinValue;
            int zoomDigital = int.MinValue;
            string is_string = null;

            bool isChangedTiltMaxMin = false;
            for (int i = 0; i < values.Length; ++i) {
                // A null entry is skipped, so an unreported value keeps its sentinel.
                if (values[i] != null) {
                    switch (items[i]) {
                    case "v.list":
                        // The 1280x720 check comes first; a list containing neither size is
                        // classed as Other.
                        if (((string)values[i]).Contains("jpg:1280x720")) {
                            //VGA

                            ((App)App.Current).VideoSeries = ImageSizeForVBAdminTools.VideoSeriesType.VGA;
                        }
                        else if (((string)values[i]).Contains("jpg:1280x960")) {
                            //SXGA

                            ((App)App.Current).VideoSeries = ImageSizeForVBAdminTools.VideoSeriesType.SXGA;
                        }
                        else {
                            //その他

                            ((App)App.Current).VideoSeries = ImageSizeForVBAdminTools.VideoSeriesType.Other;
                        }
                        break;
                    case "c.1.tilt.limit.min":
                        // The first tilt minimum seen is remembered; an equal value later is
                        // accepted and any different value sets isChangedTiltMaxMin, e.g. stored
                        // -9000 followed by a report of -1000.
                        if ((this.currentTiltMinValue == int.MinValue) || (this.currentTiltMinValue == (int)values[i])) {
                            this.currentTiltMinValue = (int)values[i];
                        }
                        else {
                            isChangedTiltMaxMin = true;
                        }
                        break;
                    case "c.1.tilt.limit.max":
                        // Same first-seen rule for the tilt maximum.
                        if ((this.currentTiltMaxValue == int.MinValue) || (this.currentTiltMaxValue == (int)values[i])) {
                            this.currentTiltMaxValue = (int)values[i];
                        }
                        else {
                            isChangedTiltMaxMin = true;
                        }
                        break;
                    case "c.1.zoom.limit.min":
                        zoomLimitMin = (int)values[i];
                        // currentZoomMin keeps the last reported minimum for the take-in step
                        // calculation in Control_Button_Preview_Click.
                        this.currentZoomMin = (int)values[i];
                        break;
                    case "c.1.zoom.limit.max":
                        zoomLimitMax = (int)values[i];
                        break;
                    case "c.1.zoom.d":
                        zoomDigital = (int)values[i];
                        break;
                    case "c.1.is":
                        is_string = String.Copy((string)values[i]);
                        break;
                    default:
                        break;
                    }
                }
            }

            // A change of either tilt limit after its first report shows the image-flip warning
            // and disables the application before any label or session update.
            if (isChangedTiltMaxMin) {
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_ImageFlip);
                return;
            }

            //Digital Zoomの状態を更新
            if (((zoomLimitMin != int.MinValue) || (zoomLimitMax != int.MinValue) || (zoomDigital != int.MinValue))) {
                if (this.CurrentDigitalZoomReceived != null) {
                    this.Dispatcher.Invoke(this.CurrentDigitalZoomReceived, zoomLimitMin, zoomLimitMax, zoomDigital);
                }
            }

            //Image Stabilizerの状態を更新
            if (!String.IsNullOrEmpty(is_string)) {
                if (this.CurrentImageStabilizerReceived != null) {
                    MainPage.ISTypeEnum isType;
                    // on1 and on2 map to their members; any other non-empty text maps to Off.
                    switch(is_string) {
                    case "on1":
                        isType = MainPage.ISTypeEnum.On1;
                        break;
                    case "on2":
                        isType = MainPage.ISTypeEnum.On2;
                        break;
                    default:
                        isType = MainPage.ISTypeEnum.Off;
                        break;
                    }
                    this.Dispatcher.Invoke(this.CurrentImageStabilizerReceived, isType);
                }
            }

            // Only a report during the first load ends it: FirstLoadCompleted runs on the UI
            // thread and the video session is switched once to the receive size computed from
            // DisplayImageSize and the detected VideoSeries.
            if (this.isFirstLoading) {
                //初回読み込み時にConnectionControlのIsEnabledの値を戻す
                this.Dispatcher.Invoke(new CommunicationCompleted(this.FirstLoadCompleted));

                //途中で画像サイズが変わった場合ビデオのセッションを変更する
                Size displayImageSize = ImageSizeForVBAdminTools.GetRecvImageSize(((App)App.Current).DisplayImageSize, ((App)App.Current).VideoSeries);
                WVHttpManager WVHttpMan = ((App)App.Current).WVHttpMan;
                // Subscribed for a single completion; ChangeSessionCompleted removes it.
                WVHttpMan.ChangeSessionCompleted += this.ChangeSessionCompleted;
                WVHttpMan.ChangeSession(new ControlSessionParameter {
                    VidType = new VideoType {
                        Width = (int)displayImageSize.Width,
                        Height = (int)displayImageSize.Height
                    }
                });
            }
        }

        /// <summary>
        /// セッション変更処理が完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="sessionInfo">セッション情報を格納するクラス</param>
        public void ChangeSessionCompleted(SessionInformation sessionInfo) {
            // Detaching first means later session changes go only to the camera control instead of
            // starting another video stream.
            WVHttpManager WVHttpMan = ((App)App.Current).WVHttpMan;
            WVHttpMan.ChangeSessionCompleted -= this.ChangeSessionCompleted;

            //画像をカメラから受信するスレッドを起動
            WVHttpMan.ChangeSessionCompleted += this.Control_CommonControl_Camera.ChangeSessionCompleted;
            WVHttpMan.StartReceiveVideoStream(new VideoStreamParameter());
        }

        /// <summary>
        /// AdminSetの登録が完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="code">状態コード</param>
        /// <param name="items">コマンドのランプ名の配列</param>
        /// <param name="values">コマンドの値の配列</param>
        private void AdminSetCompleted(Selnevel.Common.NetWork.AdminSet.AdminSetManager.Code code, string[] items, string[] values) {
            // Result of the Set from Control_Button_Save_Click; only Normal goes on to Save, whose
            // result arrives in AdminSaveCompleted.
            switch (code) {
            case AdminSetManager.Code.Unauthorized:
                ((App)App.Current).AdminSetMan = null;
                ((App)App.Current).WVHttpMan = null;
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged);
                break;
            case AdminSetManager.Code.ServiceUnavailable:
                //使用しない処理
                break;
            case AdminSetManager.Code.Normal:
                //設定を保存
                AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
                adminSetMan.Save();
                break;
            // A conflict drops only the admin manager before disabling.
            case AdminSetManager.Code.Conflict:
                ((App)App.Current).AdminSetMan = null;
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_Conflict);
                break;
            case AdminSetManager.Code.InsufficientPrivilege:
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege);
                break;
            default:
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Connection);
                break;
            }
        }

        /// <summary>
        /// AdminSetのSave処理が完了した際に呼び出されるメソッドです。
        /// </summary>
        /// <param name="code">状態コードを格納しているオブジェクト</param>
        private void AdminSaveCompleted(AdminSetManager.Code code) {
            // Normal ends the save on the UI thread, disables Save until an edit makes a control
            // dirty again, and marks the settings as saved.
            switch (code) {
            case AdminSetManager.Code.Normal:
                this.Dispatcher.Invoke(new CommunicationCompleted(this.SaveCompleted));
                this.Control_Button_Save.IsEnabled = false;
                ((App)App.Current).IsSavedSetting = true;
                break;
            case AdminSetManager.Code.Conflict:
                ((App)App.Current).AdminSetMan = null;
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_Conflict);
                break;
            case AdminSetManager.Code.InsufficientPrivilege:
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege);
                break;
            case AdminSetManager.Code.Unauthorized:
                ((App)App.Current).AdminSetMan = null;
                ((App)App.Current).WVHttpMan = null;
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged);
                break;
            case AdminSetManager.Code.NotFound:
            case AdminSetManager.Code.ServerError:
            case AdminSetManager.Code.ServiceNotFound:
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Connection);
                break;
            // Only this branch also clears IsSavedSetting before disabling.
            default:
                ((App)App.Current).IsSavedSetting = false;
                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Error_Connection);
                break;
            }
        }

        /// <summary>
        /// Opencgiの接続の際に発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="exception">検出された例外</param>
        private void OpenCameraServerExcept(System.Exception exception) {

            // An HTTP 401 or 407 on opening keeps both managers and reopens the login control,
            // whose result arrives in LoginWindowClosed; every other error drops the managers and
            // goes to NetworkExcept with isOpenCGI set.
            if (exception is WebException) {
                HttpWebResponse response = ((WebException)exception).Response as HttpWebResponse;
                if (response != null) {
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                        this.Control_CommonControl_Camera.CloseAdminControl();
                        this.Control_StackPanel_Main.IsEnabled = false;
                        ViewRestrictMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_CameraAuthentication);
                        // The login control is opened through the dispatcher so it runs on the UI
                        // thread.
                        this.Dispatcher.Invoke(new System.Action(() => { this.Control_UserControl_LoginControl.Open(true); }));

                        return;
                    }
                }
            }
            ((App)App.Current).AdminSetMan = null;
            ((App)App.Current).WVHttpMan = null;
            this.NetworkExcept(exception, true);
        }

        /// <summary>
        /// AdminSetの開始処理で発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="code">ステータスコード</param>
        private void AdminException(AdminSetManager.Code code) {
            // Error_Connection is the message for every code other than InsufficientPrivilege and
            // Unauthorized.
            ViewRestrictMessageBox.MessageCode msg = ViewRestrictMessageBox.MessageCode.Error_Connection;

            // A Normal code, or no current application, shows nothing.
            if ((((App)App.Current) != null) && (code != AdminSetManager.Code.Normal)) {
                switch (code) {
                case AdminSetManager.Code.InsufficientPrivilege:
                    msg = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                    break;
                case AdminSetManager.Code.Unauthorized:
                    msg = ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged;
                    ((App)App.Current).AdminSetMan = null;
                    ((App)App.Current).WVHttpMan = null;
                    break;
                default:
                    break;
                }

                ((App)App.Current).ShowMessageAndDisabled(msg);
            }
        }

        /// <summary>
        /// AdminSetの開始処理で発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="code">ステータスコード</param>
        private void AdminOpenException(AdminSetManager.Code code) {
            // Unauthorized on opening asks for credentials again instead of disabling; other codes
            // fall back to AdminException.
            if (((App)App.Current) != null) {
                if (code == AdminSetManager.Code.Unauthorized) {
                    this.Control_CommonControl_Camera.CloseAdminControl();
                    this.Control_StackPanel_Main.IsEnabled = false;
                    ViewRestrictMessageBox.ShowMessage(((App) App.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_CameraAuthentication);
                    this.Dispatcher.Invoke(new System.Action(() => {this.Control_UserControl_LoginControl.Open(true);}));
                } else {
                    this.AdminException(code);
                }
            }
        }

        /// <summary>
        /// Network処理で発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="exception">検出された例外</param>
        private void NetworkExcept(System.Exception exception) {
            this.NetworkExcept(exception, false);
        }

        /// <summary>
        /// Network処理で発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="exception">検出された例外</param>
        /// <param name="isOpenCGI">opencgi通信に関わるものか</param>
        private void NetworkExcept(System.Exception exception, bool isOpenCGI) {
            // The first reported network error wins: isOccurredNetworkError is set before any
            // message, so later errors, and any error while the application is disconnecting,
            // return here silently.
            if ((((App)App.Current) == null) || ((App)App.Current).IsDisconnecting || this.isOccurredNetworkError) {
                return;
            }
            this.isOccurredNetworkError = true;

            // Error_Connection stays the message unless a status below replaces it.
            ViewRestrictMessageBox.MessageCode msg = ViewRestrictMessageBox.MessageCode.Error_Connection;
            if (exception is WebException) {
                HttpWebResponse response = ((WebException)exception).Response as HttpWebResponse;
                if (response != null) {
                    // The HTTP status is checked first and the transport status second, so a
                    // Timeout or ReceiveFailure overrides what the HTTP check chose.
                    switch (response.StatusCode) {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        msg = ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged;
                        ((App)App.Current).AdminSetMan = null;
                        ((App)App.Current).WVHttpMan = null;
                        break;
                    case HttpStatusCode.Forbidden:
                        msg = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                    case HttpStatusCode.OK:
                        // A 200 response can still carry an error in the exception message: the
                        // three characters after the 17-character prefix are read, e.g. that
                        // prefix followed by 408 gives Warning_Conflict.
                        if (((WebException)exception).Message.StartsWith("Livescope-Status:")) {
                            switch (((WebException)exception).Message.Substring(17, 3)) {
                            case "408":
                                msg = ViewRestrictMessageBox.MessageCode.Warning_Conflict;
                                break;
                            case "507":
                                msg = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                break;
                            case "508":
                                // 508 maps to insufficient privilege only for errors from opening;
                                // otherwise Error_Connection stays.
                                if (isOpenCGI) {
                                    msg = ViewRestrictMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                }
                                break;
                            }
                        }

                        break;
                    default:
                        break;
                    }
                }

                // Timeout and TrustFailure also drop both managers, while ReceiveFailure keeps
                // them.
                switch (((WebException)exception).Status) {
                case WebExceptionStatus.Timeout:
                    msg = ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart;
                    ((App)App.Current).AdminSetMan = null;
                    ((App)App.Current).WVHttpMan = null;
                    break;
                case WebExceptionStatus.ReceiveFailure:
                    msg = ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart;
                    break;
                case WebExceptionStatus.TrustFailure:
                    ((App)App.Current).AdminSetMan = null;
                    ((App)App.Current).WVHttpMan = null;
                    break;
                }
            }

            ((App)App.Current).ShowMessageAndDisabled(msg);
        }

        /// <summary>
        /// パノラマ画像取得の開始処理で発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="exception">検出された例外</param>
        private void GetPanoramaImageExcept(System.Exception exception) {
            // A 404 for the panorama is not treated as an error: the panorama is cleared and the
            // load chain continues as if an empty image had arrived.
            if (exception is WebException) {
                HttpWebResponse response = ((WebException)exception).Response as HttpWebResponse;
                if (response != null) {
                    if (response.StatusCode == HttpStatusCode.NotFound) {
                        this.Control_CommonControl_Panorama.SetPanoramaImage(null);
                        this.GetPanoramaImageCompleted(null);
                        return;
                    }
                }
            }

            this.NetworkExcept(exception);
        }

        /// <summary>
        /// ControlRightのためのAdmin Set処理で発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="exception">検出された例外</param>
        private void ControlRightExcept(System.Exception exception) {
            // Only 401 and 407 are acted on; any other error while claiming control is ignored
            // here.
            if (exception is WebException) {
                HttpWebResponse response = ((WebException)exception).Response as HttpWebResponse;
                if (response != null) {
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                        ((App)App.Current).AdminSetMan = null;
                        ((App)App.Current).WVHttpMan = null;
                        ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged);
                    }
                }
            }
        }

        /// <summary>
        /// カメラの制御の際に発生した例外を処理するメソッドです。
        /// </summary>
        /// <param name="exception">検出された例外</param>
        private void ControlCameraExcept(System.Exception exception) {
            // Same rule as ControlRightExcept, for camera control requests.
            if (exception is WebException) {
                HttpWebResponse response = ((WebException)exception).Response as HttpWebResponse;
                if (response != null) {
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                        ((App)App.Current).AdminSetMan = null;
                        ((App)App.Current).WVHttpMan = null;
                        ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_PasswordChanged);
                    }
                }
            }
        }

        /// <summary>
        /// 非同期通信の初回読み込みの最後に呼び出されるメソッドです。
        /// </summary>
        private void FirstLoadCompleted() {
            // Clearing isFirstLoading stops the opening callbacks from running their first-load
            // branches again and enables the main panel; the settings panel waits until no reload
            // or save is in flight.
            this.isFirstLoading = false;
            this.Control_CommonControl_Camera.SetAdminControlFirstStatus(true);
            this.Control_StackPanel_Main.IsEnabled = true;

            if (!this.IsCommunicating) {
                this.Control_StackPanel_Settings.IsEnabled = true;

                // If focusing the remembered element leaves nothing focused, focus falls back to
                // the page content.
                if (Keyboard.Focus(currentKeyboardFocus) == null) {
                    Keyboard.Focus(this.Content as IInputElement);
                }
            }
        }

        /// <summary>
        /// 非同期通信の再読み込みの最後に呼び出されるメソッドです。
        /// </summary>
        private void ReloadCompleted() {
            // Same ending as FirstLoadCompleted for a reload, without touching the main panel.
            this.isReloading = false;

            if (!this.IsCommunicating) {
                this.Control_StackPanel_Settings.IsEnabled = true;

                if (Keyboard.Focus(currentKeyboardFocus) == null) {
                    Keyboard.Focus(this.Content as IInputElement);
                }
            }
        }

        /// <summary>
        /// 非同期通信の保存の最後に呼び出されるメソッドです。
        /// </summary>
        private void SaveCompleted() {
            // Also called directly by Control_Button_Save_Click when validation or the user stops
            // the save, so a cancelled save re-enables the panel.
            this.isSaving = false;

            if (!this.IsCommunicating) {
                this.Control_StackPanel_Settings.IsEnabled = true;

                if (Keyboard.Focus(currentKeyboardFocus) == null) {
                    Keyboard.Focus(this.Content as IInputElement);
                }
            }
        }

        /// <summary>
        /// カレントのプリセットの領域を確保するメソッドです。
        /// </summary>
        /// <param name="length">プリセットの数</param>
        private void SetCurrentPresetsLength(int length) {
            // Replaces the array, so earlier preset entries are discarded whenever a ra04 reply is
            // handled.
            this.currentPresets = new PresetInfo[length];
        }

        /// <summary>
        /// カレントのホーム位置の領域を確保するメソッドです。
        /// </summary>
        /// <param name="length">ホーム位置の数</param>
        private void SetCurrentHomesLength(int length) {
            // Replaces the array in the same way whenever a ra03 reply is handled.
            this.currentHomes = new HomeInfo[length];
        }

        /// <summary>
        /// カレントのプリセットの値をセットするメソッドです。
        /// </summary>
        /// <param name="info">プリセット情報クラス</param>
        /// <param name="presetNum">プリセットデータ番目</param>
        private void SetCurrentPreset(PresetInfo info, int presetNum) {
            // Negative indices are ignored; an index past the end grows the array, e.g. length 3
            // and presetNum 5 give length 6 with slots 3 and 4 left null.
            if (presetNum < 0) {
                return;
            }

            if (this.currentPresets.Length < presetNum + 1) {
                Array.Resize<PresetInfo>(ref this.currentPresets, presetNum + 1);
            }

            this.currentPresets[presetNum] = info;
        }

        /// <summary>
        /// カレントのホーム位置の値をセットするメソッドです。
        /// </summary>
        /// <param name="info">ホーム位置情報クラス</param>
        /// <param name="camNum">カメラのインデックス番目</param>
        private void SetCurrentHome(HomeInfo info, int camNum) {
            // Same index rules as SetCurrentPreset.
            if (camNum < 0) {
                return;
            }

            if (this.currentHomes.Length < camNum + 1) {
                Array.Resize<HomeInfo>(ref this.currentHomes, camNum + 1);
            }

            this.currentHomes[camNum] = info;
        }

        /// <summary>
        /// カメラのデジタルズームの値をセットするメソッドです。
        /// </summary>
        /// <param name="zoomLimitMin">デジタルズームの最小倍率</param>
        /// <param name="zoomLimitMax">デジタルズームの最大倍率</param>
        /// <param name="zoomDigital">現在のデジタルズームの状態</param>
        private void SetCurrentDigitalZoom(int zoomLimitMin, int zoomLimitMax, int zoomDigital) {
            // The cache is created on first use and each value replaces the stored one only when
            // it is not int.MinValue, so a partial report keeps the others.
            if (this.currentDigitalZoom == null) {
                this.currentDigitalZoom = new DigitalZoomInfo();
            }

            if (zoomLimitMin != int.MinValue) {
                this.currentDigitalZoom.ZoomLimitMin = zoomLimitMin;
            }

            if (zoomLimitMax != int.MinValue) {
                this.currentDigitalZoom.ZoomLimitMax = zoomLimitMax;
            }

            if (zoomDigital != int.MinValue) {
                this.currentDigitalZoom.ZoomDigital = zoomDigital;
            }
        }

        /// <summary>
        /// デジタルズームのオンオフのラベル表示を変更するメソッドです。
        /// </summary>
        /// <param name="zoomLimitMin">デジタルズームの最小倍率</param>
        /// <param name="zoomLimitMax">デジタルズームの最大倍率</param>
        /// <param name="zoomDigital">現在のデジタルズームの状態</param>
        private void UpdateDigitalZoomLabels(int zoomLimitMin, int zoomLimitMax, int zoomDigital) {
            // Reads the cache filled by SetCurrentDigitalZoom, which runs first on the same event;
            // the parameters themselves are not used.
            this.Control_Label_OnDZ.Visibility = this.currentDigitalZoom.IsActive ? Visibility.Visible : Visibility.Collapsed;
            this.Control_Label_OffDZ.Visibility = this.currentDigitalZoom.IsActive ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Image Stabilizerのオンオフのラベル表示を変更するメソッドです。
        /// </summary>
        /// <param name="isType">Image Stabilizerの種類</param>
        private void UpdateISTypeLabels(MainPage.ISTypeEnum isType) {
            // Exactly one of the three labels is visible for any enum value.
            this.Control_Label_OffIS.Visibility = (isType == MainPage.ISTypeEnum.Off) ? Visibility.Visible : Visibility.Collapsed;
            this.Control_Label_On1IS.Visibility = (isType == MainPage.ISTypeEnum.On1) ? Visibility.Visible : Visibility.Collapsed;
            this.Control_Label_On2IS.Visibility = (isType == MainPage.ISTypeEnum.On2) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 適用の結果に合わせて他のページのコントロールの編集を
        /// 有効にするメソッドです。
        /// </summary>
        /// <param name="sender">イベントの発火元</param>
        private void EnablePageControlsByApplyButton(ApplyViewRestrictControl sender) {
            // IsApply gates all six edges, the panorama and the preview button together.
            bool isApply = this.Control_UserControl_Apply.IsApply;
            this.Control_UserControl_TopEdge.IsEnabled = isApply;
            this.Control_UserControl_BottomEdge.IsEnabled = isApply;
            this.Control_UserControl_LeftEdge.IsEnabled = isApply;
            this.Control_UserControl_RightEdge.IsEnabled = isApply;
            this.Control_UserControl_TeleEdge.IsEnabled = isApply;
            this.Control_UserControl_WideEdge.IsEnabled = isApply;
            this.Control_CommonControl_Panorama.IsEnabled = isApply;
            this.Control_Button_Preview.IsEnabled = isApply;
        }

        /// <summary>
        /// 再読み込みと保存のボタンのイネーブル状態を更新する
        /// メソッドです。
        /// </summary>
        /// <param name="sender">イベント設定先</param>
        private void UpdateSaveButtonEnable(object sender) {
            // Save is enabled when the apply control or any edge is dirty, and IsSavedSetting is
            // set to the opposite.
            bool isSaveButtonEnable = false;

            if (this.Control_UserControl_Apply.IsDirty) {
                isSaveButtonEnable = true;
            }
            else {
                EdgeControl[] edgeControls = {
                    this.Control_UserControl_TopEdge,
                    this.Control_UserControl_BottomEdge,
                    this.Control_UserControl_LeftEdge,
                    this.Control_UserControl_RightEdge,
                    this.Control_UserControl_TeleEdge,
                    this.Control_UserControl_WideEdge
                };

                for (int i = 0; i < edgeControls.Length; ++i) {
                    if (edgeControls[i].IsDirty) {
                        isSaveButtonEnable = true;
                        break;
                    }
                }
            }

            this.Control_Button_Save.IsEnabled = isSaveButtonEnable;
            ((App)App.Current).IsSavedSetting = !isSaveButtonEnable;
        }

        /// <summary>
        /// PanoramaControlの枠情報が変わった場合に反映させる
        /// メソッドです。
        /// </summary>
        /// <param name="info">枠情報</param>
        private void Control_CommonControl_Panorama_Changed(VisibleAreaInfo info) {
            this.Control_UserControl_TopEdge.Value = info.Top;
            this.Control_UserControl_BottomEdge.Value = info.Bottom;
            this.Control_UserControl_LeftEdge.Value = info.Left;
            this.Control_UserControl_RightEdge.Value = info.Right;
            this.Control_UserControl_TeleEdge.Value = info.Tele;
            this.Control_UserControl_WideEdge.Value = info.Wide;
        }

        /// <summary>
        /// 再読み込みのボタンのクリック時に呼び出されるメソッドです。
        /// </summary>
        /// <param name="sender">イベント発火先のオブジェクト</param>
        /// <param name="e">イベント発火時の引数</param>
        private void Control_Button_Load_Click(object sender, RoutedEventArgs e) {
            // Reload re-enters the AdminGetCompleted chain at visible-area index 0 and leaves the
            // settings panel disabled until ReloadCompleted.
            this.isReloading = true;
            this.Control_StackPanel_Settings.IsEnabled = false;

            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
            adminSetMan.Get(string.Format(VISIBLE_AREA_PARAM, 0).Split(','));
        }

        /// <summary>
        /// 表示枠のプレビューボタンのクリック時に呼び出されるメソッドです。
        /// </summary>
        /// <param name="sender">イベント発火先のオブジェクト</param>
        /// <param name="e">イベント発火時の引数</param>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e) {
            // The preview button validates all edges first; a take-in button skips validation and
            // instead pushes an edge apart from its partner when the pair has crossed.
            if (sender == this.Control_Button_Preview) {
                string message = string.Empty;
                ((App)App.Current).MsgBoxEx.HideModeless();
                if (this.CheckEdgeCtrlsValue(out message) != EdgeCheckResult.Normality) {
                    ViewRestrictMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_Preview, message);
                    return;
                }
            }
            else {
                // changeStep is a rounded-up share of the minimum zoom, three quarters for SXGA
                // and nine sixteenths otherwise, e.g. a minimum of 100 gives (300+3)/4 = 75 or
                // (900+15)/16 = 57.
                int currentZoomLimitMin = this.currentZoomMin;
                int changeStep = int.MinValue;
                if ((App.Current != null) && (((App)App.Current).VideoSeries == ImageSizeForVBAdminTools.VideoSeriesType.SXGA)) {
                    changeStep = (currentZoomLimitMin * 3 + 3) / 4;
                }
                else {
                    changeStep = (currentZoomLimitMin * 9 + 15) / 16;
                }

                // An unset left counts as Minimum and an unset right as Maximum, and the pair
                // counts as crossed when left is at or beyond right.
                int left = (this.Control_UserControl_LeftEdge.Value == int.MinValue) ? this.Control_UserControl_LeftEdge.Minimum : this.Control_UserControl_LeftEdge.Value;
                int right = (this.Control_UserControl_RightEdge.Value == int.MinValue) ? this.Control_UserControl_RightEdge.Maximum : this.Control_UserControl_RightEdge.Value;
                if (left >= right) {
                    // Taking in the right edge moves it to left plus the minimum zoom, capped at
                    // Maximum, e.g. left 500, right 300, minimum 100 give right 600; taking in the
                    // left edge mirrors this and is floored at Minimum.
                    if (sender == this.Control_UserControl_RightEdge.Control_Button_TakeIn) {
                        int newRight = left + currentZoomLimitMin;
                        newRight = (newRight > this.Control_UserControl_RightEdge.Maximum) ? this.Control_UserControl_RightEdge.Maximum : newRight;
                        this.Control_UserControl_RightEdge.Value = newRight;
                    }
                    else if (sender == this.Control_UserControl_LeftEdge.Control_Button_TakeIn) {
                        int newLeft = right - currentZoomLimitMin;
                        newLeft = (newLeft < this.Control_UserControl_LeftEdge.Minimum) ? this.Control_UserControl_LeftEdge.Minimum : newLeft;
                        this.Control_UserControl_LeftEdge.Value = newLeft;
                    }
                }

                // Vertically, unset top counts as Maximum and unset bottom as Minimum, and
                // crossing means bottom at or above top.
                int top = (this.Control_UserControl_TopEdge.Value == int.MinValue) ? this.Control_UserControl_TopEdge.Maximum : this.Control_UserControl_TopEdge.Value;
                int bottom = (this.Control_UserControl_BottomEdge.Value == int.MinValue) ? this.Control_UserControl_BottomEdge.Minimum : this.Control_UserControl_BottomEdge.Value;
                if (bottom >= top) {
                    // Top becomes bottom plus changeStep, capped at Maximum, e.g. bottom 1000 and
                    // step 57 give 1057; a bottom take-in sets bottom to top minus changeStep,
                    // floored at Minimum.
                    if (sender == this.Control_UserControl_TopEdge.Control_Button_TakeIn) {
                        int newTop = bottom + changeStep;
                        newTop = (newTop > this.Control_UserControl_TopEdge.Maximum) ? this.Control_UserControl_TopEdge.Maximum : newTop;
                        this.Control_UserControl_TopEdge.Value = newTop;
                    }
                    else if (sender == this.Control_UserControl_BottomEdge.Control_Button_TakeIn) {
                        int newBottom = top - changeStep;
                        newBottom = (newBottom < this.Control_UserControl_BottomEdge.Minimum) ? this.Control_UserControl_BottomEdge.Minimum : newBottom;
                        this.Control_UserControl_BottomEdge.Value = newBottom;
                    }
                }
            }

            // On every path that reaches here, the current control values, with int.MinValue for
            // unset edges, are drawn as the preview frame.
            VisibleAreaInfo info = new VisibleAreaInfo();
            info.IsApply = this.Control_UserControl_Apply.IsApply;
            info.Top = this.Control_UserControl_TopEdge.Value;
            info.Bottom = this.Control_UserControl_BottomEdge.Value;
            info.Left = this.Control_UserControl_LeftEdge.Value;
            info.Right = this.Control_UserControl_RightEdge.Value;
            info.Tele = this.Control_UserControl_TeleEdge.Value;
            info.Wide = this.Control_UserControl_WideEdge.Value;
            this.Control_CommonControl_Panorama.ChangePreviewFrame(info);
        }

        /// <summary>
        /// 保存のボタンのクリック時に呼び出されるメソッドです。
        /// </summary>
        /// <param name="sender">イベント発火先のオブジェクト</param>
        /// <param name="e">イベント発火時の引数</param>
        private void Control_Button_Save_Click(object sender, RoutedEventArgs e) {
            // isSaving is set and the panel disabled before validation; each early return calls
            // SaveCompleted to undo both.
            this.isSaving = true;
            this.Control_StackPanel_Settings.IsEnabled = false;
            ((App)App.Current).MsgBoxEx.HideModeless();

            string message = string.Empty;
            // Invalid format, range or ordering stops the save and shows the collected message.
            if (this.CheckEdgeCtrlsValue(out message) != EdgeCheckResult.Normality) {
                ViewRestrictMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_ApplySettingsWithInvalidSettings, message);
                this.SaveCompleted();
                return;
            }

            VisibleAreaInfo info = new VisibleAreaInfo();
            info.IsApply = this.Control_UserControl_Apply.IsApply;
            info.Top = this.Control_UserControl_TopEdge.Value;
            info.Bottom = this.Control_UserControl_BottomEdge.Value;
            info.Left = this.Control_UserControl_LeftEdge.Value;
            info.Right = this.Control_UserControl_RightEdge.Value;
            info.Tele = this.Control_UserControl_TeleEdge.Value;
            info.Wide = this.Control_UserControl_WideEdge.Value;
            // The frame being saved is drawn on the panorama before the preset and home check.
            this.Control_CommonControl_Panorama.ChangePreviewFrame(info);

            // Presets or the home outside the frame only warn: OK continues with the save and any
            // other answer cancels it.
            if (!this.IsPresetAndHomeInRange(info, out message)) {
                if (ViewRestrictMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Information_ApplySettingsWithOutsidePresetAndHome, message) != MessageBoxResult.OK) {
                    this.SaveCompleted();
                    return;
                }
            }

            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
            // Seven values in VISIBLE_AREA_PARAM order; the apply flag becomes 1 or 0, each set
            // edge is divided by 100 before formatting, e.g. 1550 becomes 15.5, and an unset edge
            // is sent as an empty string.
            string[] param = {
                info.IsApply ? "1" : "0",
                (info.Top == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString((double)info.Top / 100),
                (info.Bottom == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString((double)info.Bottom / 100),
                (info.Left == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString((double)info.Left / 100),
                (info.Right == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString((double)info.Right / 100),
                (info.Tele == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString((double)info.Tele / 100),
                (info.Wide == int.MinValue) ? string.Empty : DoubleForVBAdminTools.ConvertString((double)info.Wide / 100)
            };

            // Completion arrives in AdminSetCompleted; isSaving stays set until AdminSaveCompleted
            // reports Normal.
            adminSetMan.Set(string.Format(VISIBLE_AREA_PARAM, 0).Split(','), param);
        }

        /// <summary>
        /// 表示枠の内容チェック結果
        /// </summary>
        private enum EdgeCheckResult {
            /// <summary>
            /// 正常
            /// </summary>
            Normality = 1,
            /// <summary>
            /// 範囲外(エラー)
            /// </summary>
            OverRengeError = -1,
            /// <summary>
            /// フォーマット不正(エラー)
            /// </summary>
            FormatError = -4,
            /// <summary>
            /// 表示枠の内容チェック結果（整合性不正）
            /// </summary>
            ConsistencyError = -5
        }

        /// <summary>
        /// 表示枠の枠位置の内容チェック
        /// </summary>
        /// <param name="statusMessage">枠位置のエラーとならなかった時は空文字、エラーの時はフォーマットエラーの内容</param>
        /// <returns>表示枠の枠位置の内容チェック結果</returns>
        private EdgeCheckResult CheckEdgeCtrlsValue(out string statusMessage) {

            // Three stages run in order and the first stage with any error returns, so range and
            // ordering are checked only once every edge has a valid format; within a stage all
            // failing edges are listed, one per line.
            statusMessage = string.Empty;

            EdgeControl[] edgeControls = {
                this.Control_UserControl_TopEdge,
                this.Control_UserControl_BottomEdge,
                this.Control_UserControl_LeftEdge,
                this.Control_UserControl_RightEdge,
                this.Control_UserControl_TeleEdge,
                this.Control_UserControl_WideEdge
            };

            //フォーマットチェック
            for (int i = 0; i < edgeControls.Length; ++i) {
                // DropFraction is called on each well-formed edge before the later stages read its
                // value.
                if (edgeControls[i].IsRegularFormat) {
                    edgeControls[i].DropFraction();
                }
                else {
                    if (statusMessage.Length != 0) {
                        statusMessage += "\n";
                    }
                    // The message format comes from the application resources with the edge label
                    // inserted.
                    String formatErrorMessageFormatString = (String)Application.Current.FindResource("Other_FormatErrorStatusMessage");
                    statusMessage += String.Format(formatErrorMessageFormatString, edgeControls[i].Label);
                }
            }
            if (!String.IsNullOrEmpty(statusMessage)) {
                return EdgeCheckResult.FormatError;
            }

            //範囲チェック
            for (int i = 0; i < edgeControls.Length; ++i) {
                if (!(edgeControls[i].IsInsideRenge)) {
                    if (statusMessage.Length != 0) {
                        statusMessage += "\n";
                    }
                    String outSideErrorMessageFormatString = (String)Application.Current.FindResource("Other_OverRengeStatusMessage");
                    statusMessage += String.Format(outSideErrorMessageFormatString, edgeControls[i].Label);
                }
            }
            if (!String.IsNullOrEmpty(statusMessage)) {
                return EdgeCheckResult.OverRengeError;
            }

            //整合性チェック
            //上-下
            int top = this.Control_UserControl_TopEdge.Value;
            int bottom = this.Control_UserControl_BottomEdge.Value;
            // Top must be strictly above bottom, e.g. top 500 with bottom 500 fails; an unset edge
            // skips its pair check.
            if ((top != int.MinValue) && (bottom != int.MinValue) && (top <= bottom)) {
                if (statusMessage.Length != 0) {
                    statusMessage += "\n";
                }
                statusMessage += (String)Application.Current.FindResource("Other_TopBottomErrStatusMessage");
            }

            //左-右
            int left = this.Control_UserControl_LeftEdge.Value;
            int right = this.Control_UserControl_RightEdge.Value;
            // Left must be strictly below right.
            if ((left != int.MinValue) && (right != int.MinValue) && (left >= right)) {
                if (statusMessage.Length != 0) {
                    statusMessage += "\n";
                }
                statusMessage += (String)Application.Current.FindResource("Other_LeftRightErrStatusMessage");
            }

            //望遠-広角
            int tele = this.Control_UserControl_TeleEdge.Value;
            int wide = this.Control_UserControl_WideEdge.Value;
            // Tele may equal wide but must not exceed it.
            if ((tele != int.MinValue) && (wide != int.MinValue) && (tele > wide)) {
                if (statusMessage.Length != 0) {
                    statusMessage += "\n";
                }
                statusMessage += (String)Application.Current.FindResource("Other_TeleWideErrStatusMessage");
            }

            // Ordering errors from all three pairs are returned together.
            if (!String.IsNullOrEmpty(statusMessage)) {
                return EdgeCheckResult.ConsistencyError;
            }

            return EdgeCheckResult.Normality;
        }

        /// <summary>
        /// 適用時にプリセットとホーム位置が表示枠に存在するか
        /// </summary>
        /// <param name="info"></param>
        /// <param name="statusMessage">プリセットとホーム位置が表示枠内に存在しない時、その確認メッセージ内容</param>
        /// <returns>プリセットとホーム位置がすべて表示枠内に存在する時 true
        /// プリセットとホーム位置が一つでも表示枠にはみ出す存在の時 false</returns>
        private bool IsPresetAndHomeInRange(VisibleAreaInfo info, out string statusMessage) {
            // Only presets with CameraNum 0 and the first home entry are checked, and only when
            // the frame is applied.
            statusMessage = string.Empty;

            // 適用しない場合は範囲チェックしない
            if (!info.IsApply) {
                return true;
            }

            // presetAndHomes and message stay parallel: entry i of one is labelled by entry i of
            // the other, with the home last.
            List<PTZInfo> presetAndHomes = new List<PTZInfo>();
            List<string> message = new List<string>();

            // プリセット1番、ホーム位置のPanTiltZoom値をリストに登録
            for (int i = 0; i < this.currentPresets.Length; ++i) {
                if (this.currentPresets[i].CameraNum == 0) {
                    presetAndHomes.Add(this.currentPresets[i]);
                    String message_preset = (String)Application.Current.FindResource("Other_PresetNum");
                    // Preset labels are one-based, e.g. array index 0 is shown as preset 1.
                    message.Add(string.Format(message_preset, (i + 1).ToString()));
                }
            }

            presetAndHomes.Add(this.currentHomes[0]);
            String message_home = (string)Application.Current.FindResource("Other_HomeOfCamera");

            message.Add(message_home);

            PTZInfo ptzInfo;
            for (int i = 0; i < presetAndHomes.Count; ++i) {
                ptzInfo = presetAndHomes[i];
                // An entry with any unset pan, tilt or zoom is skipped; each set edge is then
                // compared with the entry's computed reach.
                if ((ptzInfo.Pan != int.MinValue) && (ptzInfo.Tilt != int.MinValue) && (ptzInfo.Zoom != int.MinValue)) {
                    // 枠の上が指定されていればPan, Tilt, Zoomの値で計算した値との関係をチェック
                    if (info.Top != int.MinValue) {
                        // The upper reach is tilt plus a rounded-up share of zoom, 3/8 for SXGA
                        // and 9/32 otherwise, e.g. tilt 0 and zoom 4000 give (12000+7)/8 = 1500 or
                        // (36000+31)/32 = 1125; a top below that is reported.
                        int calcTop = 0;
                        if ((App.Current != null) && (((App)App.Current).VideoSeries == ImageSizeForVBAdminTools.VideoSeriesType.SXGA)) {
                            calcTop = ptzInfo.Tilt + (ptzInfo.Zoom * 3 + 7) / 8;
                        }
                        else {
                            calcTop = ptzInfo.Tilt + (ptzInfo.Zoom * 9 + 31) / 32;
                        }

                        if (info.Top < calcTop) {
                            if (statusMessage.Length != 0) {
                                statusMessage += "\n";
                            }
                            statusMessage += message[i] + " : ";
                            String tiltTopErrMessageFormat = (String)Application.Current.FindResource("Other_TiltTopErrorStatusMessage");
                            statusMessage += string.Format(tiltTopErrMessageFormat,
                                                      DoubleForVBAdminTools.ConvertString((double)ptzInfo.Tilt / 100, true),
                                                      DoubleForVBAdminTools.ConvertString((double)ptzInfo.Zoom / 100, true),
                                                      DoubleForVBAdminTools.ConvertString((double)calcTop / 100, true));
                        }
                    }

                    // 枠の下が指定されていればPan, Tilt, Zoomの値で計算した値との関係をチェック
                    if (info.Bottom != int.MinValue) {
                        // The lower reach subtracts the same share from tilt, and a bottom above
                        // it is reported.
                        int calcBottom = 0;
                        if ((App.Current != null) && (((App)App.Current).VideoSeries == ImageSizeForVBAdminTools.VideoSeriesType.SXGA)) {
                            calcBottom = ptzInfo.Tilt - (ptzInfo.Zoom * 3 + 7) / 8;
                        }
                        else {
                            calcBottom = ptzInfo.Tilt - (ptzInfo.Zoom * 9 + 31) / 32;
                        }

                        if (info.Bottom > calcBottom) {
                            if (statusMessage.Length != 0) {
                                statusMessage += "\n";
                            }
                            statusMessage += message[i] + " : ";
                            String tiltBottomErrMessageFormat = (String)Application.Current.FindResource("Other_TiltBottomErrorStatusMessage");
                            statusMessage += string.Format(tiltBottomErrMessageFormat,
                                                       DoubleForVBAdminTools.ConvertString((double)ptzInfo.Tilt / 100, true),
                                                       DoubleForVBAdminTools.ConvertString((double)ptzInfo.Zoom / 100, true),
                                                       DoubleForVBAdminTools.ConvertString((double)calcBottom / 100, true));
                        }
                    }

                    // 枠の左が指定されていればPan, Tilt, Zoomの値で計算した値との関係をチェック
                    if (info.Left != int.MinValue) {
                        // Horizontal reach is half the zoom rounded up, e.g. pan 1000 and zoom
                        // 4001 give 1000 - 2001 = -1001; a left edge greater than that is
                        // reported.
                        int calcLeft = ptzInfo.Pan - (ptzInfo.Zoom + 1) / 2;
                        if (info.Left > calcLeft) {
                            if (statusMessage.Length != 0) {
                                statusMessage += "\n";
                            }
                            statusMessage += message[i] + " : ";
                            String panLeftErrMessageFormat = (String)Application.Current.FindResource("Other_PanLeftErrorStatusMessage");
                            statusMessage += string.Format(panLeftErrMessageFormat,
                                                      DoubleForVBAdminTools.ConvertString((double)ptzInfo.Pan / 100, true),
                                                      DoubleForVBAdminTools.ConvertString((double)ptzInfo.Zoom / 100, true),
                                                      DoubleForVBAdminTools.ConvertString((double)calcLeft / 100, true));
                        }
                    }

                    // 枠の右が指定されていればPan, Tilt, Zoomの値で計算した値との関係をチェック
                    if (info.Right != int.MinValue) {
                        // A right edge smaller than pan plus the same half is reported.
                        int calcRight = ptzInfo.Pan + (ptzInfo.Zoom + 1) / 2;
                        if (info.Right < calcRight) {
                            if (statusMessage.Length != 0) {
                                statusMessage += "\n";
                            }
                            statusMessage += message[i] + " : ";
                            String panRightErrMessageFormat = (String)Application.Current.FindResource("Other_PanRightErrorStatusMessage");
                            statusMessage += string.Format(panRightErrMessageFormat,
                                                      DoubleForVBAdminTools.ConvertString((double)ptzInfo.Pan / 100, true),
                                                      DoubleForVBAdminTools.ConvertString((double)ptzInfo.Zoom / 100, true),
                                                      DoubleForVBAdminTools.ConvertString((double)calcRight / 100, true));
                        }
                    }

                    // 枠の望遠が指定されていればZoomの値との関係をチェック
                    if ((info.Tele != int.MinValue) && (info.Tele > ptzInfo.Zoom)) {
                        // Reached when tele exceeds the entry's zoom; the message shows that zoom.
                        if (statusMessage.Length != 0) {
                            statusMessage += "\n";
                        }
                        statusMessage += message[i] + " : ";
                        String zoomTeleErrMessageFormat = (String)Application.Current.FindResource("Other_ZoomTeleErrorStatusMessage");
                        statusMessage += string.Format(zoomTeleErrMessageFormat,
                                                  DoubleForVBAdminTools.ConvertString((double)ptzInfo.Zoom / 100, true));
                    }

                    // 枠の広角が指定されていればZoomの値との関係をチェック
                    if ((info.Wide != int.MinValue) && (info.Wide < ptzInfo.Zoom)) {
                        // Reached when wide is below the entry's zoom.
                        if (statusMessage.Length != 0) {
                            statusMessage += "\n";
                        }
                        statusMessage += message[i] + " : ";
                        String zoomWideErrMessageFormat = (String)Application.Current.FindResource("Other_ZoomWideErrorStatusMessage");
                        statusMessage += string.Format(zoomWideErrMessageFormat,
                                                  DoubleForVBAdminTools.ConvertString((double)ptzInfo.Zoom / 100, true));
                    }
                }
            }

            // Any collected line means at least one entry fell outside the frame.
            if (string.IsNullOrEmpty(statusMessage)) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// キーボードフォーカスコントロールを更新する
        /// メソッドです。
        /// </summary>
        /// <param name="sender">イベント設定先</param>
        /// <param name="e">イベント引数</param>
        private void UpdateCurrentKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // Focus is recorded only while nothing is in flight, so focus moved by disabled panels
            // during communication does not replace the element the *Completed methods restore.
            if (!this.IsCommunicating) {
                this.currentKeyboardFocus = Keyboard.FocusedElement;
            }
        }

        /// <summary>
        /// Result of the login control: OK rebuilds both managers from the entered data and
        /// restarts loading through Page_Loaded, while cancel stores the host and user names with
        /// empty passwords and disables the application.
        /// </summary>
        private void LoginWindowClosed(bool isOK) {
            if (isOK) {
                if (this.Control_UserControl_LoginControl.IsProxyAuthVersion) {
                    int portNumber = 0;
                    // With proxy authentication the port must parse as 1 to 65535; otherwise a
                    // warning is shown and the login control is reopened without reconnecting.
                    if (!int.TryParse(this.Control_UserControl_LoginControl.PortNumber, out portNumber) || portNumber < 1 || 65535 < portNumber) {
                        this.Dispatcher.Invoke(new System.Action(() => { ViewRestrictMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, ViewRestrictMessageBox.MessageCode.Warning_CouldNotConnect); }));
                        this.Dispatcher.Invoke(new System.Action(() => { this.Control_UserControl_LoginControl.Open(); }));
                        return;
                    }
                }

                // The camera and video control delegates are cleared before the new managers are
                // created.
                this.Control_CommonControl_Camera.ClaimControlRight = null;
                this.Control_CommonControl_Camera.YieldControlRight = null;
                this.Control_CommonControl_Camera.CtrlCamera = null;
                this.Control_CommonControl_Video.ControlCamera = null;
                this.Control_CommonControl_Camera.ChangeSession = null;

                // The port is appended as host:port only when one was entered, e.g. a host with
                // 8080 gives host:8080. This object is kept until the admin session opens or
                // camera information arrives, where it is stored and cleared.
                this.connectionDataForReconnect = new ConnectionData {
                    HostName = this.Control_UserControl_LoginControl.HostName + (String.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? String.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                     ConnectType = this.Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.NonSSL,
                     UserName = this.Control_UserControl_LoginControl.UserName,
                     Password = this.Control_UserControl_LoginControl.Password,
                     ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                     ProxyPassword = this.Control_UserControl_LoginControl.ProxyPassword,
                     CamType = ((App)App.Current).CameraType
                };

                ((App)App.Current).AdminSetMan = new AdminSetManager(this.connectionDataForReconnect);
                ((App)App.Current).WVHttpMan = new WVHttpManager(this.connectionDataForReconnect);
                ((App)App.Current).MainWindow.Title = ((App)App.Current).MsgBoxEx.Caption + " - " + this.connectionDataForReconnect.HostNameForWindowTitle;

                // The main panel stays disabled until FirstLoadCompleted enables it.
                this.Control_StackPanel_Main.IsEnabled = false;
                Page_Loaded(null, null);
            }
            else {
                // Passwords are blanked before this connection data is stored.
                ConnectionData connectionData = new ConnectionData {
                    HostName = this.Control_UserControl_LoginControl.HostName + (String.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? String.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                    ConnectType = this.Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.SSL : ConnectionData.ConnectionType.NonSSL,
                    UserName = String.IsNullOrEmpty(this.Control_UserControl_LoginControl.UserName) ? String.Empty : this.Control_UserControl_LoginControl.UserName,
                    Password = String.Empty,
                    ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = String.Empty,
                    CamType = ((App)App.Current).CameraType
                };
                connectionData.SetConnectionData();

                ((App)App.Current).ShowMessageAndDisabled(ViewRestrictMessageBox.MessageCode.Warning_UrgedRestart);
            }
        }

        /// <summary>
        /// 非同期通信の最後に呼び出されるメソッドのデリゲート先です。
        /// </summary>
        private delegate void CommunicationCompleted();

        /// <summary>
        /// Delegate shapes for the private events above; each event is invoked through
        /// Dispatcher.Invoke with matching arguments.
        /// </summary>
        private delegate void UpdateCurrentTotalNumberCompleted(int totalNumber);
        private delegate void UpdateCurrentPresetCompleted(PresetInfo info, int presetNum);
        private delegate void UpdateCurrentHomeCompleted(HomeInfo info, int camNum);
        private delegate void UpdateCurrentDigitalZoomCompleted(int zoomLimitMin, int zoomLimitMax, int zoomDigital);
        private delegate void UpdateCurrentISTypeCompleted(MainPage.ISTypeEnum isType);

        /// <summary>
        /// Digital zoom cache whose fields stay at int.MinValue until reported.
        /// </summary>
        private class DigitalZoomInfo {
            public bool IsActive {
                get {
                    // Active only when min differs from max, digital is above min and digital is
                    // not above max, e.g. min 100, max 400, digital 200 is active while digital
                    // 100 is not.
                    return !(this.ZoomLimitMin == this.ZoomLimitMax) && !(this.ZoomLimitMin >= this.ZoomDigital) && !(this.ZoomDigital > this.ZoomLimitMax);
                }
            }

            public int ZoomLimitMin = int.MinValue;
            public int ZoomLimitMax = int.MinValue;
            public int ZoomDigital = int.MinValue;

            public DigitalZoomInfo() {
            }
        }

        /// <summary>
        /// Image Stabilizerの種類
        /// </summary>
        private enum ISTypeEnum {
            /// <summary>
            /// Image Stabilizerが効かない
            /// </summary>
            Off = 0,
            /// <summary>
            /// Image Stabilizerが効く場合、あるいはInt.Unknownが指定された場合
            /// </summary>
            On1 = 1,
            /// <summary>
            /// Image Stabilizer2
            /// </summary>
            On2 = 2
        }

        /// <summary>
        /// カレントのティルト角度最小最大値
        /// </summary>
        private int currentTiltMinValue;

        /// <summary>
        /// カレントのティルト角度最小最大値
        /// </summary>
        private int currentTiltMaxValue;

        /// <summary>
        /// カレントのズーム倍率最小値
        /// </summary>
        private int currentZoomMin;

        /// <summary>
        /// プリセットの総数
        /// </summary>
        private int totalPresetNumber;

        /// <summary>
        /// 表示するカメラの台数
        /// </summary>
        private int totalCameraNumber;

        /// <summary>
        /// プリセットの状態
        /// </summary>
        private PresetInfo[] currentPresets;

        /// <summary>
        /// ホーム位置情報
        /// </summary>
        private HomeInfo[] currentHomes;

        /// <summary>
        /// デジタルズームの情報
        /// </summary>
        private DigitalZoomInfo currentDigitalZoom;

        /// <summary>
        /// Login data waiting to be stored; set in LoginWindowClosed and cleared once stored after
        /// a successful reconnect.
        /// </summary>
        private ConnectionData connectionDataForReconnect;

        /// <summary>
        /// Each flag belongs to one operation and is cleared by its *Completed method;
        /// IsCommunicating combines them.
        /// </summary>
        private bool isFirstLoading;
        private bool isReloading;
        private bool isSaving;

        /// <summary>
        /// カレントのキーボードフォーカスコントロール
        /// </summary>
        private IInputElement currentKeyboardFocus;

        /// <summary>
        /// Set by the first reported network error so later ones are not shown.
        /// </summary>
        private bool isOccurredNetworkError;
    }
}
