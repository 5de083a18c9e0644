/*
 * Connects the page to the two managers kept on the App and shared through App.Current. On load it
 * subscribes this page, the six edge controls, the apply control, the panorama and the video to
 * the managers' result events. It hands WVHttpManager methods to the camera and video controls as
 * delegates, then opens the camera server last. Settings replies whose item list matches the
 * visible-area parameter are parsed and drawn on the panorama as its preview frame.
 */
namespace Selnevel.AdminTool.ViewRestrict {
    using System.Windows;
    using Selnevel.Common.NetWork.AdminSet;
    using Selnevel.Common.NetWork.WVHttp;
    using Selnevel.Common.Tools;

    public partial class MainPage {
        /// <summary>
        /// ページの読み込み時と再ログインの後に呼び出されるメソッドです。
        /// 通信の結果を受けるメソッドを登録し、カメラ操作のデリゲートを設定して、カメラサーバーに接続します。
        /// 接続の完了(OpenCameraServerCompleted)から読み込みが続きます。
        /// </summary>
        /// <param name="sender">イベント発火先のオブジェクト</param>
        /// <param name="e">イベント発火時の引数</param>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Removing itself from Loaded means a later Loaded event, for example when the page is
            // shown again, does not run this method and register every handler a second time.
            this.Loaded -= this.Page_Loaded;
            AdminSetManager adminSetMan = ((App)App.Current).AdminSetMan;
            WVHttpManager WVHttpMan = ((App)App.Current).WVHttpMan;

            adminSetMan.OpenCompleted += this.AdminSetOpenCompleted;
            adminSetMan.OpenException += this.AdminOpenException;
            adminSetMan.GetCompleted += this.AdminGetCompleted;
            // GetCompleted carries several handlers, and a multicast event calls them in the order
            // they were added, so AdminGetCompleted runs before VisibleAreaReceived.
            adminSetMan.GetCompleted += this.VisibleAreaReceived;
            adminSetMan.SetCompleted += this.AdminSetCompleted;
            adminSetMan.SaveCompleted += this.AdminSaveCompleted;
            adminSetMan.GetCompleted += this.Control_UserControl_Apply.AdminGetSetCompleted;
            adminSetMan.SetCompleted += this.Control_UserControl_Apply.AdminGetSetCompleted;
            WVHttpMan.CameraInformationCompleted += this.CameraInformationCompleted;
            // Each edge control listens to both get and set replies through one handler, plus
            // camera information, so it refreshes after reads and writes alike.
            foreach (EdgeControl edge in new[] { this.Control_UserControl_TopEdge, this.Control_UserControl_BottomEdge, this.Control_UserControl_LeftEdge,
                                                 this.Control_UserControl_RightEdge, this.Control_UserControl_TeleEdge, this.Control_UserControl_WideEdge }) {
                adminSetMan.GetCompleted += edge.AdminGetSetCompleted;
                adminSetMan.SetCompleted += edge.AdminGetSetCompleted;
                WVHttpMan.CameraInformationCompleted += edge.CameraInformationCompleted;
            }

            WVHttpMan.OpenCameraServerCompleted += this.OpenCameraServerCompleted;
            WVHttpMan.OpenCameraServerExcept += this.OpenCameraServerExcept;
            WVHttpMan.NetworkExcept += this.NetworkExcept;
            WVHttpMan.ControlRightExcept += this.ControlRightExcept;
            WVHttpMan.ControlCameraExcept += this.ControlCameraExcept;
            WVHttpMan.GetPanoramaImageCompleted += this.Control_CommonControl_Panorama.SetPanoramaImage;
            WVHttpMan.GetPanoramaImageCompleted += this.GetPanoramaImageCompleted;
            WVHttpMan.GetPanoramaImageExcept += this.GetPanoramaImageExcept;
            WVHttpMan.CameraInformationCompleted += this.Control_CommonControl_Panorama.CameraInformationCompleted;
            WVHttpMan.CameraInformationCompleted += this.Control_CommonControl_Panorama.CameraInfoCompleted;
            WVHttpMan.VideoImageCompleted += this.Control_CommonControl_Video.VideoImageCompleted;
            // Removing before adding leaves exactly one subscription even if this method runs
            // again; removing a handler that was never added does nothing.
            this.Control_CommonControl_Panorama.ChangePreviewFrameCompleted -= this.Control_CommonControl_Panorama_Changed;
            this.Control_CommonControl_Panorama.ChangePreviewFrameCompleted += this.Control_CommonControl_Panorama_Changed;

            // The camera control only ever reaches the manager through these delegates, so they
            // must be set before any button or wheel input can be used.
            this.Control_CommonControl_Camera.ClaimControlRight = WVHttpMan.ClaimCameraControlRight;
            this.Control_CommonControl_Camera.YieldControlRight = WVHttpMan.YieldCameraControlRight;
            this.Control_CommonControl_Camera.CtrlCamera = WVHttpMan.ControlCamera;
            this.Control_CommonControl_Camera.ChangeSession = WVHttpMan.ChangeSession;
            this.Control_CommonControl_Camera.GetLastCameraInformationArray = WVHttpMan.GetLastCameraInformationArray;
            this.Control_CommonControl_Video.ControlCamera = WVHttpMan.ControlCamera;
            this.Control_CommonControl_Video.GetLastCameraInformationArray = WVHttpMan.GetLastCameraInformationArray;

            // The server is opened only after every handler is attached, so no completion or error
            // callback can fire before something is listening for it.
            WVHttpMan.OpenCameraServer();
        }

        /// <summary>
        /// 読み込んだ見える範囲制限の設定をパノラマに表示するメソッドです。
        /// </summary>
        /// <param name="code">状態コード</param>
        /// <param name="items">コマンドのランプ名の配列</param>
        /// <param name="values">コマンドの値の配列</param>
        private void VisibleAreaReceived(AdminSetManager.Code code, string[] items, string[] values) {
            // Only a Normal reply is used, and only when its item names joined with commas equal
            // VISIBLE_AREA_PARAM formatted with 0; any other GetCompleted reply is ignored here.
            if (code == AdminSetManager.Code.Normal && string.Join(",", items) == string.Format(VISIBLE_AREA_PARAM, 0)) {
                this.Control_CommonControl_Panorama.ChangePreviewFrame(VisibleAreaInfo.Parse(values));
            }
        }
    }
}
