/*
 * Provides a frame that the mouse can move or resize inside its parent, with position held in
 * Margin.Left/Top and size in Width/Height. Hovering classifies the pointer as inside, on an edge
 * or on a corner and sets the cursor to match. A left press records the start point, the start
 * frame and the grabbed edges, then captures the mouse. Each move recomputes the frame from that
 * start: it shifts the frame, resizes it around its center or moves the grabbed edges. The result
 * is then clamped by minimum and maximum size, MovableRegion, InnerMovableRegion and AspectRatio.
 * Release or loss of capture ends the drag, and drag events report start, each change and end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// マウスで移動・リサイズできる枠
    /// 位置と大きさは親(左上揃え)の中の Margin と Width/Height で表す。内容があればその Panel に枠線を加える。
    /// </summary>
    public class RectControl : UserControl
    {
        #region 型

        /// <summary>マウスのある場所(同じ場所を表す名前は同じ値)</summary>
        [Flags]
        public enum AreaType
        {
            /// <summary>
            /// The flag values are: None and NONE are 0, InsideArea and MOVE_POINT are 1,
            /// RESIZE_POINT is 2, MOVE_LINE is 4 and DRAW_AREA is 8.
            /// </summary>
            None = 0,
            NONE = None,
            InsideArea = 1,
            MOVE_POINT = InsideArea,
            RESIZE_POINT = 2,
            MOVE_LINE = 4,
            /// <summary>
            /// EdgeArea is 6, so one bit test matches both a corner (RESIZE_POINT) and a side
            /// (MOVE_LINE).
            /// </summary>
            EdgeArea = RESIZE_POINT | MOVE_LINE,
            DRAW_AREA = 8
        }

        /// <summary>ドラッグしている辺</summary>
        [Flags]
        public enum DownAreaKind
        {
            /// <summary>
            /// Edges combine at corners, for example Top|Left = 5 and Bottom|Right = 10.
            /// </summary>
            None = 0,
            Top = 1,
            Bottom = 2,
            Left = 4,
            Right = 8
        }

        /// <summary>辺の位置の範囲(左辺は Right まで、右辺は Left まで、上辺は Bottom まで、下辺は Top まで動かせる)</summary>
        public class Region
        {
            /// <summary>右辺を動かせる左の端</summary>
            public double Left { get; set; }

            /// <summary>下辺を動かせる上の端</summary>
            public double Top { get; set; }

            /// <summary>左辺を動かせる右の端</summary>
            public double Right { get; set; }

            /// <summary>上辺を動かせる下の端</summary>
            public double Bottom { get; set; }
        }

        /// <summary>ドラッグの通知</summary>
        public delegate void DragDelegate();

        #endregion

        /// <summary>辺・角とみなす幅(画素)</summary>
        private const double EDGE = 5;

        #region メンバ

        /// <summary>枠線</summary>
        protected Rectangle drawRect = new Rectangle { Stroke = Brushes.Yellow, StrokeThickness = 1, IsHitTestVisible = false };

        /// <summary>マウスのある場所</summary>
        protected AreaType overArea;

        /// <summary>マウスの位置(親の座標)</summary>
        protected Point overPoint;

        /// <summary>親</summary>
        protected FrameworkElement owner;

        /// <summary>ドラッグ開始時のマウスの位置</summary>
        private Point downPoint;

        /// <summary>ドラッグ開始時の枠</summary>
        private Rect downRect;

        /// <summary>ドラッグの開始</summary>
        public event DragDelegate DragEnterCompleted;

        /// <summary>ドラッグの終了</summary>
        public event DragDelegate DragLeaveCompleted;

        /// <summary>ドラッグで枠が動いた</summary>
        public event DragDelegate DragMoveCompleted;

        #endregion

        /// <summary>
        /// 透明な背景・左上揃えで作成し、初期化・読み込み・マウスの処理を登録する(キャプチャを失ったときもボタンを離したときと同じくドラッグを終える)
        /// </summary>
        public RectControl()
        {
            // A Transparent background, unlike a null one, makes the whole inside of the frame
            // receive mouse hits.
            this.Background = Brushes.Transparent;
            // Aligning to the parent's top left makes Margin.Left and Margin.Top the frame's
            // position in the parent.
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            // Rect.Empty means the frame may go anywhere; KeepInRegion and ResizeEdges skip the
            // region when it is empty.
            this.MovableRegion = Rect.Empty;
            this.Initialized += this.UserControl_Initialized;
            this.Loaded += this.UserControl_Loaded;
            this.MouseLeftButtonDown += this.UserControl_MouseLeftButtonDown;
            this.MouseMove += this.UserControl_MouseMove;
            this.MouseLeftButtonUp += this.UserControl_MouseLeftButtonUp;
            // Losing capture, for example when another window takes the mouse, ends the drag the
            // same way a button release does.
            this.LostMouseCapture += this.UserControl_MouseLeftButtonUp;
        }

        #region プロパティ

        /// <summary>辺・角のドラッグでリサイズできるか</summary>
        public virtual bool IsResizeable { get; set; }

        /// <summary>中心を保ってリサイズするか</summary>
        public virtual bool IsUniform { get; set; }

        /// <summary>中のドラッグで移動できるか</summary>
        public virtual bool IsMovable { get; set; }

        /// <summary>枠線の太さ</summary>
        public new double BorderThickness
        {
            get { return this.drawRect.StrokeThickness; }
            set { this.drawRect.StrokeThickness = value; }
        }

        /// <summary>枠線の色</summary>
        public new Brush BorderBrush
        {
            get { return this.drawRect.Stroke; }
            set { this.drawRect.Stroke = value; }
        }

        /// <summary>枠(親の座標)</summary>
        public virtual Rect RectValue
        {
            // An unset (NaN) Width or Height is reported as 0, so RectValue always has a numeric
            // size.
            get { return new Rect(this.Margin.Left, this.Margin.Top, double.IsNaN(this.Width) ? 0 : this.Width, double.IsNaN(this.Height) ? 0 : this.Height); }
            set
            {
                // The setter writes only left and top into Margin, with zero right and bottom,
                // which keeps the top-left layout model.
                this.Margin = new Thickness(value.Left, value.Top, 0, 0);
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        /// <summary>枠を動かせる範囲(Empty なら制限しない)</summary>
        public Rect MovableRegion { get; set; }

        /// <summary>リサイズで辺を動かせる範囲(null なら制限しない)</summary>
        public Region InnerMovableRegion { get; set; }

        /// <summary>高さ/幅(0 なら保たない)</summary>
        public double AspectRatio { get; set; }

        /// <summary>ドラッグしている辺</summary>
        public DownAreaKind DownArea { get; private set; }

        /// <summary>ドラッグ中か</summary>
        public bool IsMoving { get; private set; }

        #endregion

        #region 操作

        /// <summary>
        /// 枠の中心をクリックした位置に移す(動かせる範囲の中で)
        /// </summary>
        /// <param name="point">クリックした位置(親の座標)</param>
        /// <param name="pointInOwner">同じ位置(クリックを受けた要素の座標)</param>
        public void MoveByMouseClick(Point point, Point pointInOwner)
        {
            // The frame is centered on the point and then clamped. For example, a 100x50 frame
            // clicked at (300,200) goes to (250,175) before KeepInRegion.
            Rect rect = this.RectValue;
            rect.X = point.X - rect.Width / 2;
            rect.Y = point.Y - rect.Height / 2;
            this.RectValue = this.KeepInRegion(rect);
        }

        /// <summary>
        /// 高さ/幅を保つように値を合わせる
        /// </summary>
        /// <param name="x">幅</param>
        /// <param name="y">高さ</param>
        /// <param name="isExpand">真なら大きい方に、偽なら小さい方に合わせる</param>
        protected void KeepAspectRatio(ref double x, ref double y, bool isExpand)
        {
            // An AspectRatio of zero or less leaves both values unchanged.
            if (this.AspectRatio <= 0)
            {
                return;
            }
            // The target height is the width times the ratio. With ratio 0.75, x = 100 and y = 50,
            // height is 75: expanding sets y to 75, and shrinking sets x to 50/0.75 ≈ 66.7. Signs
            // are kept, and 0 counts as positive.
            double height = Math.Abs(x) * this.AspectRatio;
            if ((height > Math.Abs(y)) == isExpand)
            {
                y = Math.Sign(y == 0 ? 1 : y) * height;
            }
            else
            {
                x = Math.Sign(x == 0 ? 1 : x) * Math.Abs(y) / this.AspectRatio;
            }
        }

        /// <summary>
        /// 中心を保ってリサイズする(IsUniform のとき)
        /// </summary>
        protected virtual void ResizeUniformByDrag()
        {
            // The center comes from the frame at press time, and the pointer's offset from it
            // becomes the half-size. With center (200,150), pointer (260,190) and ratio 0.75, x =
            // 60 and y grows from 40 to 45, giving the frame (140,105,120,90).
            Point center = new Point(this.downRect.Left + this.downRect.Width / 2, this.downRect.Top + this.downRect.Height / 2);
            double x = this.overPoint.X - center.X;
            double y = this.overPoint.Y - center.Y;
            this.KeepAspectRatio(ref x, ref y, true);
            this.RectValue = this.KeepInRegion(new Rect(center.X - Math.Abs(x), center.Y - Math.Abs(y), Math.Abs(x) * 2, Math.Abs(y) * 2));
        }

        /// <summary>
        /// 枠を動かせる範囲・最小・最大の大きさに収める
        /// </summary>
        private Rect KeepInRegion(Rect rect)
        {
            // Size is clamped to MinWidth..MaxWidth and MinHeight..MaxHeight first, then to the
            // region size, and position last. With region (0,0,640,480), a 100-wide frame at left
            // 600 moves to left = max(0, min(540, 600)) = 540.
            double width = Math.Max(this.MinWidth, Math.Min(this.MaxWidth, rect.Width));
            double height = Math.Max(this.MinHeight, Math.Min(this.MaxHeight, rect.Height));
            double left = rect.Left, top = rect.Top;
            if (!this.MovableRegion.IsEmpty)
            {
                width = Math.Min(width, this.MovableRegion.Width);
                height = Math.Min(height, this.MovableRegion.Height);
                left = Math.Max(this.MovableRegion.Left, Math.Min(this.MovableRegion.Right - width, left));
                top = Math.Max(this.MovableRegion.Top, Math.Min(this.MovableRegion.Bottom - height, top));
            }
            return new Rect(left, top, width, height);
        }

        #endregion

        #region イベント処理

        /// <summary>
        /// 内容がなければ Grid を置き、内容の Panel に枠線を加える
        /// </summary>
        protected virtual void UserControl_Initialized(object sender, EventArgs e)
        {
            // A Panel is needed to hold the border rectangle, so an empty control gets a Grid.
            // Non-Panel content gets no border. The Contains check stops the rectangle being added
            // twice.
            if (this.Content == null)
            {
                this.Content = new Grid();
            }
            Panel panel = this.Content as Panel;
            if (panel != null && !panel.Children.Contains(this.drawRect))
            {
                panel.Children.Add(this.drawRect);
            }
        }

        /// <summary>
        /// 親を保持する
        /// </summary>
        protected virtual void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a FrameworkElement parent, owner stays null and
            // UserControl_MouseLeftButtonDown starts no drag.
            this.owner = this.Parent as FrameworkElement;
        }

        /// <summary>
        /// 場所に合うカーソル
        /// </summary>
        protected virtual Cursor GetCursor(AreaType type)
        {
            // Corners are checked before sides. Top-left and bottom-right corners get the NW-SE
            // cursor, and the other two get NE-SW.
            if ((type & AreaType.RESIZE_POINT) != 0)
            {
                DownAreaKind corner = this.DownAreaAt(Mouse.GetPosition(this));
                return ((corner & DownAreaKind.Top) != 0) == ((corner & DownAreaKind.Left) != 0) ? Cursors.SizeNWSE : Cursors.SizeNESW;
            }
            if ((type & AreaType.MOVE_LINE) != 0)
            {
                return (this.DownAreaAt(Mouse.GetPosition(this)) & (DownAreaKind.Left | DownAreaKind.Right)) != 0 ? Cursors.SizeWE : Cursors.SizeNS;
            }
            // Inside the frame, the move cursor appears only when moving is allowed; otherwise the
            // cursor is an arrow.
            if ((type & AreaType.MOVE_POINT) != 0 && this.IsMovable)
            {
                return Cursors.SizeAll;
            }
            return Cursors.Arrow;
        }

        /// <summary>
        /// マウスのある場所のドラッグを始める
        /// </summary>
        protected virtual void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no hover area or no parent, the press is not marked handled, so it keeps
            // routing to other elements.
            if (this.overArea == AreaType.None || this.owner == null)
            {
                return;
            }
            // The press point is taken in parent coordinates, because the frame itself moves
            // during the drag and its own coordinates would shift under the pointer.
            this.downPoint = e.GetPosition(this.owner);
            this.downRect = this.RectValue;
            // The grabbed edges are found at the press point. A press inside gives None, which
            // MouseMove treats as a move.
            this.DownArea = (this.overArea & AreaType.EdgeArea) != 0 ? this.DownAreaAt(e.GetPosition(this)) : DownAreaKind.None;
            this.IsMoving = true;
            // Capturing the mouse keeps move and release events coming even when the pointer
            // leaves the frame.
            this.CaptureMouse();
            e.Handled = true;
            this.DragEnterCompleted?.Invoke();
        }

        /// <summary>
        /// マウスの移動: ドラッグ中なら枠を動かすか大きさを変え、そうでなければカーソルを変える
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.IsMoving)
            {
                this.overArea = this.AreaAt(e.GetPosition(this));
                this.Cursor = this.GetCursor(this.overArea);
                return;
            }
            // dx and dy are measured from the press point and applied to downRect, not to the
            // current frame, so rounding and clamping do not build up over many moves.
            this.overPoint = e.GetPosition(this.owner);
            double dx = this.overPoint.X - this.downPoint.X;
            double dy = this.overPoint.Y - this.downPoint.Y;
            // Dispatch order: no edge moves the frame, and a grabbed edge with IsUniform set
            // resizes around the center before ordinary edge resizing is considered. A fixed frame
            // that cannot move returns without raising DragMoveCompleted.
            if (this.DownArea == DownAreaKind.None)
            {
                if (!this.IsMovable)
                {
                    return;
                }
                this.RectValue = this.KeepInRegion(new Rect(this.downRect.Left + dx, this.downRect.Top + dy, this.downRect.Width, this.downRect.Height));
            }
            else if (this.IsUniform)
            {
                this.ResizeUniformByDrag();
            }
            else if (this.IsResizeable)
            {
                this.RectValue = this.KeepInRegion(this.ResizeEdges(dx, dy));
            }
            this.DragMoveCompleted?.Invoke();
        }

        /// <summary>
        /// ボタンを離したとき、またはマウスのキャプチャを失ったとき: ドラッグを終える
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if (this.IsMoving)
            {
                // IsMoving is cleared before ReleaseMouseCapture. The release raises
                // LostMouseCapture, which re-enters this handler, finds IsMoving false and does
                // not raise DragLeaveCompleted a second time.
                this.IsMoving = false;
                this.ReleaseMouseCapture();
                this.DragLeaveCompleted?.Invoke();
            }
        }

        /// <summary>
        /// ドラッグしている辺を動かした枠(高さ/幅があれば、ドラッグしていない向きの大きさを合わせ、その向きの中心を保つ)
        /// </summary>
        private Rect ResizeEdges(double dx, double dy)
        {
            // The edges start from the frame at press time, and only the grabbed ones change
            // below.
            double left = this.downRect.Left, top = this.downRect.Top, right = this.downRect.Right, bottom = this.downRect.Bottom;
            Region inner = this.InnerMovableRegion;
            if ((this.DownArea & DownAreaKind.Left) != 0)
            {
                // The left edge cannot pass the right edge, or inner.Right when set, and then
                // keeps the width within MinWidth..MaxWidth. With right 300 and MinWidth 20,
                // dragging left to 290 stops it at 280.
                left = Math.Min(left + dx, inner == null ? right : inner.Right);
                left = Math.Max(Math.Min(left, right - this.MinWidth), right - this.MaxWidth);
            }
            if ((this.DownArea & DownAreaKind.Right) != 0)
            {
                // The right edge is held at least MinWidth past the left edge, or at inner.Left
                // when an inner region is set.
                right = Math.Max(right + dx, inner == null ? left + this.MinWidth : inner.Left);
            }
            if ((this.DownArea & DownAreaKind.Top) != 0)
            {
                top = Math.Min(top + dy, inner == null ? bottom : inner.Bottom);
                top = Math.Max(Math.Min(top, bottom - this.MinHeight), bottom - this.MaxHeight);
            }
            if ((this.DownArea & DownAreaKind.Bottom) != 0)
            {
                bottom = Math.Max(bottom + dy, inner == null ? top + this.MinHeight : inner.Top);
            }
            // MovableRegion then clips each edge to its bounds.
            if (!this.MovableRegion.IsEmpty)
            {
                left = Math.Max(left, this.MovableRegion.Left);
                top = Math.Max(top, this.MovableRegion.Top);
                right = Math.Min(right, this.MovableRegion.Right);
                bottom = Math.Min(bottom, this.MovableRegion.Bottom);
            }
            // Edges that crossed after clipping give a size of 0 instead of a negative one.
            double width = Math.Max(0, right - left), height = Math.Max(0, bottom - top);
            if (this.AspectRatio > 0)
            {
                bool isWidthDragged = (this.DownArea & (DownAreaKind.Left | DownAreaKind.Right)) != 0;
                bool isHeightDragged = (this.DownArea & (DownAreaKind.Top | DownAreaKind.Bottom)) != 0;
                // A corner drag grows the smaller side to match the ratio. A side drag makes the
                // other dimension follow: height = width × ratio, or width = height / ratio.
                if (isWidthDragged && isHeightDragged)
                {
                    this.KeepAspectRatio(ref width, ref height, true);
                }
                else if (isWidthDragged)
                {
                    height = width * this.AspectRatio;
                }
                else
                {
                    width = height / this.AspectRatio;
                }
                // The edge opposite a grabbed one stays fixed, and on the axis that was not
                // dragged the frame stays centered. With ratio 0.5, dragging the right edge of a
                // frame spanning top 50 to bottom 100 until its width is 200 gives height 100 and
                // top 50 + (50 − 100)/2 = 25.
                left = (this.DownArea & DownAreaKind.Left) != 0 ? right - width : isWidthDragged ? left : left + (right - left - width) / 2;
                top = (this.DownArea & DownAreaKind.Top) != 0 ? bottom - height : isHeightDragged ? top : top + (bottom - top - height) / 2;
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// 位置(この枠の座標)の場所
        /// </summary>
        private AreaType AreaAt(Point point)
        {
            DownAreaKind edges = this.DownAreaAt(point);
            if (edges == DownAreaKind.None)
            {
                // A point near no edge counts as inside even when the frame is not movable;
                // GetCursor then shows an arrow and UserControl_MouseMove ignores the drag.
                return AreaType.MOVE_POINT;
            }
            if (!this.IsResizeable)
            {
                // A frame that cannot be resized treats its edges as inside when it is movable,
                // and ignores them otherwise.
                return this.IsMovable ? AreaType.MOVE_POINT : AreaType.None;
            }
            // A corner needs both a horizontal and a vertical edge, for example Top|Right.
            bool isCorner = (edges & (DownAreaKind.Left | DownAreaKind.Right)) != 0 && (edges & (DownAreaKind.Top | DownAreaKind.Bottom)) != 0;
            return isCorner ? AreaType.RESIZE_POINT : AreaType.MOVE_LINE;
        }

        /// <summary>
        /// 位置(この枠の座標)に近い辺
        /// </summary>
        private DownAreaKind DownAreaAt(Point point)
        {
            DownAreaKind edges = DownAreaKind.None;
            // Each test uses a 5-pixel band, so on a frame 10 or fewer pixels wide a point can be
            // near both sides. At ActualWidth 8, x = 4 gives Left|Right.
            if (point.X <= EDGE)
            {
                edges |= DownAreaKind.Left;
            }
            if (point.X >= this.ActualWidth - EDGE)
            {
                edges |= DownAreaKind.Right;
            }
            if (point.Y <= EDGE)
            {
                edges |= DownAreaKind.Top;
            }
            if (point.Y >= this.ActualHeight - EDGE)
            {
                edges |= DownAreaKind.Bottom;
            }
            return edges;
        }

        #endregion
    }
}
