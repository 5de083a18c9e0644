/*
 * Draws the camera's panorama image, or a gray fill, as the control background and converts
 * between angle rectangles in hundredths of a degree and pixel rectangles. Camera information and
 * image data arrive through public methods that switch to the UI thread with Dispatcher.Invoke and
 * then call the three public delegate fields. The constructor seeds each delegate so that its
 * first step stores the new value, and callers can chain more handlers with +=. The View property
 * picks the angle range the pixel area spans: the panorama's range when known, else the movable
 * area's visible range when IsFill is set, else the whole-sphere default.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// カメラのパノラマ画像を背景に表示し、角度(1/100度)と画素を変換する
    /// 角度の矩形は X が左端のパン、Y が上端のチルト(大きい方)で、高さは下向き。
    /// 派生クラスの XAML が内容を持てるよう、コードだけで作る。
    /// </summary>
    public class PanoramaControl : UserControl
    {
        #region デリゲート

        /// <summary>可動範囲の更新</summary>
        public delegate void UpdateMovableAreaInfoCompleted(MovableAreaInfo info);

        /// <summary>見える範囲制限の更新</summary>
        public delegate void UpdateVisibleAreaInfoCompleted(VisibleAreaInfo info);

        /// <summary>パノラマ画像の見える範囲と大きさの更新</summary>
        public delegate void UpdatePanoramaInfoCompleted(Rect panoramaRect, Size imageSize);

        /// <summary>可動範囲の更新の通知(先頭で movableAreaInfo を更新する)</summary>
        public UpdateMovableAreaInfoCompleted MovableAreaInfoUpdated;

        /// <summary>見える範囲制限の更新の通知(先頭で visibleAreaInfo を更新する)</summary>
        public UpdateVisibleAreaInfoCompleted VisibleAreaInfoUpdated;

        /// <summary>パノラマ画像の見える範囲と大きさの更新の通知(先頭で保持する)</summary>
        public UpdatePanoramaInfoCompleted PanoramaInfoUpdated;

        #endregion

        /// <summary>パノラマ画像がないときの範囲(パン -180～180度、チルト 90～-90度)</summary>
        private static readonly Rect DEFAULT_VIEW = new Rect(-18000, 9000, 36000, 18000);

        /// <summary>カメラの可動範囲</summary>
        protected MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>見える範囲制限の設定</summary>
        protected VisibleAreaInfo visibleAreaInfo = new VisibleAreaInfo();

        /// <summary>パノラマ画像の見える範囲(角度)</summary>
        private Rect panoramaRect = Rect.Empty;

        /// <summary>
        /// 灰色の背景で作成し、更新の通知の先頭で値を保持する
        /// </summary>
        public PanoramaControl()
        {
            this.Background = Brushes.DimGray;
            // Assigning these fields with = instead of += would drop the storing step, and the
            // conversions would then read stale ranges.
            this.MovableAreaInfoUpdated = info => this.movableAreaInfo = info;
            this.VisibleAreaInfoUpdated = info => this.visibleAreaInfo = info;
            this.PanoramaInfoUpdated = (rect, size) =>
            {
                // An empty rectangle keeps the previous panorama range, so
                // CameraInformationCompleted passing Rect.Empty when the camera sent no view does
                // not clear it; only SetPanoramaImage(null) clears it.
                if (!rect.IsEmpty)
                {
                    this.panoramaRect = rect;
                }
            };
        }

        #region カメラ情報・設定

        /// <summary>
        /// カメラ情報(変わった項目)から可動範囲・映像の縦横比とパノラマ画像の範囲を読み、変わっていれば通知する
        /// </summary>
        public virtual void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            object[] values = cameraInfo.GetLastCameraInformationArray(
                new[] { "c.1.pan.limit.min", "c.1.pan.limit.max", "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.zoom.limit.min", "c.1.zoom.limit.max", "c.1.panorama.1.view", "v.list" },
                new[] { typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(Rect), typeof(string) }, out operators);
            // The camera information holds only changed items, so a missing or unparsable limit
            // keeps the previous value; e.g. if only c.1.pan.limit.max changed, every other limit
            // is copied from last.
            Func<int, int, int> limit = (index, current) => values[index] is int ? (int)values[index] : current;
            Rect view = values[6] is Rect ? (Rect)values[6] : Rect.Empty;
            // Runs synchronously on the UI thread, so the movable-area and panorama state are read
            // and written on one thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                MovableAreaInfo last = this.movableAreaInfo;
                // IsHD is true when the video list contains "jpg:1280x720"; without a v.list value
                // the previous flag is kept.
                MovableAreaInfo info = new MovableAreaInfo
                {
                    PanMin = limit(0, last.PanMin), PanMax = limit(1, last.PanMax), TiltMin = limit(2, last.TiltMin), TiltMax = limit(3, last.TiltMax), ZoomMin = limit(4, last.ZoomMin), ZoomMax = limit(5, last.ZoomMax),
                    IsHD = values[7] is string ? ((string)values[7]).Contains("jpg:1280x720") : last.IsHD
                };
                if (info.PanMin != last.PanMin || info.PanMax != last.PanMax || info.TiltMin != last.TiltMin
                    || info.TiltMax != last.TiltMax || info.ZoomMin != last.ZoomMin || info.ZoomMax != last.ZoomMax || info.IsHD != last.IsHD)
                {
                    // The panorama range is stored before the movable-area notification, so
                    // handlers that redraw from it already convert with the new View.
                    this.PanoramaInfoUpdated(view, Size.Empty);
                    this.MovableAreaInfoUpdated(info);
                }
                else if (view != this.panoramaRect && !view.IsEmpty)
                {
                    // The limits are unchanged but the camera reported a new non-empty panorama
                    // range: it is stored, then the current movable area is sent again so frames
                    // are redrawn against the new View.
                    this.PanoramaInfoUpdated(view, Size.Empty);
                    this.MovableAreaInfoUpdated(this.movableAreaInfo);
                }
            }));
        }

        /// <summary>
        /// 見える範囲制限の設定を表示する
        /// </summary>
        public void SetVisibleAreaInfo(VisibleAreaInfo info)
        {
            this.Dispatcher.Invoke(new Action(() => this.VisibleAreaInfoUpdated(info)));
        }

        /// <summary>
        /// カメラのパノラマ画像を背景に表示する(null なら消し、その見える範囲も忘れて可動範囲で枠を描き直す)
        /// </summary>
        public void SetPanoramaImage(byte[] panoramaImageData)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (panoramaImageData == null)
                {
                    this.Background = Brushes.DimGray;
                    this.panoramaRect = Rect.Empty;
                    // Sending the current movable area again lets handlers redraw now that View no
                    // longer uses the panorama range.
                    this.MovableAreaInfoUpdated(this.movableAreaInfo);
                    return;
                }
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the bitmap no longer needs the
                // stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(panoramaImageData);
                image.EndInit();
                this.Background = new ImageBrush(image) { Stretch = Stretch.Fill };
            }));
        }

        #endregion

        #region 座標変換

        /// <summary>表示している範囲(角度)</summary>
        private Rect View
        {
            get
            {
                // A panorama range with zero width or height would make the conversions divide by
                // zero, so it is passed over.
                if (!this.panoramaRect.IsEmpty && this.panoramaRect.Width > 0 && this.panoramaRect.Height > 0)
                {
                    return this.panoramaRect;
                }
                if (this.movableAreaInfo.IsFill)
                {
                    VisibleAreaInfo area = this.movableAreaInfo.VisibleArea;
                    return new Rect(area.Left, area.Top, area.Width, area.Height);
                }
                return DEFAULT_VIEW;
            }
        }

        /// <summary>表示の大きさ(画素)</summary>
        private Size CtrlSize
        {
            // Before the first layout pass the actual size is 0, so the requested Width and Height
            // are used instead.
            get { return new Size(this.ActualWidth > 0 ? this.ActualWidth : this.Width, this.ActualHeight > 0 ? this.ActualHeight : this.Height); }
        }

        /// <summary>角度の矩形を画素の矩形にする</summary>
        public Rect DegreeToCtrl(Rect degree)
        {
            Rect view = this.View;
            Size size = this.DegreeToCtrl(degree.Size);
            // Y is flipped because angle Y is the top tilt and grows upward while pixel Y grows
            // downward. E.g. with View (-18000, 9000, 36000, 18000) and a 720x360 control, angle X
            // -9000 gives 9000*720/36000 = 180 and angle Y 4500 gives 4500*360/18000 = 90.
            return new Rect((degree.X - view.X) * this.CtrlSize.Width / view.Width, (view.Y - degree.Y) * this.CtrlSize.Height / view.Height, size.Width, size.Height);
        }

        /// <summary>角度の大きさを画素の大きさにする</summary>
        public Size DegreeToCtrl(Size degree)
        {
            Rect view = this.View;
            // An empty size passes through unchanged; otherwise each side is scaled by pixels per
            // angle unit, e.g. a width of 3600 in a 36000-wide view on 720 pixels gives 72.
            return degree.IsEmpty ? degree : new Size(degree.Width * this.CtrlSize.Width / view.Width, degree.Height * this.CtrlSize.Height / view.Height);
        }

        /// <summary>画素の矩形を角度の矩形にする</summary>
        public Rect CtrlToDegree(Rect ctrl)
        {
            Rect view = this.View;
            // x and y are angle units per pixel. This inverts DegreeToCtrl, so the pixel Y is
            // subtracted from the top tilt because pixel Y runs down while tilt runs up.
            double x = view.Width / this.CtrlSize.Width, y = view.Height / this.CtrlSize.Height;
            return new Rect(view.X + ctrl.X * x, view.Y - ctrl.Y * y, ctrl.Width * x, ctrl.Height * y);
        }

        #endregion
    }
}
