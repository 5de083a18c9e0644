/*
 * Draws a movable, resizable preview frame and a visible-area frame over a camera panorama and
 * keeps them in step with pan, tilt and zoom values. Camera limits arrive in
 * CameraInformationCompleted and are raised through the dispatcher. They feed SetVisibleAreaFrame,
 * which sizes both frames and the preview frame's movable region in control coordinates.
 * SetPreviewFrame turns a PTZ value into the preview rectangle, while the drag, click and move
 * handlers turn the rectangle back into a clamped PTZ value. Both directions update
 * PreviewFrameInfo, recolour the visible-area frame and raise ChangePreviewFrameCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset
{
    public partial class PresetSettingPanoramaControl : PanoramaControl
    {

        public delegate void ChangePreviewFrameCompletedDelegate(PTZInfo info);
        /// <summary>
        /// Backing list for ChangePreviewFrameCompleted; it is null while nothing is subscribed,
        /// which SetPreviewFrame and PreviewFrameDraggedOrMoved check before invoking it.
        /// </summary>
        private ChangePreviewFrameCompletedDelegate l;
        /// <summary>
        /// Raised with the PTZ value the preview frame now shows, whether it was set from code or
        /// by the user.
        /// </summary>
        public event ChangePreviewFrameCompletedDelegate ChangePreviewFrameCompleted
        {
            add
            {
                ChangePreviewFrameCompletedDelegate l2, l3;
                // Lock-free add: combine with a snapshot, then swap the result in only if the
                // field still holds that snapshot; if another thread changed it meanwhile, retry
                // with the new value so no subscriber is lost.
                do
                {
                    l2 = l;
                    l3 = (ChangePreviewFrameCompletedDelegate)
                        Delegate.Combine(l2, value);
                } while (l2 != Interlocked.CompareExchange(ref l, l3, l2));
            }
            remove
            {
                ChangePreviewFrameCompletedDelegate l2, l3;
                // Same compare-and-swap retry as add, so concurrent removals and additions do not
                // overwrite each other.
                do
                {
                    l2 = l;
                    l3 = (ChangePreviewFrameCompletedDelegate)
                        Delegate.Remove(l2, value);
                } while (l2 != Interlocked.CompareExchange(ref l, l3, l2));
            }
        }

        /// <summary>
        /// Camera parameter names read in CameraInformationCompleted; position i must match index i
        /// of cameraInfoParametersType and CameraInfoParameter value i, because the result array is
        /// decoded by position.
        /// </summary>
        private static string[] cameraInfoParameters = new String[]{
            "c.1.zoom.d",
            "c.1.zoom.limit.max",
            "c.1.pan.limit.min",
            "c.1.pan.limit.max",
            "c.1.tilt.limit.min",
            "c.1.tilt.limit.max",
            "c.1.panorama.1.view",
            "c.1.panorama.1.image"
        };

        /// <summary>
        /// Expected type for each name above, in the same order.
        /// </summary>
        private static Type[] cameraInfoParametersType = new Type[]{
            typeof(Int32),
            typeof(Int32),
            typeof(Int32),
            typeof(Int32),
            typeof(Int32),
            typeof(Int32),
            typeof(System.Windows.Rect),
            typeof(String)
        };

        /// <summary>
        /// Indexes into the two arrays above; reordering any of the three breaks the switch in
        /// CameraInformationCompleted.
        /// </summary>
        private enum CameraInfoParameter : int
        {
            /// <summary>
            /// The value read from this slot becomes the lower zoom limit (ZoomMin).
            /// </summary>
            ZoomDigitalBoundary = 0,
            ZoomLimitMax = 1,
            PanLimitMin = 2,
            PanLimitMax = 3,
            TiltLimitMin = 4,
            TiltLimitMax = 5,
            PanoramaView = 6,
            PanoramaImage = 7
        }

        /// <summary>
        /// Write-only switch that enables or disables moving and resizing of the preview frame
        /// together.
        /// </summary>
        private Boolean isPreviewFrameControlable
        {
            set
            {
                this.Control_CommonControl_PreviewFrame.IsMovable = value;
                this.Control_CommonControl_PreviewFrame.IsResizeable = value;
            }
        }

        /// <summary>
        /// Last PTZ value applied to or produced by the preview frame; SetVisibleAreaFrameColor
        /// skips its checks while any field is Int32.MinValue.
        /// </summary>
        public Selnevel.Common.Tools.PTZInfo PreviewFrameInfo { get; set; }
        /// <summary>
        /// Full movable area in control coordinates; it stays Rect.Empty until SetVisibleAreaFrame
        /// runs with filled limits, and while it is empty the region adjust and reset methods do
        /// nothing.
        /// </summary>
        private Rect movableRegionOfMaxWide = Rect.Empty;

        public delegate bool IsPresetModeDeleagate();
        /// <summary>
        /// Called without a null check by the layout, status and mouse code, so it must be assigned
        /// before those run.
        /// </summary>
        public IsPresetModeDeleagate IsPresetMode;

        public PresetSettingPanoramaControl()
        {
            this.InitializeComponent();
            this.PreviewFrameInfo = new PTZInfo();
            // Both kinds of area update lead to the same recomputation, so either change redraws
            // both frames.
            this.MovableAreaInfoUpdated += new UpdateMovableAreaInfoCompleted(SetVisibleAreaFrame);
            this.VisibleAreaInfoUpdated += new UpdateVisibleAreaInfoCompleted(SetVisibleAreaFrame);
        }

        private void Control_UserControl_PresetSettingPanoramaControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes itself so the styling and drag wiring happen only on the first load,
            // even if the control is loaded again.
            this.Loaded -= new RoutedEventHandler(Control_UserControl_PresetSettingPanoramaControl_Loaded);

            Control_CommonControl_VisibleAreaFrame.BorderThickness = 1.5;
            Control_CommonControl_PreviewFrame.BorderThickness = 1.5;
            Control_CommonControl_PreviewFrame.BorderBrush = Brushes.Yellow;

            // Drag enter shrinks the movable region, drag leave restores it, and a completed move
            // converts the rectangle back to PTZ.
            Control_CommonControl_PreviewFrame.DragEnterCompleted += new RectControl.DragDelegate(PreviewFrameDragEnterCompleted);
            Control_CommonControl_PreviewFrame.DragLeaveCompleted += new RectControl.DragDelegate(PreviewFrameDragLeaveCompleted);
            Control_CommonControl_PreviewFrame.DragMoveCompleted += new RectControl.DragDelegate(PreviewFrameDraggedOrMoved);
        }
        /// <summary>
        /// Starts true, so the first call to SetMouseUpEvent that does anything is a removal; the
        /// flag keeps the handler from being added twice or removed while absent.
        /// </summary>
        private bool isMouseUpEventRegist = true;
        /// <summary>
        /// Attaches or detaches the click-to-move handler; repeating a call with the same argument
        /// does nothing. Dragging detaches it so the button release that ends a drag is not also
        /// handled as a click, and PreviewMouseMove attaches it again once the button is up.
        /// </summary>
        public void SetMouseUpEvent(bool isRegist)
        {
            if (isRegist && !this.isMouseUpEventRegist)
            {
                this.Control_UserControl_PresetSettingPanoramaControl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Control_UserControl_PresetSettingPanoramaControl_PreviewMouseLeftButtonUp);
                this.isMouseUpEventRegist = true;
            }
            else if (!isRegist && this.isMouseUpEventRegist)
            {
                this.Control_UserControl_PresetSettingPanoramaControl.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(Control_UserControl_PresetSettingPanoramaControl_PreviewMouseLeftButtonUp);
                this.isMouseUpEventRegist = false;
            }
        }

        /// <summary>
        /// Recomputes both frames from movableAreaInfo and visibleAreaInfo and then reapplies the
        /// preview frame; it returns early until the movable limits are filled.
        /// </summary>
        private void SetVisibleAreaFrame(object info)
        {
            if (!this.movableAreaInfo.IsFill)
            {
                return;
            }
            this.movableRegionOfMaxWide = DegreeToCtrl(new Rect(this.movableAreaInfo.VisibleArea.Left, this.movableAreaInfo.VisibleArea.Top, this.movableAreaInfo.VisibleArea.Width, this.movableAreaInfo.VisibleArea.Height));
            // Int32.MinValue marks an unset visible-area edge, which falls back to the movable
            // edge; set edges are intersected with it. Tilt grows upward, so the top takes the
            // smaller value and the bottom the larger. Example: movable left -170 and visible left
            // -200 give -170.
            int left = Int32.MinValue == this.visibleAreaInfo.Left ? this.movableAreaInfo.VisibleArea.Left : Math.Max(this.visibleAreaInfo.Left, this.movableAreaInfo.VisibleArea.Left);
            int top = Int32.MinValue == this.visibleAreaInfo.Top ? this.movableAreaInfo.VisibleArea.Top : Math.Min(this.visibleAreaInfo.Top, this.movableAreaInfo.VisibleArea.Top);
            int right = Int32.MinValue == this.visibleAreaInfo.Right ? this.movableAreaInfo.VisibleArea.Right : Math.Min(this.visibleAreaInfo.Right, this.movableAreaInfo.VisibleArea.Right);
            int bottom = Int32.MinValue == this.visibleAreaInfo.Bottom ? this.movableAreaInfo.VisibleArea.Bottom : Math.Max(this.visibleAreaInfo.Bottom, this.movableAreaInfo.VisibleArea.Bottom);
            // Abs keeps both sizes non-negative; with tilt growing upward, top minus bottom is the
            // height.
            int width = Math.Abs(left - right);
            int height = Math.Abs(top - bottom);
            this.Control_CommonControl_VisibleAreaFrame.RectValue = DegreeToCtrl(new Rect(left, top, width, height));
            this.Control_CommonControl_VisibleAreaFrame.Visibility = this.visibleAreaInfo.IsApply ? Visibility.Visible : Visibility.Collapsed;

            this.Control_CommonControl_PreviewFrame.MovableRegion = DegreeToCtrl(new Rect(this.movableAreaInfo.VisibleArea.Left, this.movableAreaInfo.VisibleArea.Top, this.movableAreaInfo.VisibleArea.Width, this.movableAreaInfo.VisibleArea.Height));
            // The largest preview frame is ZoomMax wide with a 16:9 height, e.g. ZoomMax 6000
            // gives (54000 + 15) / 16 = 3375.
            Size maxSize = DegreeToCtrl(new Size(this.movableAreaInfo.ZoomMax, (this.movableAreaInfo.ZoomMax * 9 + 15) / 16));
            this.Control_CommonControl_PreviewFrame.MaxWidth = maxSize.Width;
            this.Control_CommonControl_PreviewFrame.MaxHeight = maxSize.Height;
            // Stored as height over width, e.g. 3375 / 6000 = 0.5625.
            this.Control_CommonControl_PreviewFrame.AspectRatio = maxSize.Height / maxSize.Width;

            // In preset mode the frame is reset to an empty rectangle with a red marker and no
            // event; otherwise the stored value is reapplied, which also raises
            // ChangePreviewFrameCompleted.
            SetPreviewFrame(this.IsPresetMode() ? null : this.PreviewFrameInfo);
        }

        /// <summary>
        /// Positions the preview frame for a PTZ value, or empties it when the value is null, has
        /// an unset field, lies outside the camera limits, or the limits are not yet filled. A
        /// non-null value is stored in PreviewFrameInfo even when it is rejected.
        /// </summary>
        public void SetPreviewFrame(PTZInfo info)
        {
            Rect centerMarkerRect = new Rect(0, 0, 0, 0);

            if (info != null)
            {
                this.PreviewFrameInfo.Copy(info);
            }

            if (info != null && Int32.MinValue != info.Pan && Int32.MinValue != info.Tilt && Int32.MinValue != info.Zoom
                && this.movableAreaInfo.IsFill
                && info.Pan <= this.movableAreaInfo.PanMax && info.Pan >= this.movableAreaInfo.PanMin
                && info.Tilt <= this.movableAreaInfo.TiltMax && info.Tilt >= this.movableAreaInfo.TiltMin
                && info.Zoom <= this.movableAreaInfo.ZoomMax && info.Zoom >= this.movableAreaInfo.ZoomMin)
            {
                int pan = info.Pan;
                int tilt = info.Tilt;
                int zoom = info.Zoom;
                // Builds a degree rectangle whose top is the higher tilt: width is zoom, height is
                // about zoom * 9 / 16, and top and left sit half a frame from the centre. Example:
                // zoom 3000 gives width 3000, height 27031 / 16 = 1689 and top = tilt + 844.
                int top = tilt + (zoom * 9 + 31) / 32;
                int left = pan - (zoom + 1) / 2;
                int width = zoom;
                int height = (zoom * 9 + 31) / 16;
                // Each margin is half the gap between this frame and the largest frame, which
                // limits the centre so that a maximum-size frame around it would still fit in the
                // movable area. Example: ZoomMax 6000 and zoom 3000 give marginWidth 3001 / 2 =
                // 1500.
                int marginWidth = (this.movableAreaInfo.ZoomMax - width + 1) / 2;
                int marginHeigth = ((this.movableAreaInfo.ZoomMax * 9 + 31) / 16 - height + 1) / 2;
                // Vertical clamp: the top may not rise above the movable top minus the margin, and
                // if the bottom edge minus the margin falls below the movable bottom the frame is
                // pushed up; that second rule wins when both apply.
                top = Math.Min(top, this.movableAreaInfo.VisibleArea.Top - marginHeigth);
                if (top - height - marginHeigth < this.movableAreaInfo.VisibleArea.Bottom)
                {
                    top = this.movableAreaInfo.VisibleArea.Bottom + height + marginHeigth;
                }
                // Horizontal clamp works the same way; the right-edge check runs last and wins.
                left = Math.Max(left, this.movableAreaInfo.VisibleArea.Left + marginWidth);
                if (left + width + marginWidth > this.movableAreaInfo.VisibleArea.Right)
                {
                    left = this.movableAreaInfo.VisibleArea.Right - width - marginWidth;
                }

                this.Control_CommonControl_PreviewFrame.RectValue = DegreeToCtrl(new Rect(left, top, width, height));
                // The marker is centred on the frame in control coordinates.
                centerMarkerRect = Control_CommonControl_PreviewFrame.RectValue;
                SetCenterMarkerColor(true);
            }
            else
            {
                // Invalid or missing values collapse the frame to the converted origin and turn
                // the marker red.
                this.Control_CommonControl_PreviewFrame.RectValue = DegreeToCtrl(new Rect(0, 0, 0, 0));
                centerMarkerRect = DegreeToCtrl(new Rect(0, 0, 0, 0));
                SetCenterMarkerColor(false);
            }
            this.Control_CommonControl_PreviewFrame.Visibility = Visibility.Visible;
            SetVisibleAreaFrameColor();
            SetCenterMarker(new Point(centerMarkerRect.Left + centerMarkerRect.Width / 2, centerMarkerRect.Top + centerMarkerRect.Height / 2));

            // A null input raises no event, so the preset-mode reset in SetVisibleAreaFrame stays
            // silent; rejected non-null values are still reported.
            if (l != null && info != null)
            {
                l(info);
            }
        }

        /// <summary>
        /// Start of a drag: the click-to-move handler is detached for its duration, and the
        /// shrunken movable region is applied only when the frame reports IsMoving.
        /// </summary>
        private void PreviewFrameDragEnterCompleted()
        {
            this.SetMouseUpEvent(false);
            if (this.Control_CommonControl_PreviewFrame.IsMoving)
            {
                AdjustMovableRegionForPreviewFrame();
            }
        }

        /// <summary>
        /// Restores the full movable region; the mouse-up handler stays detached until
        /// PreviewMouseMove sees the button released.
        /// </summary>
        private void PreviewFrameDragLeaveCompleted()
        {
            ResetMovableRegion();
        }

        /// <summary>
        /// Reads the frame back as PTZ: pan is the centre X, tilt is the top minus half the height,
        /// and zoom is the width, each truncated to an integer and then clamped to the camera
        /// limits when they are known. The clamping changes only the reported value, not the frame.
        /// </summary>
        private void PreviewFrameDraggedOrMoved()
        {
            SetCenterMarker(new Point(this.Control_CommonControl_PreviewFrame.RectValue.Left + this.Control_CommonControl_PreviewFrame.RectValue.Width / 2, this.Control_CommonControl_PreviewFrame.RectValue.Top + this.Control_CommonControl_PreviewFrame.RectValue.Height / 2));
            SetCenterMarkerColor(true);
            PTZInfo info = new PTZInfo();
            Rect rect = CtrlToDegree(this.Control_CommonControl_PreviewFrame.RectValue);
            info.Pan = (int)(rect.Left + rect.Width / 2);
            info.Tilt = (int)(rect.Top - rect.Height / 2);
            info.Zoom = (int)rect.Width;
            if (this.movableAreaInfo.IsFill)
            {
                info.Pan = Math.Min(this.movableAreaInfo.PanMax, info.Pan);
                info.Pan = Math.Max(this.movableAreaInfo.PanMin, info.Pan);
                info.Tilt = Math.Min(this.movableAreaInfo.TiltMax, info.Tilt);
                info.Tilt = Math.Max(this.movableAreaInfo.TiltMin, info.Tilt);
                info.Zoom = Math.Min(this.movableAreaInfo.ZoomMax, info.Zoom);
                info.Zoom = Math.Max(this.movableAreaInfo.ZoomMin, info.Zoom);
            }
            // Stored before recolouring because SetVisibleAreaFrameColor reads PreviewFrameInfo.
            PreviewFrameInfo.Copy(info);
            SetVisibleAreaFrameColor();
            if (l != null)
            {
                l(info);
            }
        }

        /// <summary>
        /// Colours the visible-area frame red when the preview frame reaches outside it and blue
        /// otherwise; it does nothing unless the visible area is applied.
        /// </summary>
        private void SetVisibleAreaFrameColor()
        {
            if (this.visibleAreaInfo.IsApply)
            {
                bool isVisibleAreaFrameOut = false;

                Int32 pan = this.PreviewFrameInfo.Pan;
                Int32 tilt = this.PreviewFrameInfo.Tilt;
                Int32 zoom = this.PreviewFrameInfo.Zoom;
                // With any unset PTZ field no check runs and the frame turns blue.
                if (pan != Int32.MinValue && Int32.MinValue != tilt && Int32.MinValue != zoom)
                {
                    if (Int32.MinValue != this.visibleAreaInfo.Top)
                    {
                        // Half-height uses the same rounding as SetPreviewFrame; e.g. tilt 0 and
                        // zoom 3200 give top (28800 + 31) / 32 = 900, which is outside a visible
                        // top of 800.
                        Int32 top = tilt + (zoom * 9 + 31) / 32;
                        if (this.visibleAreaInfo.Top < top)
                        {
                            isVisibleAreaFrameOut = true;
                        }
                    }
                    if (Int32.MinValue != this.visibleAreaInfo.Bottom)
                    {
                        Int32 bottom = tilt - (zoom * 9 + 31) / 32;
                        if (this.visibleAreaInfo.Bottom > bottom)
                        {
                            isVisibleAreaFrameOut = true;
                        }
                    }
                    if (Int32.MinValue != this.visibleAreaInfo.Left)
                    {
                        Int32 left = pan - (zoom + 1) / 2;
                        if (this.visibleAreaInfo.Left > left)
                        {
                            isVisibleAreaFrameOut = true;
                        }
                    }
                    if (Int32.MinValue != this.visibleAreaInfo.Right)
                    {
                        Int32 right = pan + (zoom + 1) / 2;
                        if (this.visibleAreaInfo.Right < right)
                        {
                            isVisibleAreaFrameOut = true;
                        }
                    }
                    // Zoom must stay between Tele and Wide: a zoom below Tele or above Wide marks
                    // the frame as outside.
                    if (Int32.MinValue != this.visibleAreaInfo.Tele && this.visibleAreaInfo.Tele > zoom)
                    {
                        isVisibleAreaFrameOut = true;
                    }
                    if (Int32.MinValue != this.visibleAreaInfo.Wide && this.visibleAreaInfo.Wide < zoom)
                    {
                        isVisibleAreaFrameOut = true;
                    }
                }
                this.Control_CommonControl_VisibleAreaFrame.BorderBrush = isVisibleAreaFrameOut ? Brushes.Red : Brushes.Blue;
            }
        }

        private void SetCenterMarkerColor(bool isPreviewValueEnable)
        {
            if (isPreviewValueEnable)
            {
                this.Control_Line_CenterH.Stroke = Brushes.Yellow;
                this.Control_Line_CenterV.Stroke = Brushes.Yellow;
            }
            else
            {
                this.Control_Line_CenterH.Stroke = Brushes.Red;
                this.Control_Line_CenterV.Stroke = Brushes.Red;
            }
        }

        /// <summary>
        /// Moves the marker group so its centre lands on the point by changing only the left and
        /// top margins. NaN coordinates leave it where it is; one source of NaN is Rect.Empty,
        /// whose infinite position and negative infinite width sum to NaN.
        /// </summary>
        private void SetCenterMarker(Point point)
        {
            if (!Double.IsNaN(point.X) && !Double.IsNaN(point.Y))
            {
                this.Control_Grid_CenterMarkerGroup.Margin = new Thickness(point.X - this.Control_Grid_CenterMarkerGroup.Width / 2, point.Y - this.Control_Grid_CenterMarkerGroup.Height / 2, this.Control_Grid_CenterMarkerGroup.Margin.Right, this.Control_Grid_CenterMarkerGroup.Margin.Bottom);
            }
        }

        /// <summary>
        /// Shows or hides the marker and preview frame, and always shows them in preset mode;
        /// Hidden keeps their layout space, unlike Collapsed.
        /// </summary>
        public void SetPreviewStatus(bool isStatus)
        {
            if (this.IsPresetMode())
            {
                isStatus = true;
            }
            this.Control_Grid_CenterMarkerGroup.Visibility = isStatus ? Visibility.Visible : Visibility.Hidden;
            this.Control_CommonControl_PreviewFrame.Visibility = isStatus ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Click-to-move in preset mode: the region is shrunk first so the move respects the same
        /// centre limits as SetPreviewFrame, then the new position is converted to PTZ and
        /// reported, and the full region is restored.
        /// </summary>
        private void Control_UserControl_PresetSettingPanoramaControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.movableAreaInfo.IsFill && this.IsPresetMode())
            {
                AdjustMovableRegionForPreviewFrame();
                this.Control_CommonControl_PreviewFrame.MoveByMouseClick(e.GetPosition(this), e.GetPosition(this.Control_UserControl_PresetSettingPanoramaControl));
                PreviewFrameDraggedOrMoved();
                ResetMovableRegion();
            }
        }

        /// <summary>
        /// True once a move event has seen the left button pressed; cleared when a move event sees
        /// it released.
        /// </summary>
        private bool isMouseLeftButtonDown = false;
        private void Control_UserControl_PresetSettingPanoramaControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.IsPresetMode())
            {
                return;
            }
            Point pos = e.GetPosition(this);

            // A released button ends any drag, so the click-to-move handler is reattached here.
            if (e.LeftButton == MouseButtonState.Released)
            {
                this.SetMouseUpEvent(true);
                this.isMouseLeftButtonDown = false;
            }

            // The frame follows the pointer only from the second pressed move event on, because
            // the flag is set after this check. It also stays put while the frame reports it is
            // moving under its own drag.
            if (this.isMouseLeftButtonDown && this.movableAreaInfo.IsFill && !this.Control_CommonControl_PreviewFrame.IsMoving)
            {
                AdjustMovableRegionForPreviewFrame();
                this.Control_CommonControl_PreviewFrame.MoveByMouseClick(e.GetPosition(this), e.GetPosition(this.Control_UserControl_PresetSettingPanoramaControl));
                PreviewFrameDraggedOrMoved();
                ResetMovableRegion();
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.isMouseLeftButtonDown = true;
            }
        }

        /// <summary>
        /// Shrinks the movable region on each side by half the difference between maximum and
        /// current frame size, matching the margins in SetPreviewFrame. Example: a maximum width of
        /// 320 and a width of 160 move the left edge in by 80 and narrow the region by 160.
        /// </summary>
        private void AdjustMovableRegionForPreviewFrame()
        {
            if (!this.movableRegionOfMaxWide.IsEmpty)
            {
                double marginWidth = this.Control_CommonControl_PreviewFrame.MaxWidth - this.Control_CommonControl_PreviewFrame.Width;
                double marginHeight = this.Control_CommonControl_PreviewFrame.MaxHeight - this.Control_CommonControl_PreviewFrame.Height;
                this.Control_CommonControl_PreviewFrame.MovableRegion = new Rect(this.movableRegionOfMaxWide.Left + marginWidth / 2, this.movableRegionOfMaxWide.Top + marginHeight / 2,
                    this.movableRegionOfMaxWide.Width - marginWidth, this.movableRegionOfMaxWide.Height - marginHeight);
            }
        }

        /// <summary>
        /// Undoes AdjustMovableRegionForPreviewFrame; the callers pair the two around each move.
        /// </summary>
        private void ResetMovableRegion()
        {
            if (!this.movableRegionOfMaxWide.IsEmpty)
            {
                this.Control_CommonControl_PreviewFrame.MovableRegion = this.movableRegionOfMaxWide;
            }
        }
        /// <summary>
        /// Decodes the camera values by position into movable limits and panorama geometry, then
        /// raises the update events through the dispatcher. Null values and values of an unexpected
        /// type are skipped, leaving the MovableAreaInfo defaults or the Empty values in place.
        /// </summary>
        public override void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] arragements;
            object[] infos = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out arragements);
            MovableAreaInfo movableAreaInfo = new MovableAreaInfo();
            Rect panoramaRect = Rect.Empty;
            Size panoramaImageSize = Size.Empty;
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ZoomDigitalBoundary:
                            {
                                if (!(infos[i] is Int32))
                                {
                                    // Inside the switch, continue moves on to the next parameter
                                    // of the loop.
                                    continue;
                                }
                                movableAreaInfo.ZoomMin = (Int32)infos[i];
                            }
                            break;
                        case CameraInfoParameter.ZoomLimitMax:
                            {
                                if (!(infos[i] is Int32))
                                {
                                    continue;
                                }
                                movableAreaInfo.ZoomMax = (Int32)infos[i];
                            }
                            break;
                        case CameraInfoParameter.PanLimitMin:
                            {
                                if (!(infos[i] is Int32))
                                {
                                    continue;
                                }
                                movableAreaInfo.PanMin = (Int32)infos[i];
                            }
                            break;
                        case CameraInfoParameter.PanLimitMax:
                            {
                                if (!(infos[i] is Int32))
                                {
                                    continue;
                                }
                                movableAreaInfo.PanMax = (Int32)infos[i];
                            }
                            break;
                        case CameraInfoParameter.TiltLimitMin:
                            {
                                if (!(infos[i] is Int32))
                                {
                                    continue;
                                }
                                movableAreaInfo.TiltMin = (Int32)infos[i];
                            }
                            break;
                        case CameraInfoParameter.TiltLimitMax:
                            {
                                if (!(infos[i] is Int32))
                                {
                                    continue;
                                }
                                movableAreaInfo.TiltMax = (Int32)infos[i];
                            }
                            break;
                        case CameraInfoParameter.PanoramaView:
                            {
                                if (!(infos[i] is Rect))
                                {
                                    continue;
                                }
                                panoramaRect = (Rect)infos[i];
                            }
                            break;
                        case CameraInfoParameter.PanoramaImage:
                            {
                                if (infos[i] is String)
                                {
                                    String panoramaImageInfo = (String)infos[i];
                                    // Splits on both ':' and 'x' and drops empty pieces, so
                                    // "640x480" gives a size of 640 by 480; int.Parse throws on a
                                    // piece that is not numeric.
                                    String[] sizeInfo = panoramaImageInfo.Split(new[] { ":", "x" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (sizeInfo.Length >= 2 && sizeInfo[0] != null && sizeInfo[1] != null)
                                    {
                                        panoramaImageSize = new Size(int.Parse(sizeInfo[0]), int.Parse(sizeInfo[1]));
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Limits are raised only when something was filled. Dispatcher.Invoke runs the
            // handlers on the control's thread and waits for them, so this method can be called
            // from another thread.
            if (!movableAreaInfo.IsEmpty && this.MovableAreaInfoUpdated != null)
            {
                Dispatcher.Invoke(new UpdateMovableAreaInfoCompleted(this.MovableAreaInfoUpdated), movableAreaInfo);
            }
            // Panorama info is raised when either the view or the image size was read; the other
            // one may still be Empty.
            if (!panoramaRect.IsEmpty || !panoramaImageSize.IsEmpty)
            {
                if (this.PanoramaInfoUpdated != null)
                {
                    Dispatcher.Invoke(new UpdatePanoramaInfoCompleted(this.PanoramaInfoUpdated), panoramaRect, panoramaImageSize);
                }
            }
        }

        /// <summary>
        /// In preset mode the frame is locked when the pointer leaves and unlocked on the next left
        /// button press, so it can be dragged or resized only after pressing inside this control.
        /// </summary>
        private void Control_UserControl_PresetSettingPanoramaControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsPresetMode())
            {
                this.isPreviewFrameControlable = false;
            }
        }

        private void Control_UserControl_PresetSettingPanoramaControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsPresetMode())
            {
                this.isPreviewFrameControlable = true;
            }
        }

    }

}
