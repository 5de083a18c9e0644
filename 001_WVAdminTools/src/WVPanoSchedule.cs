/*
 * Plans a grid of camera shots that together cover the reachable pan/tilt area, and records for
 * each shot the panorama pixel span it fills. CreateSchedule derives the viewable area from a
 * WVPanoPTZHLimit, sizes the panorama, builds the WVOmniImage, then splits the tilt and pan ranges
 * into WVPanoSchSub segments with CreateSubH and CreateSubW. Those two segment arrays are crossed
 * into a singly linked list of WVPanoScheduleData nodes in serpentine order. The query methods
 * walk that list from its head, so they only reflect a schedule after CreateSchedule has
 * succeeded. Angles are in hundredths of a degree, the unit WVOmniImage converts.
 */
using System;

namespace Selnevel.AdminTool.Panorama
{
    /// <summary>
    /// One shot in the schedule list: where the camera points, which panorama pixel span it fills
    /// and which of its edges are blended.
    /// </summary>
    public class WVPanoScheduleData
    {
        int pan;
        int tilt;
        int zoom;
        int centerpan;
        int centertilt;
        WvPanoRect pos;
        WvPanoRect margin;
        int imagewidth;
        int imageheight;

        /// <summary>
        /// Following shot; null on the last node.
        /// </summary>
        WVPanoScheduleData next;

        /// <summary>
        /// プロパティ
        /// </summary>
        public int Pan
        {
            get { return pan; }
        }
        public int Tilt
        {
            get { return tilt; }
        }
        public int Zoom
        {
            get { return zoom; }
        }
        public int Centerpan
        {
            get { return centerpan; }
        }
        public int Centertilt
        {
            get { return centertilt; }
        }
        public WvPanoRect Pos
        {
            get { return pos; }
        }
        public WvPanoRect Margin
        {
            get { return margin; }
        }
        public int Imagewidth
        {
            get { return imagewidth; }
        }
        public int Imageheight
        {
            get { return imageheight; }
        }

        public WV32PIX WVPIXImage
        {
            get;
            set;
        }

        public WVPanoScheduleData Next
        {
            get { return next; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WVPanoScheduleData(WVPanoSchSub subW, WVPanoSchSub subH, int take_pan, int take_tilt, int take_zoom, int w, int h)
        {
            // 置くのは 座標、 Pan、 Tilt、 Zoom、 WidthとHeight 、写真の解像度
            centerpan = take_pan;
            centertilt = take_tilt;
            // The shot direction comes from the pan segment and the tilt segment; centerpan and
            // centertilt keep the values passed in separately.
            pan = subW.angle;
            tilt = subH.angle;
            zoom = take_zoom;
            pos = new WvPanoRect();
            // Pixel span in the panorama, edges inclusive, taken from the two segments.
            pos.Left = subW.pos1;
            pos.Right = subW.pos2;
            pos.Top = subH.pos1;
            pos.Bottom = subH.pos2;
            margin = new WvPanoRect();
            // Each side is 2 when that edge borders another shot with blending requested,
            // otherwise 0.
            margin.Left = ((subW.fmargin1 == true) ? 2 : 0);
            margin.Right = ((subW.fmargin2 == true) ? 2 : 0);
            margin.Top = ((subH.fmargin1 == true) ? 2 : 0);
            margin.Bottom = ((subH.fmargin2 == true) ? 2 : 0);
            next = null;
            imagewidth = w;
            imageheight = h;
            WVPIXImage = null;
        }

        ~WVPanoScheduleData()
        {
            pos = null;
            margin = null;
            next = null;
        }

        /// <summary>
        /// 次のスケジュール設定
        /// </summary>
        public WVPanoScheduleData SetNext(WVPanoSchSub subW, WVPanoSchSub subH, int pan, int tilt, int zoom, int w, int h)
        {
            // 既に次のデータがある場合は設定しない
            if (next != null)
            {                
                return null;
            }

            // Appends only to a node that has no successor yet; CreateSchedule always calls it on
            // the current tail, so it gets the new node back.
            return next = new WVPanoScheduleData(subW, subH, pan, tilt, zoom, w, h);
        }       
    }

    /// <summary>
    /// スケジュールを管理するクラス
    /// </summary>
    public class WVPanoSchedule
    {
        /// <summary>
        /// takearea is the area after pole clamping, the one the panorama is built from; area_max
        /// keeps the unclamped sight area.
        /// </summary>
        WvPanoRect takearea;
        WvPanoRect area_max;

        public int Twidth
        {
            get;set;
        }

        public int Theight
        {
            get; set;
        }

        public int ImageTop
        {
            get; set;
        }

        public int ImageBottom
        {
            get; set;
        }

        /// <summary>
        /// Head of the shot list, reached by GetScheduleData(null).
        /// </summary>
        WVPanoScheduleData top;
        public WvPanoRect Takearea
        {
            get { return takearea; }
        }

        public WvPanoRect Areamax
        {
            get { return area_max; }
        }

        public WVOmniImage OmniImg
        {
            get;
            set;
        }

        /// <summary>
        /// 仰角（縦軸）方向のスケジュールを作成
        /// </summary>
        WVPanoSchSub[] CreateSubH(WVOmniImage omni, WvPanoRect area, WVPanoPTZHLimit ptzhlim, out int n, int hrate, bool bflg)
        {
            // Panorama pixels per angle unit, the same scale WVOmniImage uses; here it converts
            // tilt angles into rows.
            double omni_width = TakeImageWidth / (double)ptzhlim.Wide;

            // _w is the frame height in angle units (9/16 of the field, as the shot image height
            // is 9/16 of its width), and _h is the tilt step as hrate percent of it, so hrate
            // below 100 makes rows overlap.
            int _w = ptzhlim.Wide * 9 / 16;
            int _h = _w * hrate / 100;
            // 最高地点を求めて見てそんでもって一番余りの少ない枠に分割して行く。

            int best_up;
            // 現実的最高地点
            if (area.Top > (ptzhlim.Up + (_h / 2)))
            {
                // The top row aims at the Up limit when the area top lies more than half a step
                // above it; otherwise it aims half a step below the area top. The bottom row is
                // chosen the same way.
                best_up = ptzhlim.Up;
            }
            else
            {
                best_up = area.Top - (_h / 2);
            }

            // 現実的最低地点
            int best_down;
            if (area.Bottom < (ptzhlim.Down - (_h / 2)))
            {
                best_down = ptzhlim.Down;
            }
            else
            {
                best_down = area.Bottom + (_h / 2);
            }


            // Rows needed: the range divided by the step, rounded up, plus one for the end row.
            // Example: Up 3000, Down −3000, _h 2700: len 6001 gives 2 + 1 + 1 = 4 rows.
            int len = best_up - best_down + 1;

            int splitnum = len / _h;
            int subnum = 0;
            if (len % _h == 0)
            {
                subnum = 0;
            }
            else
            {
                subnum = 1;
            }

            n = splitnum + subnum + 1;
            if (n <= 0)
            {
                n = 1;
            }

            // With no tilt travel a single row is forced, whatever the range computed above.
            if (ptzhlim.Up == ptzhlim.Down)
            {
                len = 0;
                n = 1;
            }

            WVPanoSchSub[] ss = new WVPanoSchSub[n];
            if (ss == null)
            {
                return null;
            }

            // A single row aims at the middle of the range and covers the whole panorama height
            // with no blended edges.
            if (n == 1)
            {
                //// 特例処理
                ss[0] = new WVPanoSchSub();
                ss[0].angle = (best_up + best_down) / 2;
                ss[0].fmargin1 = false;
                ss[0].fmargin2 = false;
                ss[0].pos1 = 0;
                ss[0].pos2 = (int)(omni.PanoHeight - 1);
            }
            else
            {
                // 普通処理
                int gap = (int)(len / (double)(n - 1) + 0.5);
                // Rows are spaced evenly by gap, rounded to nearest. Example: 6001 / 3 ≈ 2000, so
                // rows aim at 3000, 1000, −1000 and the last at best_down, −3000.
                for (int i = 0; i < n; i++)
                {
                    ss[i] = new WVPanoSchSub();
                    // Inner edges get the caller's blend flag; the outer edge of the first and
                    // last rows is then forced off.
                    ss[i].fmargin1 = bflg;
                    ss[i].fmargin2 = bflg;

                    if (i == 0)
                    {
                        ss[i].fmargin1 = false;
                        // 最初

                        ss[i].angle = best_up;
                        ss[i].pos1 = 0;
                        // Row boundary halfway between this row and the next, in pixels from the
                        // area top. Example: scale 0.32, area top 4687, best_up 3000, gap 2000
                        // gives round(0.32 × 2687) = 860.
                        ss[i].pos2 = (int)((double)omni_width * (area.Top - best_up + (0.5 * gap)) + 0.5);
                    }
                    else
                    {
                        // Each segment starts one pixel after the previous one ends, so the
                        // segments tile the panorama with no gap or overlap.
                        ss[i].pos1 = ss[i - 1].pos2 + 1;

                        if (i == n - 1)
                        {
                            //// 最後
                            ss[i].angle = best_down;
                            ss[i].fmargin2 = false;
                            ss[i].pos2 = (int)(omni.PanoHeight - 1);
                        }
                        else
                        {
                            // 中間
                            ss[i].pos2 = (int)((double)omni_width * (area.Top - best_up + gap * (i + 0.5)) + 0.5);
                            // Tilt falls by gap per row; the last row is pinned to best_down
                            // instead, so its spacing can differ by the rounding.
                            ss[i].angle = ss[i - 1].angle - gap;
                        }
                    }
                }
            }

            return ss;
        }

        /// <summary>
        /// 方位角（横軸）方向のスケジュールを作成
        /// </summary>
        WVPanoSchSub[] CreateSubW(WVOmniImage omni, WvPanoRect area, WVPanoPTZHLimit ptzhlim, out int n, int wrate, bool bflg)
        {
            double omni_width = TakeImageWidth / (double)ptzhlim.Wide;


            int _w = ptzhlim.Wide;
            // Pan step is wrate percent of the full field width.
            int _w2 = _w * wrate / 100;
            // 最高地点を求めて見てそんでもって一番余りの少ない枠に分割して行く。

            // 現実的最左地点
            int best_left;
            if (area.Left < (ptzhlim.Left - (_w2 / 2)))
            {
                // The left column aims at the Left limit when the area edge lies more than half a
                // step beyond it; otherwise half a step inside the area edge. The right column is
                // chosen the same way.
                best_left = ptzhlim.Left;
            }
            else
            {
                best_left = area.Left + (_w2 / 2);
            }

            // 現実的最右地点
            int best_right;
            if (area.Right > (ptzhlim.Right + (_w2 / 2)))
            {
                best_right = ptzhlim.Right;
            }
            else
            {
                best_right = area.Right - (_w2 / 2);
            }

            // Columns needed: range over step, rounded up, plus one; a zero pan travel forces a
            // single column below.
            int len = best_right - best_left + 1;           // 最左ｰ最右
            int splitnum = len / _w2;
            int subnum = 0;
            if (len % _w2 == 0)
            {
                subnum = 0;
            }
            else
            {
                subnum = 1;
            }

            n = splitnum + subnum + 1;                      // スケジュールの分割幅数
            if (n <= 0)
            {
                n = 1;
            }
            if (ptzhlim.Left == ptzhlim.Right)
            {
                len = 0;
                n = 1;
            }

            WVPanoSchSub[] ss = new WVPanoSchSub[n];
            if (ss == null)
            {
                return null;
            }

            if (n == 1)
            {
                // 特例処理
                ss[0] = new WVPanoSchSub();
                ss[0].angle = (best_left + best_right) / 2;
                ss[0].fmargin1 = false;
                ss[0].fmargin2 = false;
                ss[0].pos1 = 0;
                ss[0].pos2 = (int)(omni.PanoWidth - 1);
            }
            else
            {
                // 普通処理
                int gap = (int)(len / (double)(n - 1) + 0.5);
                // Same even spacing as the rows, but pan angles rise from best_left to best_right.
                for (int i = 0; i < n; i++)
                {
                    ss[i] = new WVPanoSchSub();
                    ss[i].fmargin1 = bflg;
                    ss[i].fmargin2 = bflg;

                    if (i == 0)
                    {
                        ss[i].fmargin1 = false;
                        // 最初

                        ss[i].angle = best_left;
                        ss[i].pos1 = 0;
                        // Column boundary halfway to the next column, in pixels from the area's
                        // left edge.
                        ss[i].pos2 = (int)((double)omni_width * (best_left - area.Left + (0.5 * gap)) + 0.5);
                    }
                    else
                    {
                        ss[i].pos1 = ss[i - 1].pos2 + 1;

                        if (i == n - 1)
                        {
                            //// 最後
                            ss[i].angle = best_right;
                            ss[i].fmargin2 = false;
                            ss[i].pos2 = (int)(omni.PanoWidth - 1);
                        }
                        else
                        {
                            // 中間
                            ss[i].angle = ss[i - 1].angle + gap;
                            // Pan grows by gap per column; the last column is pinned to
                            // best_right.
                            ss[i].pos2 = (int)((double)omni_width * (best_left - area.Left + gap * (i + 0.5)) + 0.5);
                        }
                    }
                }
            }

            return ss;
        }

        private void FreeSub(WVPanoSchSub p)
        {
            p = null;
        }

        public int TakeImageWidth
        {
            get;set;
        }

        private bool SetTotalImgSize(WvPanoRect area, int limitzoom,  out int twidth, out int theight)
        {
            try
            {
                // Pixels per angle unit at the widest zoom. Example: TakeImageWidth 1920 and Wide
                // 6000 give 0.32, so a 36000-wide area becomes 11520 pixels.
                double omni_width = TakeImageWidth / (double)limitzoom;

                twidth = (int)(omni_width * Math.Abs(area.Right - area.Left) + 0.5);
                theight = (int)(omni_width * Math.Abs(area.Top - area.Bottom) + 0.5);
            }
            catch (Exception)
            {
                twidth = 0;
                theight = 0;
                return false;
            }

            return true;
        }
       
        public bool CreateSchedule(WVPanoPTZHLimit ptzhlim, int wrate, int hrate, bool bflg, bool bDomeMode)
        {            
            // Locals that shadow the Twidth and Theight properties; they are copied into the
            // properties once sizing succeeds.
            int Twidth;
            int Theight;
            // PTZを動かせる領域の制限情報をもらっていないとダメ〜
            // 範囲を把握しておきます。
            takearea = new WvPanoRect();
            // Sight limits extend the pan/tilt travel by half a frame on each side.
            takearea.Left = ptzhlim.GetSightLeft();
            takearea.Right = ptzhlim.GetSightRight();
            takearea.Top = ptzhlim.GetSightTop();
            takearea.Bottom = ptzhlim.GetSightBottom();
            area_max = new WvPanoRect(takearea);
            
            // Works on a copy so the dome adjustments do not change the caller's limits.
            WVPanoPTZHLimit tempPTZHLIMIT = new WVPanoPTZHLimit(ptzhlim);
            // Tilt is clamped at −9000, matching the ±π/2 tilt bound in WVOmniImage. In dome mode
            // the area top is then set to a quarter frame height above zero, and Up to half a
            // frame below that top. Example: Wide 6000 gives Top 843 and Up 843 − 1687 = −844.
            if (takearea.Bottom < -9000)
            {
                takearea.Bottom = -9000;
                if (bDomeMode == true)
                {
                    takearea.Top = (tempPTZHLIMIT.Wide * 9) / 64;
                    tempPTZHLIMIT.Up = takearea.Top - ((tempPTZHLIMIT.Wide * 9) / 32);
                }
            }
            // Mirror of the case above for a sight top past 9000; if both apply, these values
            // replace the ones set above.
            if (takearea.Top > 9000)
            {
                takearea.Top = 9000;
                if (bDomeMode == true)
                {
                    takearea.Bottom = -(tempPTZHLIMIT.Wide * 9) / 64;
                    tempPTZHLIMIT.Down = takearea.Bottom + ((tempPTZHLIMIT.Wide * 9) / 32);
                }
            }

            // 全体のパノラマ画像のサイズを計算する。
            if (SetTotalImgSize(takearea, tempPTZHLIMIT.Wide, out Twidth, out Theight) == false)
            {
                return false;
            }

            // 変数に格納しておきます。（使いやすい様に）
            this.Twidth = Twidth;
            this.Theight = Theight;
                
            // 全方位映像の作成
            OmniImg = new WVOmniImage(takearea, (uint)Twidth, (uint)Theight, TakeImageWidth, tempPTZHLIMIT.Wide);

            // Both segment builders read OmniImg's panorama size, so it has to be built before
            // them.
            int num1, num2;

            // 縦方向のスケジューリングを作成する（仰角）
            WVPanoSchSub[] a = CreateSubH(OmniImg, takearea, tempPTZHLIMIT, out num2,hrate,bflg);
            // 横方向のスケジューリングを作成する（方位角）
            WVPanoSchSub[] b = CreateSubW(OmniImg, takearea, tempPTZHLIMIT, out num1,wrate,bflg);

            // スケジュールの作成が失敗している時
            if ((a == null) || (b == null))
            {
                // Nothing is built or linked when either segment list is missing.
                return false;
            }

            // Every node gets zero for its centre pan and tilt.
            int take_pan = 0;
            int take_tilt = 0;

            // 撮影データを保つクラスだよ〜
            WVPanoScheduleData set = null;

            // 撮影データの作成
            for (int i = 0; i < num2; i++)
            {
                // Rows are taken top to bottom; even rows run left to right and odd rows right to
                // left, so consecutive shots stay adjacent.
                WVPanoSchSub s1 = a[i];
                if (i % 2 != 0)
                {
                    // 奇数行は逆方向から取りに行く
                    for (int j = num1 - 1; j >= 0; j--)
                    {
                        WVPanoSchSub s2 = b[j];
                        if (set != null)
                        {
                            // set always points at the tail, so each shot is appended in visiting
                            // order.
                            set = set.SetNext(s2, s1, take_pan, take_tilt, tempPTZHLIMIT.Wide, TakeImageWidth, TakeImageWidth * 9 / 16);
                        }
                        else
                        {
                            // The first shot created becomes the list head.
                            top = set = new WVPanoScheduleData(s2, s1, take_pan, take_tilt, tempPTZHLIMIT.Wide, TakeImageWidth, TakeImageWidth * 9 / 16);
                        }
                    }
                }
                else
                {
                    // 偶数行は順方向から取りに行く
                    for (int j = 0; j < num1; j++)
                    {
                        WVPanoSchSub s2 = b[j];

                        if (set != null)
                        {
                            set = set.SetNext(s2, s1, take_pan, take_tilt, tempPTZHLIMIT.Wide, TakeImageWidth, TakeImageWidth * 9 / 16);
                        }
                        else
                        {
                            top = set = new WVPanoScheduleData(s2, s1, take_pan, take_tilt, tempPTZHLIMIT.Wide, TakeImageWidth, TakeImageWidth * 9 / 16);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 指定されたデータの次の撮影スケジュールを取得する。nullの場合は先頭を返す。
        /// </summary>
        public WVPanoScheduleData GetScheduleData(WVPanoScheduleData now)
        {
            // null asks for the head; otherwise the node after now, which is null past the end.
            if (now != null)
            {
                return now.Next;
            }

            return top;
        }

        /// <summary>
        /// 保持している取得データの数
        /// </summary>
        public int GetDataCnt()
        {
            WVPanoScheduleData p = null;
            int cnt = 0;

            // Counts every node, so this is rows times columns for a built schedule.
            while ((p = GetScheduleData(p)) != null)
            {
                cnt++;
            }
            return cnt;
        }

        /// <summary>
        /// 方位角の撮影枚数
        /// </summary>
        public int GetTakeCountWidth()
        {
            WVPanoScheduleData p = null;
            int cnt = 0;

            while ((p = GetScheduleData(p)) != null)
            {
                cnt++;
                // Counts the first row: all of its nodes share Pos.Top, so counting stops at the
                // first change.
                if (p.Next == null || p.Pos.Top != p.Next.Pos.Top)
                {
                    break;
                }
            }

            return cnt;
        }

        /// <summary>
        /// 仰角の撮影枚数
        /// </summary>
        public int GetTakeCountHeight()
        {
            WVPanoScheduleData p = null;
            // Starts at 1 and adds one for each change of Pos.Top between neighbours, so an empty
            // list also reports 1.
            int cnt = 1;

            while ((p = GetScheduleData(p)) != null && p.Next != null)
            {
                if (p.Pos.Top != p.Next.Pos.Top)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        /// <summary>
        /// 指定された数字から撮影スケジュールデータを取得する。
        /// パノラマ画像作成などで使用する。
        /// </summary>
        public WVPanoScheduleData GetScheduleDataFromID(int id)
        {
            WVPanoScheduleData p = null;
            int cnt = 0;

            // Zero-based position in visiting order; an id beyond the end, or a negative one,
            // walks off the list and returns null.
            while ((p = GetScheduleData(p)) != null)
            {
                if (cnt == id)
                {
                    break;
                }
                cnt++;
            }
            return p;
        }

        /// <summary>
        /// パノラマ画像の指定された枚目の切り抜かれた部分を取得する
        /// </summary>
        /// <param name="nwidth">パノラマ画像サイズ</param>
        public bool GetFrameData(int id, int nwidth, ref WvPanoRect rect)
        {
            WVPanoScheduleData p = null;
            int cnt = 0;

            while ((p = GetScheduleData(p)) != null)
            {
                if (cnt == id)
                {
                    break;
                }
                cnt++;
            }
            if (p == null)
            {
                return false;
            }

            // Scales the span to a panorama resized to nwidth, using the width ratio for both axes
            // so the aspect is kept. Example: Twidth 11520 and nwidth 1152 turn Left 860 into 86.
            rect.Bottom = (int)((double)p.Pos.Bottom * nwidth / Twidth + 0.5);
            rect.Top = (int)((double)p.Pos.Top * nwidth / Twidth + 0.5);
            rect.Left = (int)((double)p.Pos.Left * nwidth / Twidth + 0.5);
            rect.Right = (int)((double)p.Pos.Right * nwidth / Twidth + 0.5);

            return true;
        }
    }

    /// <summary>
    /// PTZHの制限位置を記憶するクラス
    /// </summary>
    public class WVPanoPTZHLimit
    {
        /// <summary>
        /// プロパティ
        /// </summary>
        public int Left
        {
            get;
            set;
        }

        public int Right
        {
            get;
            set;
        }

        
        public int Up
        {
            get;set;
        }

        public int Down
        {
            get;set;
        }

        public int Wide
        {
            get; set;
        }

        public int Tele
        {
            get; set;
        }

        // コンストラクタ
        public WVPanoPTZHLimit()
        {
            Left = 0;
            Right = 0;
            Up = 0;
            Down = 0;
            Wide = 0;
            Tele = 0;
        }

        /// <summary>
        /// Copies all six values, so changes to the copy leave src as it was.
        /// </summary>
        public WVPanoPTZHLimit(WVPanoPTZHLimit src)
        {
            Left = src.Left;
            Right = src.Right;
            Up = src.Up;
            Down = src.Down;
            Wide = src.Wide;
            Tele = src.Tele;
        }

        /// <summary>
        /// 撮れる範囲で一番左を返す。
        /// </summary>
        public int GetSightLeft()
        {
            // Leftmost pan still in view: the left limit minus half the field width.
            return Left - Wide / 2;
        }

        /// <summary>
        /// 撮れる範囲で一番右を返す。
        /// </summary>
        public int GetSightRight()
        {
            return Right + Wide / 2;
        }

        /// <summary>
        /// 撮れる範囲で一番上を返す。
        /// </summary>
        public int GetSightTop()
        {
            // Highest tilt still in view: the up limit plus half the frame height, Wide × 9/32
            // being half of Wide × 9/16.
            return Up + Wide * 9 / 32;
        }

        /// <summary>
        /// 撮れる範囲で一番下を返す。
        /// </summary>
        public int GetSightBottom()
        {
            return Down - Wide * 9 / 32;
        }
    }

    /// <summary>
    /// One segment along a single axis: the angle to aim at, the inclusive pixel span pos1..pos2,
    /// and whether each end is blended.
    /// </summary>
    public class WVPanoSchSub
    {
        public int angle
        {
            get;
            set;
        }
        public int pos1
        {
            get;
            set;
        }
        public bool fmargin1
        {
            get;
            set;
        }
        public int pos2
        {
            get;
            set;
        }
        public bool fmargin2
        {
            get;
            set;
        }
    }
}
