/*
 * Provides the pan, tilt and zoom buttons, the wheel zoom, the video pause toggle and the
 * display-size selection. It does no networking itself: the page supplies delegates to claim and
 * yield the control right, send camera commands, change the session and read the last camera
 * values. A move reads the current pan, tilt and zoom, builds a step relative to them, claims the
 * control right once if needed and sends the command. The control starts disabled until
 * SetAdminControlFirstStatus enables it, and CloseAdminControl disables it and gives a claimed
 * right back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// カメラのパン・チルト・ズームの操作、映像の一時停止と表示サイズの選択
    /// カメラとのやり取りはページが設定するデリゲートで行う。
    /// </summary>
    public class CameraControl : UserControl
    {
        #region デリゲート

        /// <summary>映像の一時停止・再開の通知</summary>
        public delegate void ScreenLockDelegate(bool isLock);

        /// <summary>映像の表示サイズの変更の通知</summary>
        public delegate void ScreenResizeDelegate(int width, int height);

        /// <summary>制御権の要求(要求を送れたかを返す)</summary>
        public delegate bool ClaimControlRightDelegate();

        /// <summary>制御権の解放</summary>
        public delegate void YieldControlRightDelegate();

        /// <summary>カメラの制御</summary>
        public delegate void ControlCameraDelegate(ControlCameraParameter cameraParam);

        /// <summary>セッションの映像サイズの変更</summary>
        public delegate void ChangeSessionDelegate(ControlSessionParameter sessionParam);

        /// <summary>最後に受信したカメラ情報の値の取得</summary>
        public delegate object[] GetLastCameraInformationArrayDelegate(string[] names, Type[] types, out CameraInformation.CameraOperator[] operators);

        /// <summary>映像の一時停止・再開</summary>
        public event ScreenLockDelegate ScreenLock;

        /// <summary>映像の表示サイズの変更</summary>
        public event ScreenResizeDelegate ScreenResize;

        /// <summary>制御権の要求</summary>
        public ClaimControlRightDelegate ClaimControlRight;

        /// <summary>制御権の解放</summary>
        public YieldControlRightDelegate YieldControlRight;

        /// <summary>カメラの制御</summary>
        public ControlCameraDelegate CtrlCamera;

        /// <summary>セッションの映像サイズの変更</summary>
        public ChangeSessionDelegate ChangeSession;

        /// <summary>最後に受信したカメラ情報の値の取得</summary>
        public GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        #endregion

        /// <summary>表示サイズの選択肢</summary>
        private static readonly Size[] DISPLAY_SIZES = { new Size(320, 240), new Size(640, 480), new Size(960, 720) };

        /// <summary>表示サイズの選択</summary>
        private readonly ComboBox imageSize = new ComboBox { Name = "Control_ComboBox_ImageSize", Margin = new Thickness(2) };
        /// <summary>セッションの表示</summary>
        private readonly TextBlock session = new TextBlock { Name = "Control_TextBlock_Session", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };

        /// <summary>制御権を要求したか</summary>
        private bool isClaimed;

        /// <summary>カメラ種別</summary>
        public ConnectionData.CameraType CamType { get; set; }

        /// <summary>
        /// 操作のボタンと表示サイズの選択を作り、操作できない状態にする
        /// </summary>
        public CameraControl()
        {
            // Lays out one horizontal row: six move buttons, the pause toggle, the size combo box
            // and the session text.
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            // The arguments are pan, tilt and zoom steps. Left is pan -1, Up is tilt +1, and Tele
            // is zoom -1, which CreateMove turns into a zoom value multiplied by 4/5.
            this.AddMoveButton(panel, "Common_Camera_Left", -1, 0, 0);
            this.AddMoveButton(panel, "Common_Camera_Right", 1, 0, 0);
            this.AddMoveButton(panel, "Common_Camera_Up", 0, 1, 0);
            this.AddMoveButton(panel, "Common_Camera_Down", 0, -1, 0);
            this.AddMoveButton(panel, "Common_Camera_Tele", 0, 0, -1);
            this.AddMoveButton(panel, "Common_Camera_Wide", 0, 0, 1);
            ToggleButton screenLock = new ToggleButton { Name = "Control_ToggleButton_ScreenLock", Margin = new Thickness(2), MinWidth = 60 };
            screenLock.SetResourceReference(ContentControl.ContentProperty, "Common_Camera_ScreenLock");
            // IsChecked is a nullable bool, so comparing with true turns a null state into false.
            screenLock.Click += (sender, e) => this.ScreenLock?.Invoke(screenLock.IsChecked == true);
            panel.Children.Add(screenLock);
            foreach (Size size in DISPLAY_SIZES)
            {
                this.imageSize.Items.Add(size.Width + "x" + size.Height);
            }
            // Index 1 selects 640x480. It is set before SelectionChanged is subscribed, so this
            // first selection does not call ResizeScreen.
            this.imageSize.SelectedIndex = 1;
            this.imageSize.SelectionChanged += (sender, e) => this.ResizeScreen();
            panel.Children.Add(this.imageSize);
            panel.Children.Add(this.session);
            this.Content = panel;
            // The control stays disabled until SetAdminControlFirstStatus enables it.
            this.IsEnabled = false;
        }

        /// <summary>
        /// カメラを動かすボタン(キャプションのリソースと、パン・チルト・ズームの向き)を加える
        /// </summary>
        private void AddMoveButton(Panel panel, string captionKey, int pan, int tilt, int zoom)
        {
            // Substring(14) removes the 14-character prefix "Common_Camera_", so
            // "Common_Camera_Left" becomes "Control_Button_Left". A key shorter than 14 characters
            // would make Substring throw.
            Button button = new Button { Name = "Control_Button_" + captionKey.Substring(14), Margin = new Thickness(2), MinWidth = 48 };
            button.SetResourceReference(ContentControl.ContentProperty, captionKey);
            // Each lambda captures its own pan, tilt and zoom values, so every button keeps its
            // own direction.
            button.Click += (sender, e) => this.Move(pan, tilt, zoom);
            panel.Children.Add(button);
        }

        #region 操作

        /// <summary>
        /// 設定の読み込みを終えたときの操作の可否を設定する
        /// </summary>
        /// <param name="isEnabled">操作を有効にするか</param>
        public void SetAdminControlFirstStatus(bool isEnabled)
        {
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// 操作を無効にし、制御権を解放する
        /// </summary>
        public void CloseAdminControl()
        {
            this.IsEnabled = false;
            // The right is yielded only if an earlier claim succeeded. The flag is cleared either
            // way, so the next Move claims again.
            if (this.isClaimed && this.YieldControlRight != null)
            {
                this.YieldControlRight();
            }
            this.isClaimed = false;
        }

        /// <summary>
        /// カメラが決めた映像サイズを表示する
        /// </summary>
        public void ChangeSessionCompleted(SessionInformation sessionInfo)
        {
            // Dispatcher.Invoke runs the update on the control's UI thread whichever thread
            // reports the session, and the displayed text is the size the camera chose, such as
            // "640x480".
            this.Dispatcher.Invoke(new Action(() => this.session.Text = sessionInfo.VidType.Width + "x" + sessionInfo.VidType.Height));
        }

        /// <summary>
        /// ホイールでズームする(奥へ回すと望遠)
        /// </summary>
        public void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.IsEnabled)
            {
                // A positive Delta means the wheel was turned away from the user, which maps to
                // zoom -1 (tele); a negative Delta maps to wide. Nothing happens while the control
                // is disabled.
                this.Move(0, 0, e.Delta > 0 ? -1 : 1);
            }
        }

        /// <summary>
        /// 選択した表示サイズを映像に伝える
        /// </summary>
        private void ResizeScreen()
        {
            // The combo items were added in DISPLAY_SIZES order, so SelectedIndex indexes that
            // array directly.
            Size size = DISPLAY_SIZES[this.imageSize.SelectedIndex];
            this.ScreenResize?.Invoke((int)size.Width, (int)size.Height);
            // The same size goes both to the local video display through ScreenResize and to the
            // camera session through ChangeSession.
            this.ChangeSession?.Invoke(new ControlSessionParameter { VidType = new VideoType { Width = (int)size.Width, Height = (int)size.Height } });
        }

        /// <summary>
        /// 現在の位置から動かす(制御権がなければ先に要求する)
        /// </summary>
        private void Move(int pan, int tilt, int zoom)
        {
            // CreateMove returns null when no reader delegate is set or the last values are not
            // all integers; in that case nothing is claimed or sent.
            ControlCameraParameter param = CreateMove(this.GetLastCameraInformationArray, pan, tilt, zoom);
            if (param == null || this.CtrlCamera == null)
            {
                return;
            }
            // The right is claimed only once. If ClaimControlRight returns false, isClaimed stays
            // false and the next Move tries again, but the command below is still sent.
            if (!this.isClaimed && this.ClaimControlRight != null)
            {
                this.isClaimed = this.ClaimControlRight();
            }
            this.CtrlCamera(param);
        }

        /// <summary>
        /// 現在の位置から画角の 1/4 ずつ動かす制御(ズームは 4/5 倍・5/4 倍)を作る
        /// </summary>
        /// <returns>制御(カメラ情報がなければ null)</returns>
        internal static ControlCameraParameter CreateMove(GetLastCameraInformationArrayDelegate getInformation, int pan, int tilt, int zoom)
        {
            if (getInformation == null)
            {
                return null;
            }
            CameraInformation.CameraOperator[] operators;
            // The values come from the last received camera information, not from a new request,
            // so the step is relative to the most recently reported position.
            object[] values = getInformation(new[] { "c.1.pan", "c.1.tilt", "c.1.zoom" }, new[] { typeof(int), typeof(int), typeof(int) }, out operators);
            // An is-int test is also false for null, so any missing value stops the move.
            if (!(values[0] is int && values[1] is int && values[2] is int))
            {
                return null;
            }
            // The pan and tilt step is a quarter of the current zoom value, using integer
            // arithmetic. For example, with pan 1000 and zoom 4000, Right gives 1000 + 4000/4 =
            // 2000. Tele gives 4000*4/5 = 3200 and Wide gives 5000. A small zoom truncates: with
            // zoom 3, Tele gives 12/5 = 2.
            int currentZoom = (int)values[2];
            return new ControlCameraParameter
            {
                Pan = ((int)values[0] + pan * currentZoom / 4).ToString(),
                Tilt = ((int)values[1] + tilt * currentZoom / 4).ToString(),
                Zoom = (zoom == 0 ? currentZoom : zoom < 0 ? currentZoom * 4 / 5 : currentZoom * 5 / 4).ToString()
            };
        }

        #endregion
    }
}
