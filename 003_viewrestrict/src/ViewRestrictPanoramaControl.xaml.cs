/*
 * Shows a restriction of the camera's visible area as three overlaid frames on the panorama: a
 * pan-tilt frame for the allowed rectangle, and wide and tele frames for the allowed zoom range.
 * Data flows both ways. The base's MovableAreaInfoUpdated and VisibleAreaInfoUpdated events
 * rebuild the frames through UpdateAllFrames, and drags on the frames write edges or zoom widths
 * back into visibleAreaInfo, clamp them, redraw and raise ChangePreviewFrameCompleted. Any limit
 * field equal to int.MinValue counts as unset and falls back to the matching value of
 * movableAreaInfo.VisibleArea. Degree values reach screen units through DegreeToCtrl and come back
 * through CtrlToDegree.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Selnevel.Common.Control;

namespace Selnevel.AdminTool.ViewRestrict
{
    public partial class ViewRestrictPanoramaControl: PanoramaControl
    {
        public delegate void ChangePreviewFrameCompletedDelegate(VisibleAreaInfo info);
        /// <summary>
        /// Backing field for the event below. It is raised with the edited visibleAreaInfo after
        /// each drag handler finishes, and stays null until a subscriber is added.
        /// </summary>
        private ChangePreviewFrameCompletedDelegate _ChangePreviewFrameCompleted = null;
        public event ChangePreviewFrameCompletedDelegate ChangePreviewFrameCompleted
        {
            add { _ChangePreviewFrameCompleted += value; }
            remove { _ChangePreviewFrameCompleted -= value; }
        }

        /// <summary>
        /// Height-to-width ratio used to turn a zoom width into a frame height. It is 3/4 only when
        /// the movable info is filled and not HD; every other case, including unfilled info, gets
        /// 9/16.
        /// </summary>
        private double VideoAspectRatio
        {
            get
            {
                if (movableAreaInfo.IsFill)
                {
                    if (movableAreaInfo.IsHD == false)
                        return 3.0 / 4.0;
                }
                return 9.0 / 16.0;
            }
        }

        public bool IsEnabled {
            get { return visibleAreaInfo != null && visibleAreaInfo.IsApply; }
            // Setting the flag always re-runs ChangePreviewFrame, so visibility and frame layout
            // follow at once. When visibleAreaInfo is null, only the redraw happens and the frames
            // stay collapsed.
            set { if (visibleAreaInfo != null) visibleAreaInfo.IsApply = value; ChangePreviewFrame(visibleAreaInfo); }
        }

        /// <summary>
        /// Lets CameraInfoCompleted trigger its redraw on the first call only.
        /// </summary>
        private bool isFirstLoad = true;

        public ViewRestrictPanoramaControl()
        {
            InitializeComponent();

            // Handler order matters: the limits (movable region, minimum sizes, aspect ratio) are
            // set first, and UpdateAllFrames runs last so the frames are laid out against them.
            MovableAreaInfoUpdated += SetPanTiltFrameMovableRegion;
            MovableAreaInfoUpdated += SetAllFrameMinSize;
            MovableAreaInfoUpdated += SetTeleWideFrameAspectRatio;
            MovableAreaInfoUpdated += UpdateAllFrames;

            VisibleAreaInfoUpdated += UpdateAllFrameVisibility;
            VisibleAreaInfoUpdated += UpdateAllFrames;
        }

        private void PanoramaControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself, so the brushes and drag handlers are wired exactly once even if the
            // control is loaded again.
            this.Loaded -= PanoramaControl_Loaded;

            Control_CommonControl_PanTiltFrame.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            Control_CommonControl_PanTiltFrame.DragMoveCompleted += PanTiltFrameDragMoved;
            Control_CommonControl_PanTiltFrame.DragEnterCompleted += PanTiltFrameDragEntered;
            
            Control_CommonControl_WideFrame.BorderBrush = new SolidColorBrush(Color.FromRgb(50, 255, 0));
            Control_CommonControl_WideFrame.DragMoveCompleted += WideFrameDragMoved;
            
            Control_CommonControl_TeleFrame.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            Control_CommonControl_TeleFrame.DragMoveCompleted += TeleFrameDragMoved;
        }

        public void CameraInfoCompleted(CameraInformation cameraInfo)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                // Invoke runs the redraw synchronously on the UI thread, which lets this method be
                // called from another thread. The cameraInfo argument is not read.
                Dispatcher.Invoke(() =>
                {
                    UpdateAllFrames(null);
                });
            }
        }

        public void ChangePreviewFrame(VisibleAreaInfo info)
        {
            // Replaces the edited info before both refreshes, because each of them reads the field
            // and not the argument.
            visibleAreaInfo = info;
            UpdateAllFrames(null);
            UpdateAllFrameVisibility(info);
        }

        private void UpdateAllFrameVisibility(object disused)
        {
            // All four elements share one visibility: visible only while an info object exists and
            // its IsApply flag is set.
            Visibility v =
                (visibleAreaInfo != null && visibleAreaInfo.IsApply)
                ? Visibility.Visible : Visibility.Collapsed;
            Control_Grid_Center.Visibility = v;
            Control_CommonControl_PanTiltFrame.Visibility = v;
            Control_CommonControl_WideFrame.Visibility = v;
            Control_CommonControl_TeleFrame.Visibility = v;
        }

        private void UpdateAllFrames(object disused)
        {
            // The pan-tilt frame is placed first because the maximum sizes read its size, and the
            // wide and tele frames then use its rect as their movable region, which keeps them
            // inside it.
            UpdatePanTiltFrameLocationAndSize(null);
            SetAllFrameMaxSize(movableAreaInfo);
            UpdateWideFrameSize();

            Control_CommonControl_WideFrame.MovableRegion =
                Control_CommonControl_PanTiltFrame.RectValue;

            UpdateTeleFrameSize();

            Control_CommonControl_TeleFrame.MovableRegion =
                Control_CommonControl_PanTiltFrame.RectValue;
        }

        private void UpdatePanTiltFrameLocationAndSize(object disused)
        {
            if (movableAreaInfo.IsFill == false) return;
            if (visibleAreaInfo == null) return;

            VisibleAreaInfo visibleAreaInfoTmp = movableAreaInfo.VisibleArea;

            // Each set edge is clamped inward to the default area. Left uses Max and Right uses
            // Min; Top uses Min and Bottom uses Max because Top is the larger tilt value. An unset
            // edge takes the default outright.
            int visibleAreaInfoLeft = (visibleAreaInfo.Left == int.MinValue)
                ? visibleAreaInfoTmp.Left : Math.Max(visibleAreaInfo.Left, visibleAreaInfoTmp.Left);
            int visibleAreaInfoTop = (visibleAreaInfo.Top == int.MinValue)
                ? visibleAreaInfoTmp.Top : Math.Min(visibleAreaInfo.Top, visibleAreaInfoTmp.Top);
            int visibleAreaInfoRight = (visibleAreaInfo.Right == int.MinValue)
                ? visibleAreaInfoTmp.Right : Math.Min(visibleAreaInfo.Right, visibleAreaInfoTmp.Right);
            int visibleAreaInfoBottom = (visibleAreaInfo.Bottom == int.MinValue)
                ? visibleAreaInfoTmp.Bottom : Math.Max(visibleAreaInfo.Bottom, visibleAreaInfoTmp.Bottom);

            // Width and height are absolute differences, so the rect is well formed whatever the
            // edge order.
            Rect visibleAreaCtrl = DegreeToCtrl(new Rect(
                visibleAreaInfoLeft,
                visibleAreaInfoTop,
                Math.Abs(visibleAreaInfoLeft - visibleAreaInfoRight),
                Math.Abs(visibleAreaInfoTop - visibleAreaInfoBottom)));

            Control_CommonControl_PanTiltFrame.RectValue = visibleAreaCtrl;

            Point visibleCenter = new Point(visibleAreaCtrl.Left + visibleAreaCtrl.Width / 2.0,
                visibleAreaCtrl.Top + visibleAreaCtrl.Height / 2.0);

            // Moves the center marker so that its middle sits on the frame's middle. Example: a
            // rect at left 100, top 40, size 200×100 has its center at (200, 90), so a 20×20
            // marker gets a margin of 190, 80.
            Control_Grid_Center.Margin = new Thickness(visibleCenter.X - Control_Grid_Center.Width / 2.0,
                visibleCenter.Y - Control_Grid_Center.Height / 2.0,
                 Control_Grid_Center.Margin.Right, Control_Grid_Center.Margin.Bottom);
        }

        private void UpdateWideFrameSize()
        {
            if (movableAreaInfo.IsFill == false) return;
            if (visibleAreaInfo == null) return;

            // An unset wide limit draws the frame at the largest zoom width, ZoomMax. The rect is
            // anchored at (0,0), and only its size comes from the zoom value.
            int tmpWidth = (visibleAreaInfo.Wide == int.MinValue)
                ? movableAreaInfo.ZoomMax : visibleAreaInfo.Wide;

            Size visibleAreaSize = DegreeToCtrl(new Size(tmpWidth, tmpWidth * VideoAspectRatio));
            Control_CommonControl_WideFrame.RectValue = new Rect(new Point(0.0, 0.0), visibleAreaSize);
        }

        private void UpdateTeleFrameSize()
        {
            if (movableAreaInfo.IsFill == false) return;
            if (visibleAreaInfo == null) return;

            // An unset tele limit draws the frame at the smallest zoom width, ZoomMin.
            int tmpWidth = (visibleAreaInfo.Tele == int.MinValue)
                ? movableAreaInfo.ZoomMin : visibleAreaInfo.Tele;
            
            Size visibleAreaSize = DegreeToCtrl(new Size(tmpWidth, tmpWidth * VideoAspectRatio));
            Control_CommonControl_TeleFrame.RectValue = new Rect(new Point(0.0, 0.0), visibleAreaSize);
        }
        
        private void SetAllFrameMaxSize(MovableAreaInfo info)
        {
            if (info == null) return;
            if (info.ZoomMax == int.MinValue) return;

            Size zoomMaxSize = DegreeToCtrl(new Size(info.ZoomMax, info.ZoomMax * VideoAspectRatio));
            // The cap is the smaller of the pan-tilt frame's size and ZoomMax converted to control
            // units. Tele copies the wide caps, so both frames share one upper bound.
            Control_CommonControl_WideFrame.MaxWidth = Math.Min(Control_CommonControl_PanTiltFrame.Width, zoomMaxSize.Width);
            Control_CommonControl_WideFrame.MaxHeight = Math.Min(Control_CommonControl_PanTiltFrame.Height, zoomMaxSize.Height);

            Control_CommonControl_TeleFrame.MaxWidth = Control_CommonControl_WideFrame.MaxWidth;
            Control_CommonControl_TeleFrame.MaxHeight = Control_CommonControl_WideFrame.MaxHeight;
        }

        private void SetAllFrameMinSize(MovableAreaInfo info)
        {
            if (info == null) return;
            if (info.ZoomMin == int.MinValue) return;

            // The size of the narrowest zoom becomes the minimum for all three frames, so none can
            // be shrunk below one field of view.
            Size zoomMinSize = DegreeToCtrl(new Size(info.ZoomMin, info.ZoomMin * VideoAspectRatio));
            Control_CommonControl_PanTiltFrame.MinWidth = zoomMinSize.Width;
            Control_CommonControl_PanTiltFrame.MinHeight = zoomMinSize.Height;

            Control_CommonControl_WideFrame.MinWidth = zoomMinSize.Width;
            Control_CommonControl_WideFrame.MinHeight = zoomMinSize.Height;
            
            Control_CommonControl_TeleFrame.MinWidth = zoomMinSize.Width;
            Control_CommonControl_TeleFrame.MinHeight = zoomMinSize.Height;
        }

        protected void SetPanTiltFrameMovableRegion(MovableAreaInfo info)
        {
            if (movableAreaInfo.IsFill == false) return;

            // Holds the frame's current rect in control units; it is read before the outer region
            // is replaced.
            Rect currentPanTiltFrameDegree = Control_CommonControl_PanTiltFrame.RectValue;

            VisibleAreaInfo infoTmp = movableAreaInfo.VisibleArea;
            // The outer region is the whole default visible area.
            Control_CommonControl_PanTiltFrame.MovableRegion = DegreeToCtrl(new Rect(
                infoTmp.Left, infoTmp.Top, infoTmp.Width, infoTmp.Height));


            int PanTiltImageTopDegree = 0;
            int PanTiltImageBottomDegree = 0;
            if (Application.Current != null
                && ((App)Application.Current).VideoSeries == ImageSizeForVBAdminTools.VideoSeriesType.VBX55)
            {
                // Shrinks the tilt range by half the minimum view height, rounded up. 3/8 is half
                // of 3/4, and 9/32 below is half of 9/16. Example: ZoomMin 100 gives (300+7)/8 =
                // 38 here and (900+31)/32 = 29 in the other branch.
                PanTiltImageTopDegree = movableAreaInfo.TiltMax - (movableAreaInfo.ZoomMin * 3 + 7) / 8;
                PanTiltImageBottomDegree = movableAreaInfo.TiltMin + (movableAreaInfo.ZoomMin * 3 + 7) / 8;
            }
            else
            {
                PanTiltImageTopDegree = movableAreaInfo.TiltMax - (movableAreaInfo.ZoomMin * 9 + 31) / 32;
                PanTiltImageBottomDegree = movableAreaInfo.TiltMin + (movableAreaInfo.ZoomMin * 9 + 31) / 32;
            }

            // Pan is shrunk by half the minimum view width, rounded up: ZoomMin 100 gives
            // (100+1)/2 = 50 on each side.
            int PanTiltImageLeftDegree = movableAreaInfo.PanMin + (movableAreaInfo.ZoomMin + 1) / 2;
            int PanTiltImageRightDegree = movableAreaInfo.PanMax - (movableAreaInfo.ZoomMin + 1) / 2;
            
            Rect MovableAreaCtrl = DegreeToCtrl(new Rect(
                PanTiltImageLeftDegree, PanTiltImageTopDegree,
                PanTiltImageRightDegree - PanTiltImageLeftDegree,
                Math.Abs(PanTiltImageBottomDegree - PanTiltImageTopDegree)));

            // Each edge is the tighter of two limits: the shrunk pan-tilt area, and the current
            // frame inset by its minimum size, so the frame cannot be dragged smaller than that
            // minimum.
            RectControl.Region tmpInnerMovableRegion = new RectControl.Region
            {
                Left = Math.Max(MovableAreaCtrl.Left, currentPanTiltFrameDegree.Left
                                + Control_CommonControl_PanTiltFrame.MinWidth),
                Top = Math.Max(MovableAreaCtrl.Top, currentPanTiltFrameDegree.Top
                                + Control_CommonControl_PanTiltFrame.MinHeight),
                Right = Math.Min(MovableAreaCtrl.Right, currentPanTiltFrameDegree.Right
                                - Control_CommonControl_PanTiltFrame.MinWidth),
                Bottom = Math.Min(MovableAreaCtrl.Bottom, currentPanTiltFrameDegree.Bottom
                                - Control_CommonControl_PanTiltFrame.MinHeight),
            };

            // Widens the inner region by a tenth of one degree's size in control units on each
            // side.
            Size pix = GetPixPerDegree();
            tmpInnerMovableRegion.Left -= pix.Width / 10;
            tmpInnerMovableRegion.Top -= pix.Height / 10;
            tmpInnerMovableRegion.Right += pix.Width / 10;
            tmpInnerMovableRegion.Bottom += pix.Height / 10;

            Control_CommonControl_PanTiltFrame.InnerMovableRegion = tmpInnerMovableRegion;
        }

        private void SetTeleWideFrameAspectRatio(MovableAreaInfo info)
        {
            if (info == null) return;
            if (info.ZoomMax == int.MinValue) return;

            Size maxZoom = DegreeToCtrl(new Size(info.ZoomMax, info.ZoomMax * VideoAspectRatio));
            // The ratio is taken in control units after conversion, and both frames share it, so
            // they keep the same shape when DegreeToCtrl scales its axes differently.
            Control_CommonControl_WideFrame.AspectRatio = maxZoom.Height / maxZoom.Width;
            Control_CommonControl_TeleFrame.AspectRatio = maxZoom.Height / maxZoom.Width;
        }

        /// <summary>
        /// ドラッグ開始後に呼ばれます。
        /// </summary>
        private void PanTiltFrameDragEntered()
        {
            // Rebuilt at drag start because the inner region depends on where the frame is at that
            // moment.
            SetPanTiltFrameMovableRegion(movableAreaInfo);
        }

        private void PanTiltFrameDragMoved()
        {
            Rect currentPanTiltFrameCtrl = Control_CommonControl_PanTiltFrame.RectValue;
            Rect currentPanTiltFrameDegree= CtrlToDegree(currentPanTiltFrameCtrl);

            // DownArea shows which edges were grabbed, and only those are written back. In the
            // degree rect Top is the upper value, so Bottom is Top minus Height and Right is Left
            // plus Width.
            if ((Control_CommonControl_PanTiltFrame.DownArea & RectControl.DownAreaKind.Top) != 0) visibleAreaInfo.Top = (int)currentPanTiltFrameDegree.Top;
            if ((Control_CommonControl_PanTiltFrame.DownArea & RectControl.DownAreaKind.Bottom) != 0) visibleAreaInfo.Bottom = (int)currentPanTiltFrameDegree.Top - (int)currentPanTiltFrameDegree.Height;
            if ((Control_CommonControl_PanTiltFrame.DownArea & RectControl.DownAreaKind.Left) != 0) visibleAreaInfo.Left = (int)currentPanTiltFrameDegree.Left;
            if ((Control_CommonControl_PanTiltFrame.DownArea & RectControl.DownAreaKind.Right) != 0) visibleAreaInfo.Right = (int)currentPanTiltFrameDegree.Left + (int)currentPanTiltFrameDegree.Width;

            // Snaps or clears out-of-range edges before the zoom limits below are checked against
            // them.
            Keep360Degrees();


            VisibleAreaInfo VisibleTmp = movableAreaInfo.VisibleArea;
            // Unset edges are resolved to defaults here only for the clamping below; the stored
            // fields stay unset.
            int visibleLeft = (visibleAreaInfo.Left == int.MinValue)
                ? VisibleTmp.Left : visibleAreaInfo.Left;
            int visibleTop = (visibleAreaInfo.Top == int.MinValue)
                ? VisibleTmp.Top : visibleAreaInfo.Top;
            int visibleRight = (visibleAreaInfo.Right == int.MinValue)
                ? VisibleTmp.Right : visibleAreaInfo.Right;
            int visibleBottom = (visibleAreaInfo.Bottom == int.MinValue)
                ? VisibleTmp.Bottom : visibleAreaInfo.Bottom;
            
            // Tele may not exceed the horizontal span, the vertical span divided by the aspect
            // ratio (rounded up) or the default wide, and may not go below the default tele. Max
            // comes last, so that floor wins on conflict. Example: span 2000 by 1000 at ratio
            // 0.5625 caps 2500 to 2000, then to 1778.
            if (visibleAreaInfo.Tele != int.MinValue)
            {
                visibleAreaInfo.Tele = Math.Min(visibleAreaInfo.Tele, visibleRight - visibleLeft);
                visibleAreaInfo.Tele = Math.Min(visibleAreaInfo.Tele, (int)Math.Ceiling((visibleTop - visibleBottom) / Control_CommonControl_TeleFrame.AspectRatio));
                visibleAreaInfo.Tele = Math.Min(visibleAreaInfo.Tele, VisibleTmp.Wide);
                visibleAreaInfo.Tele = Math.Max(visibleAreaInfo.Tele, VisibleTmp.Tele);
            }
            
            // Wide gets the same four limits as tele.
            if (visibleAreaInfo.Wide != int.MinValue)
            {
                visibleAreaInfo.Wide = Math.Min(visibleAreaInfo.Wide, visibleRight - visibleLeft);
                visibleAreaInfo.Wide = Math.Min(visibleAreaInfo.Wide, (int)Math.Ceiling((visibleTop - visibleBottom) / Control_CommonControl_WideFrame.AspectRatio));
                visibleAreaInfo.Wide = Math.Min(visibleAreaInfo.Wide, VisibleTmp.Wide);
                visibleAreaInfo.Wide = Math.Max(visibleAreaInfo.Wide, VisibleTmp.Tele);
            }

            // Redraws every frame from the clamped values before subscribers see them.
            UpdateAllFrames(null);
            
            if (_ChangePreviewFrameCompleted != null) _ChangePreviewFrameCompleted(visibleAreaInfo);
        }
        
        private void WideFrameDragMoved()
        {
            // The frame's width in degrees, rounded, becomes the wide limit. Tele is then lowered
            // if needed, so tele never exceeds wide.
            visibleAreaInfo.Wide = (int)Math.Round(CtrlToDegree(Control_CommonControl_WideFrame.RectValue).Width);

            if (visibleAreaInfo.Tele != int.MinValue)
            {
                visibleAreaInfo.Tele = Math.Min(visibleAreaInfo.Wide, visibleAreaInfo.Tele);
            }

            UpdateTeleFrameSize();
            UpdateWideFrameSize();
            if (_ChangePreviewFrameCompleted != null) _ChangePreviewFrameCompleted(visibleAreaInfo);
        }

        private void TeleFrameDragMoved()
        {
            // Mirror of the wide handler: wide is raised to at least the new tele width.
            visibleAreaInfo.Tele = (int)Math.Round(CtrlToDegree(Control_CommonControl_TeleFrame.RectValue).Width);

            if (visibleAreaInfo.Wide != int.MinValue)
            {
                visibleAreaInfo.Wide = Math.Max(visibleAreaInfo.Tele, visibleAreaInfo.Wide);
            }
            
            UpdateTeleFrameSize();
            UpdateWideFrameSize();
            if (_ChangePreviewFrameCompleted != null) _ChangePreviewFrameCompleted(visibleAreaInfo);
        }

        /// <summary>
        /// 上下左右の360°を保つ処理を行います。
        /// </summary>
        private void Keep360Degrees()
        {
            VisibleAreaInfo VisibleTmp = movableAreaInfo.VisibleArea;

            // An edge beyond the range limit snaps to that limit when it is closer to it than to
            // the default edge; otherwise it becomes unset. Example: Left −18050 with default
            // −17000 is 51 from −17999 and 1050 from the default, so it snaps to −17999.
            if (visibleAreaInfo.Left != int.MinValue && visibleAreaInfo.Left < -17999)
            {
                int pLeftIf360Degree = Math.Abs(Math.Abs(visibleAreaInfo.Left) - 17999);
                int pLeftIfOriginalWideDegree = Math.Abs(Math.Abs(visibleAreaInfo.Left) - Math.Abs(VisibleTmp.Left));
                visibleAreaInfo.Left = (pLeftIf360Degree < pLeftIfOriginalWideDegree) ? -17999 : int.MinValue;
            }

            // Right uses the upper limit 18000 with the same nearer-wins rule.
            if (visibleAreaInfo.Right != int.MinValue && visibleAreaInfo.Right > 18000)
            {
                int pRightIf360Degree = Math.Abs(Math.Abs(visibleAreaInfo.Right) - 18000);
                int pRightIfOriginalWideDegree = Math.Abs(Math.Abs(visibleAreaInfo.Right) - Math.Abs(VisibleTmp.Right));
                visibleAreaInfo.Right = (pRightIf360Degree < pRightIfOriginalWideDegree) ? 18000 : int.MinValue;
            }

            // Bottom shares the lower limit −17999 with Left.
            if (visibleAreaInfo.Bottom != int.MinValue && visibleAreaInfo.Bottom < -17999)
            {
                int pBottomIf360Degree = Math.Abs(Math.Abs(visibleAreaInfo.Bottom) - 17999);
                int pBottomIfOriginalWideDegree = Math.Abs(Math.Abs(visibleAreaInfo.Bottom) - Math.Abs(VisibleTmp.Bottom));
                visibleAreaInfo.Bottom = (pBottomIf360Degree < pBottomIfOriginalWideDegree) ? -17999 : int.MinValue;
            }

            // Top shares the upper limit 18000 with Right.
            if (visibleAreaInfo.Top != int.MinValue && visibleAreaInfo.Top > 18000)
            {
                int pTopIf360Degree = Math.Abs(Math.Abs(visibleAreaInfo.Top) - 18000);
                int pTopIfOriginalWideDegree = Math.Abs(Math.Abs(visibleAreaInfo.Top) - Math.Abs(VisibleTmp.Top));
                visibleAreaInfo.Top = (pTopIf360Degree < pTopIfOriginalWideDegree) ? 18000 : int.MinValue;
            }
        }

        private Size GetPixPerDegree()
        {
            // Converting a 1×1 degree size gives the control units per degree on each axis, which
            // may differ between the two axes.
            Size sizeOf1Degree = new Size(1, 1);
            return DegreeToCtrl(sizeOf1Degree);
        }
    }
}
