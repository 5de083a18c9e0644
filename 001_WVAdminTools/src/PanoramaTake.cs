/*
 * Drives a pan/tilt/zoom camera through a grid of positions, captures one frame at each, and
 * merges the frames into one panorama pixel buffer. CameraInformationCompleted fills the hard
 * limits and current settings, and StartPanoramaTake snapshots those settings, builds a
 * WVPanoSchedule, then claims control right or, if it is already held, starts a 100 ms timer.
 * After a claim, ClaimControlRightCompleted, ChangeCameraSettings and ControlCameraCompleted pass
 * the camera through the lock activities before TakeOnePicture(0). TakeOnePicture moves the camera
 * and starts getVideoImageTimer, whose tick requests an image. OnTakePicture then merges that
 * image, reports it and moves on to the next block. FinishPanoramaTake restores the snapshot and
 * sets control_Finish, so the resulting completion yields control right.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;
using System.Drawing;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.Panorama
{
    public class PanoramaTake
    {
        
        public delegate void TakePictureEventHandler(Int32 blockid, Byte[] panoramaImageData);
        /// <summary>
        /// Raised with the 1-based block number and the raw image bytes after each merge, with 1
        /// and null when a take is cancelled or runs past the schedule, and with -1 and null when
        /// the take-count sequence check fails.
        /// </summary>
        public event TakePictureEventHandler OnTakePictureForMain;
        public delegate void TakePictureErrorHandler();
        /// <summary>
        /// Raised when a camera move, an image request or a control-right claim fails, and on
        /// cancel or end while control right is held.
        /// </summary>
        public event TakePictureErrorHandler ErrorTakePicture;
        public delegate void PanoramaHasControlRightDelegate(Boolean haveCtrlRight);
        /// <summary>
        /// Raised only from YieldControlRightCompleted, always with false.
        /// </summary>
        public event PanoramaHasControlRightDelegate SetUIByCameraControlRightState;
        /// <summary>
        /// Width handed to the schedule as TakeImageWidth for every captured frame.
        /// </summary>
        private const Int32 PANORAMA_IMAGE_WIDTH = 480;
        /// <summary>
        /// Initial value of ptzControlWaitTime, the settle time before the first block or any
        /// retake; it equals the autofocus wait, 6000 ms.
        /// </summary>
        private const Int32 PANORAMA_WAIT_TIME = PANORAMA_WAIT_TIME_AF;
        /// <summary>
        /// Settle times used by the two Manual lock phases, which sleep for the largest that
        /// applies before locking. For example, with white balance and exposure selected and a
        /// manual previous exposure, the sleep is max(3000, 10000) = 10000 ms; adding focus keeps
        /// it at 10000 because 6000 is smaller.
        /// </summary>
        private const Int32 PANORAMA_WAIT_TIME_AE_AUTO = 1000 * 4;
        private const Int32 PANORAMA_WAIT_TIME_AE_MANUAL = 1000 * 10;
        private const Int32 PANORAMA_WAIT_TIME_AF = 1000 * 6;
        private const Int32 PANORAMA_WAIT_TIME_WB = 1000 * 3;
        /// <summary>
        /// Passed as the horizontal and vertical rate arguments to CreateSchedule.
        /// </summary>
        private const Int32 PANORAMA_HRATE = 50;
        private const Int32 PANORAMA_WRATE = 50;

        /// <summary>
        /// Set true in ClaimControlRightCompleted and false in YieldControlRightCompleted. When
        /// true, StartPanoramaTake skips the claim and all lock phases, and OnTakePicture raises
        /// ErrorTakePicture on cancel or overrun.
        /// </summary>
        public Boolean HaveCameraCtrlRight { get; set; }

        /// <summary>
        /// One-shot timer; its 100 ms delay moves the start of capture out of StartPanoramaTake and
        /// onto a later dispatcher tick.
        /// </summary>
        private DispatcherTimer TakePictureHaveCtrlRightTimer = new DispatcherTimer();
        /// <summary>
        /// One-shot timer whose tick requests one video image; its interval comes from
        /// MaxFramerate.
        /// </summary>
        private DispatcherTimer getVideoImageTimer = new DispatcherTimer();

        /// <summary>
        /// TakeOnePicture and OnTakePicture act only in taking or retaking. Halt cancels, and the
        /// next TakeOnePicture or OnTakePicture call turns it back into none. This class never
        /// assigns taking or retaking itself; it only reads them from the public currentAction
        /// field.
        /// </summary>
        public enum PanoramaCurrentAction
        {
            taking,
            retaking,
            halt,
            finish,
            none,
        }
        public enum ExpConvMode
        {
            Normal,
            TopBlack,
            BottomBlack,
            BothBlack,
        }
        /// <summary>
        /// Per-item lock choice for exposure, white balance and focus. Current locks the item at
        /// the camera's present view, Center locks it after moving to pan 0, tilt 0 at the wide
        /// zoom limit, and Unlock leaves it untouched.
        /// </summary>
        public enum PanoramaTakeParameter
        {
            Unlock,
            Center,
            Current,
            Invalidity
        }

        /// <summary>
        /// Steps of the lock sequence run by ChangeCameraSettings and ControlCameraCompleted. Each
        /// Auto step sets the selected items to auto, and the matching Manual step waits and then
        /// fixes them.
        /// </summary>
        private enum WVPanoramaActivity
        {
            currentLock_Auto,
            currentLock_Manual,
            centerLock_Auto,
            centerLock_Manual,
            control_Finish,
            none
        }
        /// <summary>
        /// Camera property names requested as one batch. Their order must match infoTypes and the
        /// fixed indices read in CameraInformationCompleted; for example, index 5 is read as the
        /// wide zoom limit.
        /// </summary>
        protected static String[] infoParameters =
            {
                "c.1.pan.limit.min",
                "c.1.pan.limit.max",
                "c.1.tilt.limit.min",
                "c.1.tilt.limit.max",
                "c.1.zoom.limit.min",
                "c.1.zoom.limit.max",
                "c.1.exp",
                "c.1.me.shutter",
                "c.1.me.iris",
                "c.1.me.gain",
                "c.1.wb",
                "c.1.wb.value",
                "c.1.focus",
                "c.1.focus.value",
                "c.1.shade",
                "c.1.pan",
                "c.1.tilt",
                "c.1.zoom"
            };
        /// <summary>
        /// One requested type per entry of infoParameters, same length and order.
        /// </summary>
        protected static Type[] infoTypes =
            {
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String),
                typeof(String)
            };

        public enum PanoramaTakeError
        {
            Noerror = 0,
        }

        /// <summary>
        /// Each of these three setters also copies the value into the App object, so the
        /// application-wide mode stays equal to this instance's.
        /// </summary>
        public PanoramaTakeParameter ExposureMode
        {
            get { return this.exposureMode; }
            set
            {
                this.exposureMode = value;
                ((App)Application.Current).ExposureMode = value;
            }
        }
        public PanoramaTakeParameter WhitebalanceMode
        {
            get { return this.whitebalanceMode; }
            set
            {
                this.whitebalanceMode = value;
                ((App)Application.Current).WhitebalanceMode = value;
            }
        }
        public PanoramaTakeParameter FocusMode
        {
            get { return this.focusMode; }
            set
            {
                this.focusMode = value;
                ((App)Application.Current).FocusMode = value;
            }
        }
        /// <summary>
        /// Replaced with a new schedule on every StartPanoramaTake; its entries are indexed from 0.
        /// </summary>
        public WVPanoSchedule Schedule { get; set; }
        private PanoramaTakeParameter exposureMode;
        public PanoramaTakeParameter whitebalanceMode;
        public PanoramaTakeParameter focusMode;
        /// <summary>
        /// Block index given to the retake worker. During a retake OnTakePicture treats retakeID +
        /// 1 as the 1-based block number.
        /// </summary>
        private Int32 retakeID;
        /// <summary>
        /// -1 after a reset in the timer tick; the next image sets it to takecount - 1 so that
        /// image becomes block 1.
        /// </summary>
        private Int32 firstBlockID;
        /// <summary>
        /// Counts images since the last reset; outside retakes it must equal the computed block
        /// number or the take stops.
        /// </summary>
        private Int32 checkTakecount;
        /// <summary>
        /// Milliseconds slept before the first block or a retake; StartPanoramaTake resets it to
        /// 6000, and centerLock_Manual lowers it while taking.
        /// </summary>
        private Int32 ptzControlWaitTime;
        /// <summary>
        /// Merged panorama pixels, Twidth * Theight * bytes per pixel in size, allocated on the
        /// first image after StartPanoramaTake and wrapped by panoramaBitmapWVPIX.
        /// </summary>
        private Byte[] panoramaBitmapData;
        private WV32PIX panoramaBitmapWVPIX;
        /// <summary>
        /// Latest values read by CameraInformationCompleted; null until that runs, and
        /// StartPanoramaTake refuses to start while it is null.
        /// </summary>
        private CameraSetting currentSettings;
        /// <summary>
        /// Snapshot of the camera settings taken at the first StartPanoramaTake and kept until
        /// FinishPanoramaTake, which restores and clears it. The lock phases read its exposure mode
        /// to choose a wait time.
        /// </summary>
        private CameraSetting prevPanoSet;
        public WVPanoPTZHLimit CurrentHardLimit;
        /// <summary>
        /// DoWork expects the block index to retake, boxed as an int, as its argument.
        /// </summary>
        public System.ComponentModel.BackgroundWorker Retake_backgroundworker;
        private WVPanoramaActivity currentActivity;
        public PanoramaCurrentAction currentAction;
        /// <summary>
        /// パノラマ画像
        /// </summary>
        public Byte[] PanoramaBitmapData
        {
            get { return panoramaBitmapData; }
        }
        /// <summary>
        /// DPI, palette and pixel format are copied from the first decoded frame of a take,
        /// matching the layout of PanoramaBitmapData.
        /// </summary>
        public Double DpiX { get; set; }
        public Double DpiY { get; set; }
        public BitmapPalette Palette { get; set; }
        public PixelFormat Format { get; set; }

        /// <summary>
        /// Sets the image-request delay to 1 / value seconds; for example, 5 gives 200 ms. Zero is
        /// ignored, so the previous interval (initially zero) stays.
        /// </summary>
        public Double MaxFramerate
        {
            set
            {
                if (value != 0)
                {
                    this.getVideoImageTimer.Interval = TimeSpan.FromSeconds(1 / value);
                }
            }
        }

        public PanoramaTake()
        {
            // Defaults are exposure locked at Center and white balance and focus unlocked; because
            // the property setters are used, App receives these defaults too.
            this.WhitebalanceMode = PanoramaTakeParameter.Unlock;
            this.FocusMode = PanoramaTakeParameter.Unlock;
            this.ExposureMode = PanoramaTakeParameter.Center;
            this.HaveCameraCtrlRight = false;

            this.DpiX = 0.0;
            this.DpiY = 0.0;
            this.Palette = null;

            this.CurrentHardLimit = new WVPanoPTZHLimit();
            this.currentActivity = WVPanoramaActivity.none;
            this.Schedule = new WVPanoSchedule();
            currentSettings = null;
            currentAction = PanoramaCurrentAction.none;

            Retake_backgroundworker = new System.ComponentModel.BackgroundWorker();
            Retake_backgroundworker.DoWork += new System.ComponentModel.DoWorkEventHandler(Retake_backgroundworker_DoWork);

            this.TakePictureHaveCtrlRightTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.TakePictureHaveCtrlRightTimer.Tick += new EventHandler(this.TakePictureHaveCtrlRight);

            // Zero until MaxFramerate is set, so by default the tick comes on the next dispatcher
            // pass after Start.
            this.getVideoImageTimer.Interval = TimeSpan.Zero;
            this.getVideoImageTimer.Tick += new EventHandler(this.GetVideoImageTimer_Tick);
        }

        #region beforeTakePicture

        //implement IBackgroundWorker EventHandler
        private void Retake_backgroundworker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Stored so OnTakePicture can map the incoming image to this block.
            retakeID = (int)e.Argument;
            if (!TakeOnePicture(retakeID))
                if (ErrorTakePicture != null)
                    ErrorTakePicture();
        }

        /// <summary>
        /// Reads the requested properties into CurrentHardLimit and currentSettings. Null entries
        /// are skipped, so their previous values remain. Any parse failure shuts the application
        /// down with the exception message.
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            try
            {
                if (currentSettings == null)
                    currentSettings = new CameraSetting();

                CameraInformation.CameraOperator[] tag;
                Object[] cameraParams =
                    cameraInfo.GetLastCameraInformationArray(
                        PanoramaTake.infoParameters,
                        PanoramaTake.infoTypes,
                        out tag);
                for (int i = 0; i < cameraParams.Length; i++)
                {
                    if (cameraParams[i] != null)
                    {
                        // Each case reads the fixed index that belongs to its name, which equals i
                        // as long as infoParameters keeps its order.
                        switch (PanoramaTake.infoParameters[i])
                        {
                            case "c.1.pan.limit.min":
                                this.CurrentHardLimit.Left = Int32.Parse(cameraParams[0].ToString());
                                break;
                            case "c.1.pan.limit.max":
                                this.CurrentHardLimit.Right = Int32.Parse(cameraParams[1].ToString());
                                break;
                            case "c.1.tilt.limit.min":
                                Int32 tmpCamBottom = Int32.Parse(cameraParams[2].ToString());
                                // A zero Down counts as not yet known and is always accepted. A
                                // later different nonzero value shuts down with the image-flip
                                // warning and returns early, so the remaining entries and the swap
                                // below are skipped. The tilt maximum case below uses the same
                                // rule for Up.
                                if (this.CurrentHardLimit.Down != 0 &&
                                    tmpCamBottom != this.CurrentHardLimit.Down)
                                {
                                    ((App)Application.Current).ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Warning_ImageFlip);
                                    return;
                                }
                                else
                                {
                                    this.CurrentHardLimit.Down = Int32.Parse(cameraParams[2].ToString());
                                }
                                break;
                            case "c.1.tilt.limit.max":
                                Int32 tmpCamUp = Int32.Parse(cameraParams[3].ToString());
                                if (this.CurrentHardLimit.Up != 0 &&
                                    tmpCamUp != this.CurrentHardLimit.Up)
                                {
                                    ((App)Application.Current).ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Warning_ImageFlip);
                                    return;
                                }
                                else
                                {
                                    this.CurrentHardLimit.Up = Int32.Parse(cameraParams[3].ToString());
                                }
                                break;
                            case "c.1.zoom.limit.min":
                                // The zoom minimum goes to Tele and the maximum to Wide; Wide is
                                // the zoom used by both Center lock phases.
                                this.CurrentHardLimit.Tele = Int32.Parse(cameraParams[4].ToString());
                                break;
                            case "c.1.zoom.limit.max":
                                this.CurrentHardLimit.Wide = Int32.Parse(cameraParams[5].ToString());
                                break;
                            case "c.1.exp":
                                currentSettings.exp = cameraParams[6].ToString();
                                break;
                            case "c.1.me.shutter":
                                currentSettings.meShutter = cameraParams[7].ToString();
                                break;
                            case "c.1.me.iris":
                                currentSettings.meIris = cameraParams[8].ToString();
                                break;
                            case "c.1.me.gain":
                                currentSettings.meGain = cameraParams[9].ToString();
                                break;
                            case "c.1.wb":
                                currentSettings.wb = cameraParams[10].ToString();
                                break;
                            case "c.1.wb.value":
                                currentSettings.wbValue = cameraParams[11].ToString();
                                break;
                            case "c.1.focus":
                                currentSettings.focus = cameraParams[12].ToString();
                                break;
                            case "c.1.focus.value":
                                currentSettings.focusValue = cameraParams[13].ToString();
                                break;
                            case "c.1.shade":
                                currentSettings.Shade = cameraParams[14].ToString();
                                break;
                            case "c.1.pan":
                                currentSettings.Pan = cameraParams[15].ToString();
                                break;
                            case "c.1.tilt":
                                currentSettings.Tilt = cameraParams[16].ToString();
                                break;
                            case "c.1.zoom":
                                currentSettings.Zoom = cameraParams[17].ToString();
                                break;
                        }
                    }
                }
                // swap the up & down level
                if (this.CurrentHardLimit.Down > this.CurrentHardLimit.Up)
                {
                    // For example, Down 30 and Up -90 become Down -90 and Up 30, so Down is never
                    // above Up after a full read.
                    Int32 tmp = this.CurrentHardLimit.Down;
                    this.CurrentHardLimit.Down = this.CurrentHardLimit.Up;
                    this.CurrentHardLimit.Up = tmp;
                }
            }
            catch (Exception ex)
            {
                ((App)Application.Current).ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Error_Other, ex.Message);
            }
        }
        /// <summary>
        /// An empty response, or one without "enabled", halts the take, shows a warning and raises
        /// ErrorTakePicture. ControlRightExcept also comes here with an empty string.
        /// </summary>
        public void ClaimControlRightCompleted(String responseValue)
        {
            if ((responseValue.Length == 0) || (!responseValue.Contains("enabled")))
            {
                this.currentAction = PanoramaCurrentAction.halt;
                PanoramaMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PanoramaMessageBox.MessageCode.Warning_CanNotGetCameraControlRight);
                ErrorTakePicture();
            }
            else
            {
                this.HaveCameraCtrlRight = true;
                // If any item is Current, the Current lock runs first; ControlCameraCompleted then
                // goes on to the Center lock only if some item is Center. Otherwise the sequence
                // starts at the Center lock, which still moves the camera to the centre even when
                // nothing is Center.
                if ((this.WhitebalanceMode == PanoramaTakeParameter.Current) ||
                    (this.ExposureMode == PanoramaTakeParameter.Current) ||
                    (this.FocusMode == PanoramaTakeParameter.Current))
                {
                    this.currentActivity = WVPanoramaActivity.currentLock_Auto;
                }
                else
                {
                    this.currentActivity = WVPanoramaActivity.centerLock_Auto;
                }
                this.ChangeCameraSettings();
            }
        }
        /// <summary>
        /// Clears the flag and notifies the UI; SetUIByCameraControlRightState is invoked without a
        /// null check, so a handler must be attached.
        /// </summary>
        public void YieldControlRightCompleted()
        {
            this.HaveCameraCtrlRight = false;
            this.SetUIByCameraControlRightState(this.HaveCameraCtrlRight);
        }

        /// <summary>
        /// Sends one camera command for the current activity. ControlCameraCompleted advances
        /// currentActivity and calls this method again, so each step runs only after the previous
        /// command completes.
        /// </summary>
        private void ChangeCameraSettings()
        {
            WVHttpManager wvHttpManager = ((App)Application.Current).WVHttpMan;
            ControlCameraParameter cameraParam = new ControlCameraParameter();

            // Shade is turned on only when the camera now reports something other than "off" and
            // the snapshot recorded "off".
            if (this.currentSettings.Shade != "off" &&
                this.prevPanoSet != null && this.prevPanoSet.Shade == ControlCameraParameter.OnOff.off.ToString())
            {
                cameraParam.Shade = ControlCameraParameter.OnOff.on;
            }

            Int32 ptzWaittime = 0;

            switch (currentActivity)
            {
                // Items chosen as Current are set to auto at the camera's present view, without
                // moving it.
                case WVPanoramaActivity.currentLock_Auto:
                    if (WhitebalanceMode == PanoramaTakeParameter.Current)
                        cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                    if (ExposureMode == PanoramaTakeParameter.Current)
                        cameraParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                    if (FocusMode == PanoramaTakeParameter.Current)
                        cameraParam.Focus = ControlCameraParameter.FocusMode.auto;

                    wvHttpManager.ControlCamera(cameraParam);
                    break;
                // Sleeps for the longest settle time among the selected items, then fixes them:
                // white balance to current, exposure to keep, focus to fix.
                case WVPanoramaActivity.currentLock_Manual:
                    ptzWaittime = 0;
                    if (WhitebalanceMode == PanoramaTakeParameter.Current && 
                        ptzWaittime < PANORAMA_WAIT_TIME_WB)
                    {
                        ptzWaittime = PANORAMA_WAIT_TIME_WB;
                        cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.current;
                    }
                    if (ExposureMode == PanoramaTakeParameter.Current)
                    {
                        // prevPanoSet is non-null here because StartPanoramaTake snapshots it
                        // before claiming control right. An auto exposure in the snapshot waits
                        // 4000 ms; any other value waits 10000 ms.
                        if (prevPanoSet.exp == "auto")
                        {
                            if (ptzWaittime < PANORAMA_WAIT_TIME_AE_AUTO)
                                ptzWaittime = PANORAMA_WAIT_TIME_AE_AUTO;
                        }
                        else
                        {
                            if (ptzWaittime < PANORAMA_WAIT_TIME_AE_MANUAL)
                                ptzWaittime = PANORAMA_WAIT_TIME_AE_MANUAL;
                        }
                        cameraParam.Exposure = ControlCameraParameter.ExposureMode.keep;
                    }
                    if (FocusMode == PanoramaTakeParameter.Current)
                    {
                        if (ptzWaittime < PANORAMA_WAIT_TIME_AF)
                            ptzWaittime = PANORAMA_WAIT_TIME_AF;
                        cameraParam.Focus = ControlCameraParameter.FocusMode.fix;
                    }
                    // The sleep blocks the calling thread for the whole settle time before the
                    // command is sent.
                    System.Threading.Thread.Sleep(ptzWaittime);
                    wvHttpManager.ControlCamera(cameraParam);
                    break;
                // Moves to pan 0, tilt 0 at the wide zoom limit and sets Center items to auto
                // there.
                case WVPanoramaActivity.centerLock_Auto:
                    if (this.WhitebalanceMode == PanoramaTakeParameter.Center)
                        cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                    if (this.ExposureMode == PanoramaTakeParameter.Center)
                        cameraParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                    if (this.FocusMode == PanoramaTakeParameter.Center)
                        cameraParam.Focus = ControlCameraParameter.FocusMode.auto;
                    cameraParam.Pan = "0";
                    cameraParam.Tilt = "0";
                    cameraParam.Zoom = this.CurrentHardLimit.Wide.ToString();
                    wvHttpManager.ControlCamera(cameraParam);
                    break;
                case WVPanoramaActivity.centerLock_Manual:
                    // While taking, this lowers the pre-first-block wait by 3000 ms, e.g. from
                    // 6000 to 3000. StartPanoramaTake restores it to 6000 on the next take.
                    if (this.currentAction == PanoramaCurrentAction.taking)
                    {
                        this.ptzControlWaitTime -= PANORAMA_WAIT_TIME_WB;
                    }

                    ptzWaittime = 0;
                    if (this.WhitebalanceMode == PanoramaTakeParameter.Center)
                    {
                        if (ptzWaittime < PANORAMA_WAIT_TIME_WB)
                        {
                            ptzWaittime = PANORAMA_WAIT_TIME_WB;
                        }
                        cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.current;
                    }
                    if (ExposureMode == PanoramaTakeParameter.Center)
                    {
                        if (prevPanoSet.exp == "auto")
                        {
                            if (ptzWaittime < PANORAMA_WAIT_TIME_AE_AUTO)
                                ptzWaittime = PANORAMA_WAIT_TIME_AE_AUTO;
                        }
                        else
                        {
                            if (ptzWaittime < PANORAMA_WAIT_TIME_AE_MANUAL)
                                ptzWaittime = PANORAMA_WAIT_TIME_AE_MANUAL;
                        }
                        cameraParam.Exposure = ControlCameraParameter.ExposureMode.keep;
                    }
                    if (FocusMode == PanoramaTakeParameter.Center)
                    {
                        if (ptzWaittime < PANORAMA_WAIT_TIME_AF)
                            ptzWaittime = PANORAMA_WAIT_TIME_AF;
                        cameraParam.Focus = ControlCameraParameter.FocusMode.fix;
                    }
                    // Repeats the centre position with the fixed settings, after the settle sleep.
                    cameraParam.Pan = "0";
                    cameraParam.Tilt = "0";
                    cameraParam.Zoom = this.CurrentHardLimit.Wide.ToString();
                    System.Threading.Thread.Sleep(ptzWaittime);
                    wvHttpManager.ControlCamera(cameraParam);
                    break;
                // Reached after FinishPanoramaTake: its restore command completes,
                // ControlCameraCompleted falls to default and calls back here, and this clears the
                // App settings and yields control right.
                case WVPanoramaActivity.control_Finish:
                    ((App)Application.Current).SetCamerSettingsToApp(null);
                    wvHttpManager.YieldCameraControlRight();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Advances the lock state machine after each camera command. Cases that break fall through
        /// to ChangeCameraSettings for the next step, the two final lock steps start capture at
        /// block 0, and completions in state none are ignored.
        /// </summary>
        public void ControlCameraCompleted(ControlCameraParameter cameraParam)
        {
            switch (currentActivity)
            {
                case WVPanoramaActivity.currentLock_Auto:
                    currentActivity = WVPanoramaActivity.currentLock_Manual;
                    break;
                case WVPanoramaActivity.currentLock_Manual:
                    // With no Center item the Current lock is the last step, so capture starts
                    // now; otherwise the Center lock follows.
                    if (WhitebalanceMode != PanoramaTakeParameter.Center && ExposureMode != PanoramaTakeParameter.Center &&
                        FocusMode != PanoramaTakeParameter.Center)
                    {
                        currentActivity = WVPanoramaActivity.none;
                        if (!TakeOnePicture(0))
                            if (ErrorTakePicture != null)
                                ErrorTakePicture();
                        return;
                    }
                    else
                    {
                        currentActivity = WVPanoramaActivity.centerLock_Auto;
                        break;
                    }
                case WVPanoramaActivity.centerLock_Auto:
                    this.currentActivity = WVPanoramaActivity.centerLock_Manual;
                    break;
                case WVPanoramaActivity.centerLock_Manual:
                    this.currentActivity = WVPanoramaActivity.none;
                    if (!TakeOnePicture(0))
                        if (ErrorTakePicture != null)
                            ErrorTakePicture();
                    return;
                case WVPanoramaActivity.none:
                    this.currentActivity = WVPanoramaActivity.none;
                    return;
                default:
                    break;
            }
            this.ChangeCameraSettings();
        }

        /// <summary>
        /// A 401 or 407 response clears both managers and shuts down with the password-changed
        /// warning. Any other error is handled as a failed claim through ClaimControlRightCompleted
        /// with an empty response.
        /// </summary>
        public void ControlRightExcept(Exception exception)
        {
            WebException webEx = exception as WebException;
            if (webEx != null)
            {
                HttpWebResponse httpRes = webEx.Response as HttpWebResponse;
                if (httpRes != null)
                {
                    if (httpRes.StatusCode == HttpStatusCode.Unauthorized ||
                        httpRes.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        ((App)Application.Current).ShowMessageAndShutdown(PanoramaMessageBox.MessageCode.Warning_PasswordChanged);
                        return;
                    }
                }
            }
            this.ClaimControlRightCompleted(String.Empty);
        }
        #endregion

        /************************************************************************************************
        * StartPanoramaTake
        * 1. Use ClaimCameraControlRight from WVHTTP to claim camera control right.
        * 2. Parse camera parameter.
        * 3. If OK, change camera param according to settings and start TakeOnePicture.
        ************************************************************************************************/
        public Boolean StartPanoramaTake(Boolean domemode)
        {
            // Returns false when no camera information has been read, the schedule cannot be built
            // or has no entries, or the claim call fails. True means capture continues
            // asynchronously.
            WVHttpManager wvHttpManager = ((App)Application.Current).WVHttpMan;

            if (this.currentSettings == null)
                return false;

            // The snapshot is taken only once. Until FinishPanoramaTake clears it, later starts
            // keep the original settings for restoring.
            if (this.prevPanoSet == null)
            {
                this.prevPanoSet = (CameraSetting)(currentSettings.Clone());
                ((App)Application.Current).SetCamerSettingsToApp(currentSettings);
            }

            // Clearing these makes the next OnTakePicture allocate a buffer sized for the new
            // schedule.
            this.panoramaBitmapWVPIX = null;
            this.panoramaBitmapData = null;
            this.Schedule = new WVPanoSchedule();
            this.Schedule.TakeImageWidth = PANORAMA_IMAGE_WIDTH;
            this.ptzControlWaitTime = PANORAMA_WAIT_TIME;

            if (this.Schedule.CreateSchedule(this.CurrentHardLimit, PANORAMA_HRATE, PANORAMA_WRATE, true, domemode) == false)
            {
                return false;
            }

            Int32 cnt = this.Schedule.GetDataCnt();
            if (cnt <= 0)
            {
                return false;
            }

            // With control right already held, the lock phases are skipped and the timer calls
            // TakeOnePicture(0) after 100 ms. Otherwise ClaimControlRightCompleted continues the
            // sequence.
            if (HaveCameraCtrlRight)
            {
                this.TakePictureHaveCtrlRightTimer.Start();
            }
            else
            {
                Boolean result = wvHttpManager.ClaimCameraControlRight();
                if (!result)
                {
                    PanoramaMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PanoramaMessageBox.MessageCode.Warning_CanNotGetCameraControlRight);
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Stops first so the one-shot timer fires only once per start.
        /// </summary>
        private void TakePictureHaveCtrlRight(object sender, EventArgs e)
        {
            TakePictureHaveCtrlRightTimer.Stop();

            if (!this.TakeOnePicture(0))
            {
                if (ErrorTakePicture != null)
                    ErrorTakePicture();
            }
        }

        /************************************************************************************************
         * TakeOnePicture
         * Move the camera to one panorama block and start the timer that fetches its image.
         ************************************************************************************************/
        public Boolean TakeOnePicture(Int32 blockID)
        {
            // Only taking or retaking moves the camera. In halt the state goes back to none, and
            // in every state that does not fail the result is true.
            if (this.currentAction == PanoramaCurrentAction.taking ||
                this.currentAction == PanoramaCurrentAction.retaking)
            {
                WVHttpManager wvHttpManager = ((App)Application.Current).WVHttpMan;
                ControlCameraParameter cameraParam = new ControlCameraParameter();
                // Schedule indices start at 0. OnTakePicture passes the 1-based number of the
                // block it just merged, which is the 0-based index of the next block.
                cameraParam.Pan = Schedule.GetScheduleDataFromID(blockID).Pan.ToString();
                cameraParam.Tilt = Schedule.GetScheduleDataFromID(blockID).Tilt.ToString();
                cameraParam.Zoom = Schedule.GetScheduleDataFromID(blockID).Zoom.ToString();

                Boolean result = wvHttpManager.ControlCamera(true, cameraParam);
                if (!result)
                {
                    return false;
                }

                // The first block and any retake sleep for ptzControlWaitTime and tag the timer
                // with the block id so the tick resets the counters. Later blocks sleep 1000 ms
                // and carry no tag.
                if (blockID == 0 || this.currentAction == PanoramaCurrentAction.retaking)
                {
                    System.Threading.Thread.Sleep(this.ptzControlWaitTime);
                    getVideoImageTimer.Tag = new Object[] {blockID};
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    getVideoImageTimer.Tag = null;
                }
                // Re-read after the sleep; if currentAction is no longer taking or retaking by
                // then, no image is requested.
                if (this.currentAction == PanoramaCurrentAction.taking || this.currentAction == PanoramaCurrentAction.retaking)
                {
                    getVideoImageTimer.Start();
                }
            }
            if (this.currentAction == PanoramaCurrentAction.halt)
            {
                this.currentAction = PanoramaCurrentAction.none;
            }
            return true;
        }

        /************************************************************************************************
         * GetVideoImageTimer_Tick
         * Call wvHttpManager to get the video image.
         ************************************************************************************************/
        private void GetVideoImageTimer_Tick(object sender, EventArgs e)
        {
            // Stopped at once so each start yields exactly one request.
            this.getVideoImageTimer.Stop();
            WVHttpManager wvHttpManager = ((App)Application.Current).WVHttpMan;
            VideoImageParameter videoImageParam = new VideoImageParameter();
            Object[] data = (Object[])getVideoImageTimer.Tag;
            // A tagged tick resets firstBlockID to -1 and checkTakecount to 0, so the next image
            // received is numbered block 1.
            if (data != null && data.Length == 1)
            {
                Int32 blockid = Int32.Parse(data[0].ToString());
                if (blockid == 0 || this.currentAction == PanoramaCurrentAction.retaking)
                {
                    firstBlockID = -1;
                    checkTakecount = 0;
                    getVideoImageTimer.Tag = null;
                }
            }
            // Only the request is made here. OnTakePicture receives the image bytes together with
            // a take count.
            Boolean result = wvHttpManager.GetVideoImage(videoImageParam);
            if (!result)
            {
                if (ErrorTakePicture != null)
                    ErrorTakePicture();
                return;
            }
        }

        /// <summary>
        /// If a request is still pending, stopping it goes through the cancel path of OnTakePicture
        /// by passing null data.
        /// </summary>
        public void StopVideoImageTimer()
        {
            if (this.getVideoImageTimer.IsEnabled)
            {
                this.getVideoImageTimer.Stop();
                OnTakePicture(0, null);
            }
        }

        /// <summary>
        /// Converts the running take count into a 1-based block number, merges the frame into the
        /// panorama, reports it, and requests the next block while taking.
        /// </summary>
        public void OnTakePicture(Int32 takecount, Byte[] panoramaImageData)
        {
            #region cancel or error
            // Null data or halt ends the take and reports block 1 with null. ErrorTakePicture is
            // raised only while control right is held.
            if (panoramaImageData == null ||
                this.currentAction == PanoramaCurrentAction.halt)
            {
                if (this.HaveCameraCtrlRight)
                {
                    ErrorTakePicture();
                }
                this.currentAction = PanoramaCurrentAction.none;
                OnTakePictureForMain(1, null);
                return;
            }
            #endregion
            #region update blockID
            // For example, a first image with takecount 17 sets firstBlockID to 16, giving block
            // 1; takecount 18 gives block 2, matching checkTakecount 1 and 2. A jump to 20 where
            // 19 was expected gives block 4 against a count of 3, so -1 is reported and no further
            // block is requested.
            if (firstBlockID == -1)
            {
                firstBlockID = takecount - 1;
            }
            // update blockID
            Int32 blockID = this.currentAction == PanoramaCurrentAction.retaking ? retakeID + 1 : takecount - firstBlockID;
            checkTakecount++;
            if (this.currentAction != PanoramaCurrentAction.retaking && checkTakecount != blockID)
            {
                OnTakePictureForMain(-1, null);
                return;
            }

            // A block number past the schedule end stops the take the same way as a cancel.
            if (blockID > this.Schedule.GetDataCnt())
            {
                if (this.HaveCameraCtrlRight)
                {
                    ErrorTakePicture();
                }
                this.currentAction = PanoramaCurrentAction.none;
                OnTakePictureForMain(1, null);
                return;
            }
            #endregion
            // Decodes the received encoded image bytes into a bitmap.
            BitmapImage OneFrameImage = new BitmapImage();
            OneFrameImage.BeginInit();
            OneFrameImage.StreamSource = new System.IO.MemoryStream(panoramaImageData);
            OneFrameImage.EndInit();

            // The first frame of a take fixes the panorama format and size. For example, Twidth
            // 2000, Theight 500 and 32 bits per pixel allocate 4,000,000 bytes.
            if (this.panoramaBitmapWVPIX == null)
            {
                this.DpiX = OneFrameImage.DpiX;
                this.DpiY = OneFrameImage.DpiY;
                this.Palette = OneFrameImage.Palette;
                this.Format = OneFrameImage.Format;

                this.panoramaBitmapData =
                    new Byte[(this.Schedule.Twidth * this.Schedule.Theight *
                                OneFrameImage.Format.BitsPerPixel / 8)];

                if (panoramaBitmapWVPIX == null)
                {
                    panoramaBitmapWVPIX = new WV32PIX(
                        (UInt32)this.Schedule.Twidth,
                        (UInt32)this.Schedule.Theight,
                        this.panoramaBitmapData,
                        OneFrameImage.Format.BitsPerPixel / 8);
                }
            }

            /// void CopyPixels(Array, Int32, Int32)  // Width * BPP / 8
            Byte[] buffer =
                new Byte[OneFrameImage.PixelHeight *
                            OneFrameImage.PixelWidth *
                            (OneFrameImage.Format.BitsPerPixel / 8)];
            // The stride is width times bytes per pixel; a 480-pixel-wide frame at 32 bits per
            // pixel gives 1920 bytes per row.
            OneFrameImage.CopyPixels(
                buffer,
                OneFrameImage.PixelWidth * (OneFrameImage.Format.BitsPerPixel / 8),
                0);


            // Converts the 1-based block number to the schedule index. The frame is stored on that
            // entry so a retake can rebuild the whole panorama.
            WVPanoScheduleData data = Schedule.GetScheduleDataFromID(blockID - 1);
            data.WVPIXImage =
                new WV32PIX(
                        (UInt32)OneFrameImage.PixelWidth,
                        (UInt32)OneFrameImage.PixelHeight,
                        buffer,
                        OneFrameImage.Format.BitsPerPixel / 8);

            // On a retake the panorama is cleared and every stored block is merged again in
            // schedule order. The loop stops at the first index where GetScheduleDataFromID
            // returns null.
            if (this.currentAction == PanoramaCurrentAction.retaking)
            {
                Array.Clear(this.panoramaBitmapData, 0, this.panoramaBitmapData.Length);
                for (Int32 i = 0; (data = Schedule.GetScheduleDataFromID(i)) != null; i++)
                {
                    this.Schedule.OmniImg.MargeOmniImage(
                        data.Pan - data.Centerpan,
                        data.Tilt - data.Centertilt,
                        OneFrameImage.PixelWidth,
                        OneFrameImage.PixelHeight,
                        data.Pos,
                        data.Margin,
                        this.panoramaBitmapWVPIX,
                        data.WVPIXImage);
                }
            }
            else
            {
                // While taking, only the new block is merged; its offset is the block's pan and
                // tilt minus the schedule's centre values.
                this.Schedule.OmniImg.MargeOmniImage(
                    data.Pan - data.Centerpan,
                    data.Tilt - data.Centertilt,
                    OneFrameImage.PixelWidth,
                    OneFrameImage.PixelHeight,
                    data.Pos,
                    data.Margin,
                    this.panoramaBitmapWVPIX,
                    data.WVPIXImage);
            }

            OnTakePictureForMain(blockID, panoramaImageData);

            // continue next image
            if (blockID < this.Schedule.GetDataCnt() && this.currentAction == PanoramaCurrentAction.taking)
            {
                if (!this.TakeOnePicture(blockID))
                {
                    if (ErrorTakePicture != null)
                        ErrorTakePicture();
                }
            }
        }
        #region afterTakePicture

        /// <summary>
        /// Returns false if no snapshot exists. Otherwise it sends the snapshot values back to the
        /// camera and sets control_Finish, so the completion of that command yields control right.
        /// panoramaBitmapData is kept after the finish.
        /// </summary>
        public Boolean FinishPanoramaTake()
        {
            WVHttpManager wvHttpManager = ((App)Application.Current).WVHttpMan;
            if (this.prevPanoSet == null)
                return false;
            /* Recover parameters setting of camera to original. */
            ControlCameraParameter cameraParam = ((App)Application.Current).SetControlCameraParameter(this.prevPanoSet);
            this.currentActivity = WVPanoramaActivity.control_Finish;
            this.prevPanoSet = null;
            this.panoramaBitmapWVPIX = null;
            wvHttpManager.ControlCamera(cameraParam);

            return true;
        }
        
        /************************************************************************************************
         * GetFrameData
         ************************************************************************************************/
        public Boolean GetFrameData(Int32 id, ref Rectangle rect)
        {
            // id is the 0-based schedule index; an unknown id returns false and leaves rect
            // unchanged.
            WVPanoScheduleData data =
                Schedule.GetScheduleDataFromID(id);
            if (data == null)
            {
                return false;
            }
            // Offset adds to rect's existing location, so a rect at (0,0) and a block at left 100,
            // top 50 end at (100,50). The size is replaced, and because rect is passed by ref the
            // caller sees both changes.
            rect.Offset(data.Pos.Left, data.Pos.Top);
            rect.Size = new System.Drawing.Size(data.Pos.Width(), data.Pos.Height());
            return true;
        }



        #endregion

    }
    /// <summary>
    /// Holds camera values as the strings the camera returned. Pan, Tilt and Zoom are not set by
    /// the constructor and stay null until assigned.
    /// </summary>
    public class CameraSetting
    {
        public String exp { get; set; }
        public String meIris { get; set; }
        public String meGain { get; set; }
        public String meShutter { get; set; }
        public String wb { get; set; }
        public String wbValue { get; set; }
        public String focus { get; set; }
        public String focusValue { get; set; }
        public String Shade { get; set; }
        public String Pan { get; set; }
        public String Tilt { get; set; }
        public String Zoom { get; set; }
        public Boolean onscreenSetting { get; set; }
        public Boolean maskSetting { get; set; }

        public CameraSetting()
        {
            exp = String.Empty;
            meIris = String.Empty;
            meGain = String.Empty;
            meShutter = String.Empty;
            wb = String.Empty;
            wbValue = String.Empty;
            focus = String.Empty;
            focusValue = String.Empty;
            Shade = String.Empty;
            onscreenSetting = false;
            maskSetting = false;
        }

        /// <summary>
        /// Copies each member; the properties are strings or booleans, so later assignments on the
        /// original do not change the copy held as prevPanoSet.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
