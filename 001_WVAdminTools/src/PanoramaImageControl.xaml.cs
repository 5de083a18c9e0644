/*
 * Draws a clickable grid of rectangles over a panorama image and lets the user pick one cell for a
 * retake through that cell's context menu. SetGridLineSize builds one Rectangle per schedule frame
 * and adds an extra row of cells, at the top for PutType 1 and at the bottom for PutType 2. It
 * then resizes every cell against the control size and places the cells row by row on the grid
 * canvas. The context menu opening handler stores the right-clicked cell in selectedRect. The
 * Retake click maps that cell's canvas index back to a schedule index, raises PanoRetakeEvent and
 * calls SelectedRectChange, which fills the cell and locks or unlocks the canvas. isGridOnView
 * keeps the hover label shown while a cell is being handled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selnevel.AdminTool.Panorama
{
    /// <summary>
    /// パノラマ画像ユーザコントロールクラス
    /// </summary>
    public partial class PanoramaImageControl : UserControl
    {
        //現状のパノグリッドスケジュールデータ
        private WVPanoSchedule panoSchedule;

        //現状のパノグリッドスケジュールによる配置ボタンを表示する水平方向の数
        private int horizontalCount;

        //現状のパノグリッドスケジュールによる配置する垂直方向の数
        private int verticalCount;

        //パノグリッド矩形リスト
        private List<Rectangle> rectList;

        //現在表示しているパノグリッド矩形(ContextMenu上で操作するため)
        private Rectangle selectedRect;

        //パノグリッドを表示するか否か
        public Boolean IsDispArrangedGridLine { get; set; }

        //パノグリッドが表示状態かどうか(パノグリッドを操作できず、ContextMenuでRetakeが表示中であるかどうか)
        private Boolean isGridOnView { get; set; }

        //撮影方向の保存
        public Int32 PutType { get; set; }

        //ドームモードが有効になっているか
        public bool DomeMode { get; set; }

        //上部区画の高さ
        private double domemodeBlackHeight;

        /// <summary>
        /// rectIDを確定する
        /// </summary>
        /// <param name="rectID">確定するrectID</param>
        public delegate void PanoGridLineRetakeEventHandler(int rectID);

        /// <summary>
        /// 確定時にrectIDを送信する
        /// </summary>
        public event PanoGridLineRetakeEventHandler PanoRetakeEvent;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PanoramaImageControl()
        {
            // 画面の初期化
            InitializeComponent();

            // PutType starts at 1, so a grid built before it is changed gets its extra row at the
            // top and no dome-mode label shift.
            IsDispArrangedGridLine = false;
            PutType = 1;
            isGridOnView = false;
            DomeMode = false;
        }

        /// <summary>
        /// パノグリッドラインマウス移動時
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント内容</param>
        private void Control_Grid_LineCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // The hover label appears only when grid display is switched on; otherwise mouse moves
            // do nothing.
            if (IsDispArrangedGridLine)
            {
                switch (PutType)
                {
                    case 2:
                        // Only PutType 2 in dome mode moves the label. It is placed at the image's
                        // current render-transform offset and pushed down by the band height
                        // computed in SetGridLineSize.
                        if (DomeMode)
                        {
                            Control_Label_PanoGridLine.Margin = new Thickness(
                                Control_Image_ImgDisp.RenderTransform.Value.OffsetX,
                                Control_Image_ImgDisp.RenderTransform.Value.OffsetY + domemodeBlackHeight,
                                0, 0);
                        }
                        break;
                    default:
                        break;
                }
                Control_Label_PanoGridLine.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// パノグリッドライン外マウス移動時
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント内容</param>
        private void Control_Grid_LineCanvas_MouseLeave(object sender, MouseEventArgs e)
        {

            // isGridOnView stays true while a cell's context menu is open or a cell is filled, so
            // the label stays visible then even after the pointer leaves.
            if (!isGridOnView && IsDispArrangedGridLine)
            {
                Control_Label_PanoGridLine.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// パノグリッドラインの設定を表示
        /// </summary>
        /// <param name="schedule"></param>
        public void SetGridLineSize(WVPanoSchedule schedule)
        {
            // The schedule is stored before the null check. Passing null therefore makes later
            // Retake clicks do nothing, while the old grid stays on the canvas.
            panoSchedule = schedule;
            if (panoSchedule == null)
            {
                return;
            }

            int i = 0;
            //パノグリッドラインをクリアし再設定する
            Control_Canvas_PanoGridLine.Children.Clear();
            if (rectList != null)
            {
                rectList.Clear();
                rectList = null;
            }

            rectList = new List<Rectangle>();

            // swパノラマ取得枚数取得
            horizontalCount = panoSchedule.GetTakeCountWidth();
            //swパノラマ取得枚数取得
            verticalCount = panoSchedule.GetTakeCountHeight();

            // 画像配置枚数取得
            int dataCnt = panoSchedule.GetDataCnt();

            for (i = 0; i < dataCnt; i++)
            {
                Rectangle rect = new Rectangle();

                // グリッド位置情報
                WvPanoRect frameData = new WvPanoRect();
                // Frame positions are computed for the control's current Width. On the first
                // failure the method returns with the canvas already cleared and only the frames
                // read so far in rectList, none of them added to the canvas.
                bool retcode = panoSchedule.GetFrameData(i, (int)this.Width, ref frameData);
                if (retcode == false)
                {
                    return;
                }

                rect.Margin = new Thickness(frameData.Left, frameData.Top, frameData.Right, frameData.Bottom);
                rect.Width = frameData.Width();
                rect.Height = frameData.Height();
                rectList.Add(rect);
            }

            //上下に空白矩形を追加
            List<Rectangle> addRectList = new List<Rectangle>();
            double addWidth = 0;
            int j;
            // One extra row of horizontalCount cells is added. For PutType 1 it copies the first
            // row's sizes and goes in front of all data cells; for PutType 2 it copies the last
            // row's sizes and goes after them. Only Width and Height carry over, because the
            // layout loop below replaces each Margin.
            switch (PutType)
            {
                case 1:
                    for (j = 0; j < horizontalCount; j++)
                    {
                        Rectangle rect = new Rectangle();
                        rect.Width = rectList[j].Width;
                        rect.Height = rectList[j].Height;
                        rect.Margin = new Thickness(Control_Image_ImgDisp.RenderTransform.Value.OffsetX + addWidth,
                            Control_Image_ImgDisp.RenderTransform.Value.OffsetY, rect.Width, rect.Height);
                        addRectList.Add(rect);
                        addWidth += addRectList[j].Width;
                    }
                    rectList.InsertRange(0, addRectList);
                    break;
                case 2:
                    for (j = 0; j < horizontalCount; j++)
                    {
                        Rectangle rect = new Rectangle();
                        rect.Width = rectList[dataCnt - horizontalCount + j].Width;
                        rect.Height = rectList[dataCnt - horizontalCount + j].Height;
                        rect.Margin = new Thickness(Control_Image_ImgDisp.RenderTransform.Value.OffsetX + addWidth,
                            Control_Image_ImgDisp.RenderTransform.Value.OffsetY, rect.Width, rect.Height);
                        addRectList.Add(rect);
                        addWidth += addRectList[j].Width;
                    }
                    // Inserting at dataCnt appends the row, since rectList holds exactly dataCnt
                    // cells once the loop above has finished.
                    rectList.InsertRange(dataCnt, addRectList);
                    break;
            }

            // データ数を設定
            int rectListCnt = dataCnt + horizontalCount;

            //length 水平方向の合計幅
            double length = 0;
            // length is the width of the first row and is used as the width of every row.
            // diffWidth is how much each row must grow or shrink to match the control's Width.
            for (j = 0; j < horizontalCount; j++)
            {
                length += rectList[j].Width;
            }
            double diffWidth = this.Width - length;

            //height 垂直方向の合計高さ
            double height = 0;
            // Adds the height of the first cell of each of the verticalCount + 1 rows (data rows
            // plus the extra row), stepping by horizontalCount cells per row.
            for (j = 0; j < verticalCount + 1; j++)
            {
                height += rectList[horizontalCount * j].Height;
            }
            double diffHeight = this.Height - height;

            domemodeBlackHeight = 0;
            // In dome mode a band of height ImageBottom (PutType 1) or ImageTop (PutType 2) is
            // counted apart from the grid, and the spare height is split by the band's share.
            // Example: Height 400, band 50 and grid 150 give diffHeight 200 and perBlack 0.25, so
            // the band becomes 100.
            if (DomeMode)
            {
                switch (PutType)
                {
                    case 1:
                        domemodeBlackHeight = panoSchedule.ImageBottom;
                        break;
                    case 2:
                        domemodeBlackHeight = panoSchedule.ImageTop;
                        break;
                    default:
                        break;
                }

                // Same sum as above, so height keeps the same value here.
                height = 0;
                for (j = 0; j < verticalCount + 1; j++)
                {
                    height += rectList[horizontalCount * j].Height;
                }

                diffHeight = this.Height - (domemodeBlackHeight + height);
                double perBlack = domemodeBlackHeight / (domemodeBlackHeight + height);
                domemodeBlackHeight += diffHeight * perBlack;
            }

            // 枠情報生成
            double left = 0;
            double top = 0;
            // Width becomes w + diffWidth * w / length, so without dome mode a length of 300 and
            // Width of 600 turn a 75-wide cell into 150. Height becomes h + diffHeight * h /
            // (height + band), using the band value already enlarged above. In the dome example
            // that is h + 200 * h / 250, or 1.8 h.
            for (i = 0; i < rectListCnt; i++)
            {
                double hPer = rectList[i].Width / length;
                rectList[i].Width += diffWidth * hPer;
                double vPer = rectList[i].Height / (height + domemodeBlackHeight);
                rectList[i].Height += diffHeight * vPer;
                rectList[i].Margin = new Thickness(left, top, rectList[i].Width, rectList[i].Height);
                rectList[i].Fill = Brushes.Transparent;
                rectList[i].Stroke = Brushes.White;

                //メニュー生成
                MenuItem item = new MenuItem();
                // Each cell gets its own context menu with a single Retake item. All items share
                // MenuItem_Retake_Click, which relies on selectedRect, set by the opening handler,
                // to know which cell was clicked.
                item.Header = (string)Application.Current.FindResource("Other_ContextMenuRetake");
                item.Click += new RoutedEventHandler(MenuItem_Retake_Click);
                rectList[i].ContextMenu = new ContextMenu();
                rectList[i].ContextMenu.Items.Add(item);
                rectList[i].ContextMenuOpening += new ContextMenuEventHandler(PanoramaImageControl_ContextMenuOpening);
                rectList[i].ContextMenuClosing += new ContextMenuEventHandler(PanoramaImageControl_ContextMenuClosing);
                // キャンバスに設定
                Control_Canvas_PanoGridLine.Children.Add(rectList[i]);

                //次のパノグリッドの左位置を設定
                left += rectList[i].Width;

                // After every horizontalCount cells the next cell starts a new row at the left
                // edge, lower by the height of the cell just placed.
                if ((i + 1) % horizontalCount == 0)
                {
                    left = 0;
                    top += rectList[i].Height;
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー終了時
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント内容</param>
        private void PanoramaImageControl_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Releases the hold set on opening, so MouseLeave can hide the label again.
            isGridOnView = false;
        }

        /// <summary>
        /// コンテキストメニュー開始時
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント内容</param>
        private void PanoramaImageControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Stores the right-clicked cell only if it is a child of the grid canvas. Otherwise
            // selectedRect is left null, so a Retake click does nothing.
            if (Control_Canvas_PanoGridLine.Children.Count > 0)
            {
                selectedRect = null;

                Rectangle rect = (Rectangle)sender;
                foreach (Rectangle childrect in Control_Canvas_PanoGridLine.Children)
                {
                    if (rect.Equals(childrect))
                    {
                        isGridOnView = true;
                        selectedRect = rect;
                        return;
                    }
                }
            }
            //パノラマが取れない場合はどちらもnullで終了
            selectedRect = null;
        }

        /// <summary>
        /// センターラインの表示箇所を変更する
        /// </summary>
        /// <param name="panoimage">パノラマ画像</param>
        public void SetCenterLine(WVPanoramaImage panoimage)
        {
            // センターラインを中心に合わせる
            Control_Line_SeprateHorizontal.X1 = 0;
            // Both lines first span the whole control; only their crossing point is set below.
            Control_Line_SeprateHorizontal.X2 = this.Width;
            Control_Line_SeprateVertical.Y1 = 0;
            Control_Line_SeprateVertical.Y2 = this.Height;

            //画像が設定してある場合は、その画像に基づいて処理を行なう
            if (Control_Image_ImgDisp.Source != null && panoimage != null)
            {
                // 上記を元に、現在のcontrolのサイズと差異が有る場合は修正する
                int vtop;
                // A positive View_top is used as is; otherwise the bottom edge, View_top +
                // View_height, is used. The absolute value, as a share of View_height, gives the
                // line's position. Example with the WVPanoramaImage defaults (top 9000, height
                // 11500) and a control 230 high: 230 * 9000 / 11500 = 180.
                if (panoimage.View_top > 0)
                {
                    vtop = panoimage.View_top;
                }
                else
                {
                    vtop = panoimage.View_top + panoimage.View_height;
                }

                //画像上のセンターラインの位置取得
                Control_Line_SeprateHorizontal.Y1 = (this.Height * Math.Abs(vtop)) / panoimage.View_height;
                // Same proportion across: View_left -17000, View_width 34000 and Width 480 put the
                // vertical line at 240.
                Control_Line_SeprateVertical.X1 = (this.Width * Math.Abs(panoimage.View_left)) / panoimage.View_width;
            }
            else
            {
                //画像が設定されていない場合はコントロールの中央とする
                Control_Line_SeprateHorizontal.Y1 = this.Height / 2;
                Control_Line_SeprateVertical.X1 = this.Width / 2;
            }
            // Copying the start coordinates to the ends keeps both lines exactly horizontal and
            // vertical.
            Control_Line_SeprateHorizontal.Y2 = Control_Line_SeprateHorizontal.Y1;
            Control_Line_SeprateVertical.X2 = Control_Line_SeprateVertical.X1;
        }

        /// <summary>
        /// パノグリッドコンテキストメニュー再撮影クリック時に呼ばれる関数
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント内容</param>
        private void MenuItem_Retake_Click(object sender, RoutedEventArgs e)
        {
            // 対象適さない場合は終了
            if (selectedRect == null || panoSchedule == null)
            {
                return;
            }

            // i counts canvas children, which follow rectList order, so on a match it holds the
            // cell's layout index, extra row included.
            int i = 0;
            bool hadSelected = false;

            // 選択された矩形が該当するインデックスを求める
            foreach (Rectangle rect in Control_Canvas_PanoGridLine.Children)
            {
                if (selectedRect.Equals(rect))
                {
                    isGridOnView = true;
                    hadSelected = true;

                    // swパノラマ表示用の負荷枚数を引いた対象配置データ数を取得
                    int rectListCnt = panoSchedule.GetDataCnt() + horizontalCount;
                    // First the extra row is taken out of the numbering.
                    switch (PutType)
                    {
                        case 1:
                            // For PutType 1 the extra row is indices 0 to horizontalCount - 1 and
                            // maps onto row 0 in reverse; every other cell moves up one row. With
                            // horizontalCount 4: 0 becomes 3, 3 becomes 0 and 5 becomes 1.
                            if (i >= 0 && i < horizontalCount)
                            {
                                i = horizontalCount - 1 - i;
                            }
                            else
                            {
                                i = i - horizontalCount;
                            }
                            break;
                        case 2:
                            if (i >= rectListCnt - horizontalCount && i < rectListCnt)
                            {
                                // For PutType 2, with k = i - (rectListCnt - horizontalCount), the
                                // result is rectListCnt - horizontalCount - 1 - k, so the bottom
                                // extra row maps onto the last data row in reverse. Example with
                                // horizontalCount 4 and 8 data cells (rectListCnt 12): 8 becomes 7
                                // and 11 becomes 4.
                                i = i - ((i - (rectListCnt - horizontalCount) + 1) * 2 - 1);
                            }
                            break;
                        default:
                            break;
                    }

                    // Then each odd row (1, 3, ...) is reversed within itself, giving a
                    // back-and-forth order across rows. With horizontalCount 4, index 5 in row 1
                    // becomes 4 * 2 - 1 - (5 - 4) = 6.
                    for (int j = 2; j <= rectListCnt / horizontalCount; j += 2)
                    {
                        if (i >= horizontalCount * (j - 1) && horizontalCount * j > i)
                        {
                            i = horizontalCount * j - 1 - (i - horizontalCount * (j - 1));
                            break;
                        }
                    }

                    if (PanoRetakeEvent != null)
                    {
                        // Subscribers receive the mapped index; the break below ends the search
                        // after the first match.
                        PanoRetakeEvent(i);
                    }

                    break;
                }
                ++i;
            }

            // 指定した矩形が無い場合、引数－１
            if (!hadSelected)
            {
                // -1 tells subscribers that the stored cell is not on the canvas, for example
                // after SetGridLineSize cleared and rebuilt it.
                if (PanoRetakeEvent != null)
                {
                    PanoRetakeEvent(-1);
                }
            }

            // The cell is filled and the canvas disabled even when -1 was sent.
            SelectedRectChange(true);
        }

        /// <summary>
        /// パノグリッド枠表示色変更
        /// </summary>
        public void SelectedRectChange(Boolean isFill)
        {
            // selectedRect is dereferenced without a check in both branches, so this must only be
            // called after a cell was selected. true fills the cell black and disables the canvas
            // so no other cell can be picked; false clears the fill and enables the canvas again.
            if (isFill)
            {
                isGridOnView = true;
                selectedRect.Fill = Brushes.Black;
                Control_Canvas_PanoGridLine.IsEnabled = false;
            }
            else
            {
                selectedRect.Fill = Brushes.Transparent;
                isGridOnView = false;
                Control_Canvas_PanoGridLine.IsEnabled = true;
            }
        }
    }
}
