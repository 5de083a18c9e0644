/*
 * Drives panorama shooting for one camera from a WPF page: it fetches and shows the panorama the
 * camera already stores, lets the user shoot a new one block by block (or retake one block, or
 * stop), and uploads the result. The page and a PanoramaTake instance coordinate through
 * PanoramaTake's currentAction field, which both sides set, and through events PanoramaTake raises
 * back into the page. Network results come from the WVHttpManager held by App. Its handlers are
 * attached once on Loaded, before OpenCameraServer is called, and the connection's completion
 * starts camera-information polling and the panorama fetch. Video frames are copied and handed to
 * PanoramaTake on the UI thread, and each finished block is redrawn. Register encodes the stitched
 * bitmap as JPEG and sends it, after which the stored panorama is fetched again.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.Panorama
{
    /// <summary>
    /// パノラマ撮影画面: カメラのパノラマ画像を表示し、パノラマを撮影(1ブロックの再撮影、中止)してカメラに登録する
    /// </summary>
    public partial class MainPage : Page
    {
        #region メンバ変数

        /// <summary>パノラマ撮影</summary>
        private readonly PanoramaTake panoramaTake = new PanoramaTake();

        /// <summary>撮影したパノラマ(見える範囲まで広げたもの)</summary>
        private WriteableBitmap panoramaBitmap;

        #endregion

        /// <summary>
        /// コンストラクタ: パノラマ撮影とパノラマ画像コントロールの通知を受ける処理を登録する
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();
            this.panoramaTake.OnTakePictureForMain += this.OnTakePictureForMain;
            this.panoramaTake.ErrorTakePicture += this.ErrorTakePicture;
            this.panoramaTake.SetUIByCameraControlRightState += this.SetUIByCameraControlRightState;
            this.Control_UserControl_PanoramaImage.PanoRetakeEvent += this.PanoRetakeEvent;
            // No panorama is loaded yet, so the center line starts from null;
            // GetPanoramaImageCompleted and ShowTakenPanorama later pass a real image.
            this.Control_UserControl_PanoramaImage.SetCenterLine(null);
        }

        #region 通信

        /// <summary>
        /// ページ読み込み時: 通信の結果を受ける処理を登録し、カメラサーバに接続する
        /// </summary>
        private void Page_Title_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first so the wiring below runs once; Loaded can fire again when the page
            // re-enters the visual tree, which would otherwise add every handler twice.
            this.Loaded -= this.Page_Title_Main_Loaded;
            WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
            wvHttpMan.OpenCameraServerCompleted += this.OpenCameraServerCompleted;
            wvHttpMan.OpenCameraServerExcept += this.NetworkExcept;
            wvHttpMan.NetworkExcept += this.NetworkExcept;
            // Multicast handlers run in the order they were added, so PanoramaTake receives each
            // camera information before FirstCameraInformationCompleted enables the buttons.
            wvHttpMan.CameraInformationCompleted += this.panoramaTake.CameraInformationCompleted;
            wvHttpMan.CameraInformationCompleted += this.FirstCameraInformationCompleted;
            wvHttpMan.ClaimControlRightCompleted += this.panoramaTake.ClaimControlRightCompleted;
            wvHttpMan.ControlRightExcept += this.panoramaTake.ControlRightExcept;
            wvHttpMan.YieldControlRightCompleted += this.panoramaTake.YieldControlRightCompleted;
            wvHttpMan.ControlCameraCompleted += this.panoramaTake.ControlCameraCompleted;
            wvHttpMan.ControlCameraExcept += this.NetworkExcept;
            wvHttpMan.VideoImageCompleted += this.VideoImageCompleted;
            wvHttpMan.GetPanoramaImageCompleted += this.GetPanoramaImageCompleted;
            wvHttpMan.GetPanoramaImageExcept += this.GetPanoramaImageExcept;
            wvHttpMan.SetPanoramaImageCompleted += this.SetPanoramaImageCompleted;
            // The connection is opened only after every handler is attached, so no completion or
            // failure is raised before the page listens for it.
            wvHttpMan.OpenCameraServer();
        }

        /// <summary>
        /// カメラサーバ接続完了: カメラ情報の取得を始め、カメラのパノラマ画像を取得する
        /// </summary>
        private void OpenCameraServerCompleted()
        {
            WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
            // Camera information requested here arrives through the CameraInformationCompleted
            // handlers attached on Loaded. The stored panorama is requested alongside it and may
            // answer 404 when none exists.
            wvHttpMan.StartGetCameraInformation(null, CameraInformation.CameraInformationType.VIDEO_PANO, 30);
            wvHttpMan.GetPanoramaImage(new PanoramaImageParameter());
        }

        /// <summary>
        /// 最初のカメラ情報の受信: 可動範囲が分かったので撮影できる状態にする
        /// </summary>
        private void FirstCameraInformationCompleted(CameraInformation cameraInfo)
        {
            ((App)Application.Current).WVHttpMan.CameraInformationCompleted -= this.FirstCameraInformationCompleted;
            // The handler has just removed itself, so this runs for the first camera information
            // only. False leaves Start enabled and Register disabled.
            this.SetUIByCameraControlRightState(false);
        }

        /// <summary>
        /// カメラのパノラマ画像を表示する(null ならまだ登録されていない)
        /// </summary>
        private void GetPanoramaImageCompleted(byte[] panoramaImageData)
        {
            WVPanoramaImage panoramaImage = new WVPanoramaImage();
            // Short-circuiting keeps setPanoramaJPEGData from seeing null; when the data is null
            // or fails to parse, the current display and center line are left as they are.
            if (panoramaImageData != null && panoramaImage.setPanoramaJPEGData(panoramaImageData))
            {
                this.Control_UserControl_PanoramaImage.Control_Image_ImgDisp.Source = panoramaImage.BitmapImage();
                this.Control_UserControl_PanoramaImage.SetCenterLine(panoramaImage);
            }
        }

        /// <summary>
        /// パノラマ画像の取得失敗(404 は登録なし)
        /// </summary>
        private void GetPanoramaImageExcept(Exception exception)
        {
            // Only a WebException carrying an HTTP response can be told apart. A 404 means the
            // camera stores no panorama and is handled like an empty result, while every other
            // failure, including one with no response, goes to NetworkExcept and ends the tool.
            HttpWebResponse response = exception is WebException ? ((WebException)exception).Response as HttpWebResponse : null;
            if (response != null && response.StatusCode == HttpStatusCode.NotFound)
            {
                this.GetPanoramaImageCompleted(null);
                return;
            }
            this.NetworkExcept(exception);
        }

        /// <summary>
        /// パノラマ画像の登録完了: 撮影時のカメラの設定に戻し、カメラのパノラマ画像を表示し直す
        /// </summary>
        private void SetPanoramaImageCompleted()
        {
            ((App)Application.Current).IsShowRecommendRegisterPanoramaMsg = false;
            // After a successful upload the arranged grid is hidden and FinishPanoramaTake
            // restores the camera. A fresh GetPanoramaImage then replaces the local bitmap view
            // with what the camera now stores.
            this.Control_UserControl_PanoramaImage.IsDispArrangedGridLine = false;
            this.panoramaTake.FinishPanoramaTake();
            ((App)Application.Current).WVHttpMan.GetPanoramaImage(new PanoramaImageParameter());
        }

        /// <summary>
        /// 映像の受信: JPEG をパノラマ撮影に渡す
        /// </summary>
        private void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            // The frame arrives as an unmanaged pointer and a size; it is copied into a managed
            // array here, on the calling thread, before anything is queued.
            byte[] jpeg = new byte[jpegDataSize];
            Marshal.Copy(jpegImageData, jpeg, 0, jpegDataSize);
            // Dispatcher.Invoke is synchronous, so this callback returns only after
            // PanoramaTake.OnTakePicture has finished on the UI thread.
            this.Dispatcher.Invoke(new Action(() => this.panoramaTake.OnTakePicture(serialNumber, jpeg)));
        }

        /// <summary>
        /// 通信の失敗: メッセージを表示して終了する
        /// </summary>
        private void NetworkExcept(Exception exception)
        {
            HttpWebResponse response = exception is WebException ? ((WebException)exception).Response as HttpWebResponse : null;
            // A 401 from the camera or a 407 from a proxy shows the password-changed warning; any
            // other failure shows the connection error, and both end the application.
            bool isUnauthorized = response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired);
            ((App)Application.Current).ShowMessageAndShutdown(isUnauthorized ? PanoramaMessageBox.MessageCode.Warning_PasswordChanged : PanoramaMessageBox.MessageCode.Error_Connection);
        }

        #endregion

        #region 撮影

        /// <summary>
        /// 撮影ボタン: パノラマ撮影を始め、撮影のグリッドを表示する
        /// </summary>
        private void Control_Button_Start_Click(object sender, RoutedEventArgs e)
        {
            // currentAction is already taking while StartPanoramaTake runs, and is put back to
            // none if it refuses, leaving the buttons unchanged.
            this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.taking;
            if (!this.panoramaTake.StartPanoramaTake(this.Control_UserControl_PanoramaImage.DomeMode))
            {
                this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.none;
                return;
            }
            this.Control_UserControl_PanoramaImage.IsDispArrangedGridLine = false;
            // The grid is sized from the Schedule that StartPanoramaTake has just prepared, so
            // this must follow a successful start.
            this.Control_UserControl_PanoramaImage.SetGridLineSize(this.panoramaTake.Schedule);
            this.SetTakingUI(true);
        }

        /// <summary>
        /// 中止ボタン: 撮影を中止する
        /// </summary>
        private void Control_Button_Stop_Click(object sender, RoutedEventArgs e)
        {
            // ErrorTakePicture runs only if currentAction is still halt once StopVideoImageTimer
            // returns; any other value set meanwhile skips the rollback here.
            this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.halt;
            this.panoramaTake.StopVideoImageTimer();
            if (this.panoramaTake.currentAction == PanoramaTake.PanoramaCurrentAction.halt)
            {
                this.ErrorTakePicture();
            }
        }

        /// <summary>
        /// グリッドのメニューから1ブロックを撮り直す(-1 は選択なし)
        /// </summary>
        private void PanoRetakeEvent(int rectID)
        {
            // Any negative id means no block is selected, and a retake is refused while the worker
            // is still busy, so two retakes never run at once.
            if (rectID < 0 || this.panoramaTake.Retake_backgroundworker.IsBusy)
            {
                return;
            }
            this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.retaking;
            this.SetTakingUI(true);
            // The block id travels to the worker as its argument.
            this.panoramaTake.Retake_backgroundworker.RunWorkerAsync(rectID);
        }

        /// <summary>
        /// 1ブロックの撮影ごとの通知(data が null なら中止・失敗、blockid が -1 なら撮影順の乱れ)
        /// </summary>
        private void OnTakePictureForMain(int blockid, byte[] panoramaImageData)
        {
            // All UI and state updates are marshalled through the dispatcher, so this notification
            // works from any thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (panoramaImageData == null)
                {
                    // Null data with block id -1 is the only null case handled here: it resets the
                    // state and rolls back through ErrorTakePicture. Other null notifications
                    // change nothing.
                    if (blockid == -1)
                    {
                        this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.none;
                        this.ErrorTakePicture();
                    }
                    return;
                }
                // Every delivered block redraws the whole stitched panorama, so partial progress
                // is visible during shooting.
                this.ShowTakenPanorama();
                if (this.panoramaTake.currentAction == PanoramaTake.PanoramaCurrentAction.retaking)
                {
                    // A retake ends after one block, so its selection is released and the common
                    // finish below runs at once.
                    this.Control_UserControl_PanoramaImage.SelectedRectChange(false);
                }
                else if (blockid < this.panoramaTake.Schedule.GetDataCnt())
                {
                    // During a full shoot, ids below GetDataCnt() mean blocks remain: with a count
                    // of 8, any id below 8 returns here and only 8 or more ends the shoot.
                    return;
                }
                // Reached after a retake or the final block: the arranged grid is shown, the
                // register recommendation is raised, and SetTakingUI(false) enables Register if a
                // bitmap exists and the control right is held.
                this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.none;
                this.Control_UserControl_PanoramaImage.IsDispArrangedGridLine = true;
                ((App)Application.Current).IsShowRecommendRegisterPanoramaMsg = true;
                this.SetTakingUI(false);
            }));
        }

        /// <summary>
        /// 撮影の失敗・中止: 撮影前のカメラの設定に戻し、制御権を返す(返した後に撮影前の画面に戻る)
        /// </summary>
        private void ErrorTakePicture()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // FinishPanoramaTake is tried only while the control right is held. When the right
                // is not held or the finish returns false, the screen is reset now; otherwise the
                // reset waits for PanoramaTake's SetUIByCameraControlRightState event.
                if (!this.panoramaTake.HaveCameraCtrlRight || !this.panoramaTake.FinishPanoramaTake())
                {
                    this.SetUIByCameraControlRightState(false);
                }
            }));
        }

        /// <summary>
        /// 制御権を返したとき: 撮影できる状態に戻す(中止した撮り直しのグリッドも戻す)
        /// </summary>
        private void SetUIByCameraControlRightState(bool haveCtrlRight)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.panoramaTake.currentAction = PanoramaTake.PanoramaCurrentAction.none;
                // When the grid canvas is disabled, SelectedRectChange(false) is called to put the
                // grid back from a retake before the grid lines are hidden.
                if (!this.Control_UserControl_PanoramaImage.Control_Canvas_PanoGridLine.IsEnabled)
                {
                    this.Control_UserControl_PanoramaImage.SelectedRectChange(false);
                }
                this.Control_UserControl_PanoramaImage.IsDispArrangedGridLine = false;
                this.SetTakingUI(false);
                // Set after SetTakingUI(false) so Register stays off even when a stitched bitmap
                // and the control right are present.
                this.Control_Button_Register.IsEnabled = false;
            }));
        }

        /// <summary>
        /// 撮影中・撮影していないときのボタンの状態
        /// </summary>
        private void SetTakingUI(bool isTaking)
        {
            this.Control_Button_Start.IsEnabled = !isTaking;
            this.Control_Button_Stop.IsEnabled = isTaking;
            // Register needs all three: no shooting in progress, a stitched bitmap from
            // ShowTakenPanorama, and the camera control right.
            this.Control_Button_Register.IsEnabled = !isTaking && this.panoramaBitmap != null && this.panoramaTake.HaveCameraCtrlRight;
        }

        /// <summary>
        /// 合成中のパノラマを見える範囲まで広げて表示する
        /// </summary>
        private void ShowTakenPanorama()
        {
            WVPanoSchedule schedule = this.panoramaTake.Schedule;
            // The raw stitched pixels are wrapped at the schedule's full Twidth by Theight, using
            // the DPI, format and palette that PanoramaTake reports.
            WriteableBitmap bitmap = new WriteableBitmap(schedule.Twidth, schedule.Theight, this.panoramaTake.DpiX, this.panoramaTake.DpiY, this.panoramaTake.Format, this.panoramaTake.Palette);
            // Rows are packed with no padding: with Twidth 1920 and a 24-bit format, the stride is
            // 1920 * 24 / 8 = 5760 bytes.
            int stride = schedule.Twidth * this.panoramaTake.Format.BitsPerPixel / 8;
            bitmap.WritePixels(new Int32Rect(0, 0, schedule.Twidth, schedule.Theight), this.panoramaTake.PanoramaBitmapData, stride, 0);
            int imageTop = 0;
            int imageBottom = 0;
            // ExpandBitmap receives the bitmap by ref and may replace it, widening the taken area
            // to the maximum area. It reports where the image content starts and ends, and these
            // bounds are stored back in the schedule.
            WvImgCnv.ExpandBitmap(schedule.Takearea, schedule.Areamax, ref bitmap, PanoramaTake.ExpConvMode.Normal, ref imageTop, ref imageBottom);
            schedule.ImageTop = imageTop;
            schedule.ImageBottom = imageBottom;
            this.panoramaBitmap = bitmap;

            PanoramaImageControl imageControl = this.Control_UserControl_PanoramaImage;
            // PutType is 2 when the bottom bound lies below the top bound and 1 otherwise, for
            // example when both stay 0.
            imageControl.PutType = imageBottom > imageTop ? 2 : 1;
            imageControl.SetGridLineSize(schedule);
            // The image element is sized to the control itself before the bitmap is assigned.
            imageControl.Control_Image_ImgDisp.Width = imageControl.Width;
            imageControl.Control_Image_ImgDisp.Height = imageControl.Height;
            imageControl.Control_Image_ImgDisp.Source = bitmap;
            // The center line is drawn from a panorama description built on the schedule's maximum
            // area.
            imageControl.SetCenterLine(this.CreatePanoramaImage());
        }

        #endregion

        #region 登録

        /// <summary>
        /// 撮影したパノラマの見える範囲を持つカメラのパノラマ画像
        /// </summary>
        private WVPanoramaImage CreatePanoramaImage()
        {
            // Only the view rectangle and the local time are filled in; the view values are
            // narrowed to short and ushort.
            WvPanoRect area = this.panoramaTake.Schedule.Areamax;
            return new WVPanoramaImage
            {
                View_left = (short)area.Left,
                View_top = (short)area.Top,
                View_width = (ushort)area.Width(),
                View_height = (ushort)area.Height(),
                Take_datetime = DateTime.Now
            };
        }

        /// <summary>
        /// 撮影したパノラマをカメラのパノラマ画像の幅に縦横比を保って縮め、JPEG にしてカメラに登録する
        /// </summary>
        private void Control_Button_Register_Click(object sender, RoutedEventArgs e)
        {
            WVPanoramaImage panoramaImage = this.CreatePanoramaImage();
            // The height keeps the bitmap's aspect ratio at the image width, using integer math
            // that truncates: width 1280 from a 5120 x 1280 bitmap gives 1280 * 1280 / 5120 = 320.
            panoramaImage.Image_height = (ushort)(panoramaImage.Image_width * this.panoramaBitmap.PixelHeight / this.panoramaBitmap.PixelWidth);
            // depth is whole bytes per pixel, so both buffers use tightly packed rows of width *
            // depth bytes.
            int depth = this.panoramaBitmap.Format.BitsPerPixel / 8;
            byte[] source = new byte[this.panoramaBitmap.PixelWidth * this.panoramaBitmap.PixelHeight * depth];
            this.panoramaBitmap.CopyPixels(source, this.panoramaBitmap.PixelWidth * depth, 0);
            byte[] destination = new byte[panoramaImage.Image_width * panoramaImage.Image_height * depth];
            CWVSizeConverter converter = new CWVSizeConverter();
            converter.setSrcData(source, this.panoramaBitmap.PixelWidth, this.panoramaBitmap.PixelHeight, depth);
            converter.setDstData(destination, panoramaImage.Image_width, panoramaImage.Image_height);
            // changeSize fills the destination at the new size, and GetDestImage supplies those
            // pixels to the encoder below.
            converter.changeSize();

            // The quality comes from the WVPanoramaImage, and the frame keeps the source bitmap's
            // DPI, format and palette.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder { QualityLevel = panoramaImage.Image_quality };
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(panoramaImage.Image_width, panoramaImage.Image_height,
                this.panoramaBitmap.DpiX, this.panoramaBitmap.DpiY, this.panoramaBitmap.Format, this.panoramaBitmap.Palette,
                converter.GetDestImage(), panoramaImage.Image_width * depth)));
            using (MemoryStream jpeg = new MemoryStream())
            {
                encoder.Save(jpeg);
                // The JPEG bytes are stored into the panorama image before the stream is disposed.
                panoramaImage.setJPEGData(jpeg.ToArray());
            }
            // Register stays disabled while the upload is pending; SetPanoramaImageCompleted then
            // refreshes the display from the camera.
            this.Control_Button_Register.IsEnabled = false;
            ((App)Application.Current).WVHttpMan.SetPanoramaImage(panoramaImage.PanoramaImage);
        }

        #endregion
    }
}
