/*
 * Wires the preset page, its child controls and the two shared network managers from App together
 * when the page first loads. Child controls get no manager references; they receive delegates to
 * WVHttpManager methods instead. Completions and failures from AdminSetManager and WVHttpManager
 * are routed back to handlers on the page and on the preset master control. Connecting to the
 * camera server is the last step, so every handler is in place before any result arrives.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.Preset
{
    public partial class MainPage
    {
        /// <summary>
        /// ページの読み込み時と再ログインの後の処理
        /// 通信の結果を受ける処理を登録し、カメラ操作のデリゲートを設定して、カメラサーバに接続する。
        /// 接続の完了(OpenCameraServerCompleted)から読み込みが続く。
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生パラメータ</param>
        private void Page_Title_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first so the registrations below happen only once, even if Loaded fires
            // again.
            this.Loaded -= this.Page_Title_Main_Loaded;
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
            PresetSettingMasterControl master = Control_UserControl_PresetSettingMasterCtrl;

            // プリセット設定用イベントの登録
            master.ReloadPresetSetting += new PresetSettingMasterControl.ReloadPresetSettingDelegate(ReloadPresetSetting);
            master.SavePresetSetting += new PresetSettingMasterControl.SavePresetSettingDelegate(SavePresetSetting);
            master.SavePresetTourSetting += new PresetSettingMasterControl.SavePresetTourSettingDelegate(SavePresetTourSetting);

            // カメラ制御用イベントの登録
            Control_CommonControl_CameraCtrl.ScreenLock += new CameraControl.ScreenLockDelegate(Control_CommonControl_VideoCtrl.ScreenLock);
            // Key events are taken in the tunnelling preview phase at page level, so the video
            // control sees them even when focus is inside another child.
            this.PreviewKeyDown += new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyDown);
            this.PreviewKeyUp += new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyUp);
            this.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(Control_CommonControl_VideoCtrl.OnGotKeyboardFocus);
            Control_CommonControl_CameraCtrl.ScreenResize += new CameraControl.ScreenResizeDelegate(Control_CommonControl_VideoCtrl.ScreenResize);
            // Both handlers run on each resize, in this order: the video control first, then App's
            // display-size change.
            Control_CommonControl_CameraCtrl.ScreenResize += new CameraControl.ScreenResizeDelegate(((App)Application.Current).ChangeDisplayImageSize);
            // Wheel input over the video is forwarded to the camera control.
            Control_CommonControl_VideoCtrl.PreviewMouseWheel += new MouseWheelEventHandler(Control_CommonControl_CameraCtrl.OnPreviewMouseWheel);

            Control_CommonControl_CameraCtrl.GetLastCameraInformationArray = wvHttpMan.GetLastCameraInformationArray;
            Control_CommonControl_VideoCtrl.GetLastCameraInformationArray = wvHttpMan.GetLastCameraInformationArray;
            // The master control's delegate takes the CameraInformation itself, so a lambda adapts
            // it to the instance method, while the camera and video controls take WVHttpManager's
            // method directly.
            master.GetLastCameraInformationArray = (CameraInformation cameraInfo, string[] items, Type[] types, out CameraInformation.CameraOperator[] operators) =>
                cameraInfo.GetLastCameraInformationArray(items, types, out operators);

            Control_CommonControl_CameraCtrl.ClaimControlRight = wvHttpMan.ClaimCameraControlRight;
            Control_CommonControl_CameraCtrl.YieldControlRight = wvHttpMan.YieldCameraControlRight;
            // The master only claims the control right, for preview; yielding stays with the
            // camera control.
            master.ClaimControlRight = wvHttpMan.ClaimCameraControlRight;

            Control_CommonControl_CameraCtrl.CtrlCamera = wvHttpMan.ControlCamera;
            Control_CommonControl_VideoCtrl.ControlCamera = wvHttpMan.ControlCamera;
            master.ControlCamera = wvHttpMan.ControlCamera;
            // The camera control starts session changes here and gets their result through
            // ChangeSessionCompleted, attached below.
            Control_CommonControl_CameraCtrl.ChangeSession = wvHttpMan.ChangeSession;

            // 通信結果の登録
            adminSetMan.OpenCompleted += AdminSetOpenCompleted;
            // AdminSetManager results go to page handlers, and its open failure has a handler
            // separate from camera-server failures.
            adminSetMan.OpenException += AdminOpenException;
            adminSetMan.GetCompleted += AdminGetCompleted;
            adminSetMan.SetCompleted += AdminSetCompleted;
            adminSetMan.SaveCompleted += AdminSaveCompleted;
            wvHttpMan.OpenCameraServerCompleted += OpenCameraServerCompleted;
            wvHttpMan.OpenCameraServerExcept += OpenCameraServerExcept;
            wvHttpMan.NetworkExcept += NetworkExcept;
            wvHttpMan.ControlRightExcept += ControlRightExcept;
            wvHttpMan.ControlCameraExcept += ControlCameraExcept;
            wvHttpMan.VideoImageCompleted += VideoImageCompleted;
            wvHttpMan.CameraInformationCompleted += CameraInformationCompleted;
            // The page's CameraInformationCompleted runs before the master's, because handlers
            // fire in subscription order.
            wvHttpMan.CameraInformationCompleted += master.CameraInformationCompleted;
            wvHttpMan.GetPanoramaImageCompleted += master.Control_UserControl_PresetSettingPanorama.SetPanoramaImage;
            // The panorama control receives the image before the page's own
            // GetPanoramaImageCompleted runs.
            wvHttpMan.GetPanoramaImageCompleted += GetPanoramaImageCompleted;
            wvHttpMan.GetPanoramaImageExcept += GetPanoramaImageExcept;
            wvHttpMan.ChangeSessionCompleted += Control_CommonControl_CameraCtrl.ChangeSessionCompleted;

            // カメラサーバへの接続
            wvHttpMan.OpenCameraServer();
        }
    }
}
