/*
 * Projects camera frames taken at a given pan, tilt and zoom onto one panorama pixel grid, and
 * paints mask rectangles onto that grid. The constructor fixes the panorama size and fills
 * per-column and per-row sine/cosine tables of each pixel's angle from pan and tilt zero. Every
 * other method indexes those tables, so destination images must not be larger than the size given
 * here. MargeOmniImage walks the panorama pixels of one shot's rectangle, rotates each pixel
 * direction by the shot's pan and tilt, meets the image plane at distance gR and samples the
 * source frame there, blending a 4-pixel band on flagged edges. The two mask methods use the same
 * rotation but test plane coordinates against a rectangle, drawing it twice when it passes a pole.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Selnevel.AdminTool.Panorama
{
    /// <summary>
    /// 全方位画像クラス
    /// </summary>
    public class WVOmniImage
    {
        /// <summary>
        /// Multiplies degrees into radians; callers pass angles in hundredths of a degree, so every
        /// use also divides by 100.
        /// </summary>
        static double rad_par_deg = (2.0 * System.Math.PI / 360.0);
        uint panoWidth = 0;
        uint panoHeight = 0;
        double gR = 0;                  // 円筒上の長さをピクセルのサイズに変換する割合
        double rate = 0;                // 円筒上のピクセルをデジタルパンのピクセルに換算する割合
        double[] gSinTableFai;          // 縦方向の中心点からの角度のサインの値を格納しておくテーブル
        double[] gCosTableFai;          // 縦方向の中心点からの角度のコサインの値を格納しておくテーブル
        double[] gSinTableTheta;        // 横方向の（中心位置）からの角度のサインの値を格納しておくテーブル
        double[] gCosTableTheta;        // 横方向の（中心位置）からの角度のコサインの値を格納しておくテーブル
        /// <summary>
        /// プロパティ
        /// </summary>
        public uint PanoWidth
        {
            get { return panoWidth; }
        }
        public uint PanoHeight
        {
            get { return panoHeight; }
        }

        /// <summary>
        /// コンストラクタ
        /// 直交座標系でテーブルを作成する為、領域の一番左上にあるPTZ位置からの左上のPTZ位置の角度をもとめておく。
        /// </summary>
        public WVOmniImage(WvPanoRect area, uint width, uint height, int uwidth, int uzoom)
        {
            // The four tables get exactly width and height entries, so every later column index
            // must be below width and every row index below height.
            panoWidth = width;
            panoHeight = height;

            gSinTableTheta = new double[panoWidth];
            gCosTableTheta = new double[panoWidth];
            gSinTableFai = new double[panoHeight];
            gCosTableFai = new double[panoHeight];
            
            // 使用するズーム値からの撮影時での円筒距離を求める。
            double panowidth0 = (double)panoWidth * System.Math.Abs(area.Left) / System.Math.Abs(area.Width());
            double panoheight0 = (double)panoHeight * System.Math.Abs(area.Top) / System.Math.Abs(area.Height());

            // 画面サイズとデジタルズーム値から換算される円筒距離
            gR = uwidth / (2.0 * System.Math.Tan(uzoom * rad_par_deg / 200.0));

            // Radians covered by one pixel at this zoom. Example: 60 degrees over 1920 pixels is
            // about 0.000545 rad per pixel, so each panorama pixel spans the same angle as one
            // captured pixel.
            double radrate = (uzoom * rad_par_deg) / (uwidth * 100);
            rate = (uwidth * 100.0) / (uzoom * rad_par_deg);

            // あらかじめ回転する項目を計算しておく
            for (uint i = 0; i < panoWidth; i++)
            {
                // Angle of column i from the zero column; columns left of panowidth0 get negative
                // angles. The row loop below does the same with panoheight0, so row angles grow
                // with the row index.
                double cha = (i - panowidth0) * radrate;
                gSinTableTheta[i] = System.Math.Sin(cha);
                gCosTableTheta[i] = System.Math.Cos(cha);
            }
            for (uint i = 0; i < panoHeight; i++)
            {
                double cha = (i - panoheight0) * radrate;
                gSinTableFai[i] = System.Math.Sin(cha);
                gCosTableFai[i] = System.Math.Cos(cha);
            }
        }

        /// <summary>
        /// 画像を合成する。
        /// </summary>
        /// <param name="iPan">取得画像PANアングル</param>
        /// <param name="iTilt">取得画像TILTアングル</param>
        /// <param name="iwidth">取得画像幅</param>
        /// <param name="iheight">取得画像高さ</param>
        /// <param name="pmargin">取得画像における外枠を掴んでいるライン取りの幅</param>
        /// <param name="pfmargin">取得画像における外枠を合成する為のライン取りの幅</param>
        /// <param name="dst">合成先Omni画像</param>
        /// <returns>成否</returns>
        public bool MargeOmniImage(long iPan, long iTilt, int iwidth, int iheight, WvPanoRect pmargin, WvPanoRect pfmargin, WV32PIX dst, WV32PIX src)
        {
            // One pixel's bytes; refilled by GetHoseiPix32 for every panorama pixel and handed
            // straight to dst.
            byte[] saved = new byte[dst.Depth];

            // パンとチルトをラジアン値に変換しておく（回転に使うので）
            double _pan = (double)iPan / 100 * rad_par_deg;
            // Tilt is negated because row angles grow downward from the row at tilt zero, while
            // positive tilt points up.
            double _tilt = (double)-iTilt / 100 * rad_par_deg;

            // 現在のパン・チルトの位置の画素に対応する背景画面上の座標（px、py）を
            // 視野領域処理により、三次元空間上の点Ｐ（xp、yp）に座標変換し、
            // 更に３次元空間上の点Ｐを３次元空間上の映像投影面の座標Ｑ（xq、yq、zq）
            // に回転変換を行い、３次元空間上の点Ｑを背景画像の座標に変換してくれ〜
            int left = pmargin.Left;
            int right = pmargin.Right;
            int top = pmargin.Top;
            int bottom = pmargin.Bottom;

            // 事前に計算
            double _sinpan = System.Math.Sin(_pan);
            double _cospan = System.Math.Cos(_pan);
            double _sintilt = System.Math.Sin(_tilt);
            double _costilt = System.Math.Cos(_tilt);
            double _1costilt = 1.0 / _costilt;

            // loop1 to loop4 bound the inner region that is written without blending;
            // left/right/top/bottom become the outer bounds including any blend band.
            int loop1 = 0;
            int loop2 = 0;
            int loop3 = 0;
            int loop4 = 0;
            // A flagged edge grows a 4-pixel band across it. Example: Left 100 gives columns 98 to
            // 101 as the band and the plain region starts at 102. With a zero flag loop1 equals
            // left and the band loop never runs.
            if (pfmargin.Left != 0)
            {
                loop1 = left + 2;
                left -= 2;
            }
            else
            {
                loop1 = left;
            }
            if (pfmargin.Right != 0)
            {
                loop3 = right - 2;
                right += 2;
            }
            else
            {
                loop3 = right;
            }
            if (pfmargin.Top != 0)
            {
                loop2 = top + 2;
                top -= 2;
            }
            else
            {
                loop2 = top;
            }
            if (pfmargin.Bottom != 0)
            {
                loop4 = bottom - 2;
                bottom += 2;
            }
            else
            {
                loop4 = bottom;
            }

            // Blend weights across a 4-pixel band, rising inward (1,2,2,3) on left/top and read in
            // reverse on right/bottom so they again rise toward the plain region.
            int[] forLimit = { 1, 2, 2, 3 };
            int j = 0;
            int i = 0;
            // Left band columns; every pixel here is blended, with corners weighted by both column
            // and row position.
            for (i = left; i < loop1; i++)
            {
                // 事前に計算したアングルサイン・コサイン
                double _singtheta = gSinTableTheta[i];
                double _cosgtheta = gCosTableTheta[i];
                // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                double _rcospan = _costilt * (_cospan * _cosgtheta + _sinpan * _singtheta);
                double _rsinpan = _cospan * _singtheta - _sinpan * _cosgtheta;
                double _rstilt = gR * _sintilt;

                // i − left runs 0..3 because left was moved 2 columns out and loop1 2 columns in.
                int cnt = forLimit[i - left];
                // 縦方向の端から中心線を越えるまで
                for (j = top; j < loop2; j++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];
                    int cast = forLimit[j - top] * cnt;

                    // 処理
                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    // Horizontal and vertical offsets on the image plane from the frame centre,
                    // still before the centre shift below.
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        // Corner cells pass the product of the column and row weights (1 to 9)
                        // with 16, the product of the two band sizes, as the second value.
                        dst.MargePixData(i, j, saved, cast, 16);
                    }
                    else
                    {
                        return false;
                    }
                }
                // 縦方向の中心を跨いでから終わりまで
                for (j = loop2; j <= loop4; j++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];

                    // 処理
                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cnt, 4);
                    }
                    else
                    {
                        return false;
                    }
                }
                // 縦方向の中心を越えて先ほど一致した場所よりも後ろに先
                for (; j <= bottom; j++)
                {
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];
                    byte cast = (byte)(forLimit[4 - j + loop4] * cnt);

                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cast, 16);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Plain columns: only rows in the top or bottom band are blended, with the row weight
            // alone.
            for (i = loop1; i <= loop3; i++)
            {
                double _singtheta = gSinTableTheta[i];
                double _cosgtheta = gCosTableTheta[i];
                // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                double _rcospan = _costilt * (_cospan * _cosgtheta + _sinpan * _singtheta);
                double _rsinpan = _cospan * _singtheta - _sinpan * _cosgtheta;
                double _rstilt = gR * _sintilt;

                // 縦方向の端から中心線を越えるまで
                for (j = top; j < loop2; j++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];
                    int cast = forLimit[j - top];

                    // 処理
                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cast, 4);
                    }
                    else
                    {
                        return false;
                    }
                }
                // 縦方向の中心を跨いでから終わりまで
                for (j = loop2; j <= loop4; j++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];

                    // 処理
                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        // Inner pixels get the sample written directly, with no blending.
                        dst.SetPixData(i, j, saved);
                    }
                    else
                    {
                        return false;
                    }
                }
                // 縦方向の中心を越えて先ほど一致した場所よりも後ろに先
                for (; j <= bottom; j++)
                {
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];
                    int cast = forLimit[4 - j + loop4];

                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cast, 4);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Right band: i continues from loop3 + 1 and runs to the widened right edge, so it is
            // empty when the right flag is zero.
            for (; i <= right; i++)
            {
                double _singtheta = gSinTableTheta[i];
                double _cosgtheta = gCosTableTheta[i];
                // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                double _rcospan = _costilt * (_cospan * _cosgtheta + _sinpan * _singtheta);
                double _rsinpan = _cospan * _singtheta - _sinpan * _cosgtheta;
                double _rstilt = gR * _sintilt;

                // Index runs 3 down to 0 as i moves outward, giving weights 3,2,2,1.
                int cnt = forLimit[4 - i + loop3];
                // 縦方向の端から中心線を越えるまで
                for (j = top; j < loop2; j++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];
                    int cast = forLimit[j - top] * cnt;

                    // 処理
                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cast, 16);
                    }
                    else
                    {
                        return false;
                    }
                }
                // 縦方向の中心を跨いでから終わりまで
                for (j = loop2; j <= loop4; j++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];

                    // 処理
                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cnt, 4);
                    }
                    else
                    {
                        return false;
                    }
                }
                // 縦方向の中心を越えて先ほど一致した場所よりも後ろに先
                for (; j <= bottom; j++)
                {
                    double _singval = gSinTableFai[j];
                    double _cosgval = gCosTableFai[j];
                    byte cast = (byte)(forLimit[4 - j + loop4] * cnt);

                    double R = gR / (_sintilt * _singval + _cosgval * _rcospan);
                    double qx = R * _cosgval * _rsinpan;
                    double qy = (R * _singval - _rstilt) * _1costilt;

                    // キャプチャ画像と背景画像を合成させる
                    if (src.GetHoseiPix32(qx + iwidth / 2, qy + iheight / 2, saved))
                    {
                        dst.MargePixData(i, j, saved, cast, 16);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Reached only when every pixel of the widened rectangle was sampled.
            return true;
        }

        /// <summary>
        /// マスク画像を合成する
        /// </summary>
        public bool MergeMaskToOmniImage(long iPan, long iTilt, long iZoom, int iwidth, int iheight, WV32PIX dst, int mask_left, int mask_top, int mask_width, int mask_height, System.Windows.Media.Color color)
        {
            // 列挙してみる
            byte[] private_color = new byte[4] { color.B, color.G, color.R, 0 };  // 経由させる

            int drawCount = 1;
            // ズーム情報が中心から外接円の半分の値になっているので画面の限界値のラジアンを求める。
            double limzoom = iwidth / (2.0 * Math.Tan(iZoom * rad_par_deg / 200.0));
            // Full horizontal field angle of the frame in radians.
            double rad_zoom = iZoom * rad_par_deg / 100.0;

            // Pan of the mask centre: its pixel offset from the frame centre, as a fraction of
            // half the frame width, times tan of half the field gives the tangent of the extra
            // angle. Example: iwidth 1920, mask_left 1340, width 200, 60-degree field: offset
            // 960/1920 = 0.5, ×0.577 gives atan(0.289) ≈ 16.1 degrees.
            double[] target_omni_hol = new double[2] { iPan / 100.0 * rad_par_deg + Math.Atan(Math.Tan(rad_zoom / 2.0) * (2 * mask_left + mask_width - iwidth) / iwidth), 0 };
            // Tilt of the mask centre; it is subtracted because image rows grow downward, and it
            // divides by iwidth because the focal length comes from the horizontal field.
            double[] target_omni_val = new double[2] { iTilt / 100.0 * rad_par_deg - Math.Atan(Math.Tan(rad_zoom / 2.0) * (2 * mask_top + mask_height - iheight) / iwidth), 0 };
            // 画角はこんな思考法？
            double mask_hwangle = 2.0 * Math.Atan(Math.Tan(rad_zoom / 2.0) * mask_width / iwidth);
            // Vertical angle spanned by the mask, found from its height-to-width ratio at the same
            // focal length.
            double[] mask_hhangle = new double[2] { 2.0 * Math.Atan(Math.Tan(mask_hwangle / 2.0) * mask_height / mask_width), 0 };

            // 領域の中央がTilt制限を超えた時の処理
            if (Math.Abs(target_omni_val[0]) > (Math.PI / 2.0))
            {
                // 全天球と仮定して処理
                mask_hhangle[1] = (Math.PI - Math.Abs(target_omni_val[0])) + mask_hhangle[0] / 2.0 - (Math.PI / 2.0);
            }
            else
            {
                mask_hhangle[1] = Math.Abs(target_omni_val[0]) + mask_hhangle[0] / 2.0 - (Math.PI / 2.0);
            }

            // 2画面処理
            if (mask_hhangle[1] > 0)
            {
                drawCount++;
                target_omni_hol[1] = target_omni_hol[0] + Math.PI;
                mask_hhangle[0] -= mask_hhangle[1];
                if (target_omni_val[0] > 0)
                {
                    target_omni_val[1] = (Math.PI / 2.0) - mask_hhangle[1] / 2.0;
                    target_omni_val[0] = (Math.PI / 2.0) - mask_hhangle[0] / 2.0;
                }
                else
                {
                    target_omni_val[1] = (mask_hhangle[1] / 2.0) - (Math.PI / 2.0);
                    target_omni_val[0] = (mask_hhangle[0] / 2.0) - (Math.PI / 2.0);
                }
            }

            // 先ずは真っ直ぐ向いた時の接線の長さを決める？
            for (int order = 0; order < drawCount; order++)
            {
                // omni画像に対して矩形枠を合成する。緯度と経度の枠を合成する。
                double _sinos_pan = Math.Sin(target_omni_hol[order]);
                double _cosos_pan = Math.Cos(target_omni_hol[order]);
                // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                double _sinos_tilt = Math.Sin(-target_omni_val[order]);
                double _cosos_tilt = Math.Cos(-target_omni_val[order]);
                double _rstilt = limzoom * _sinos_tilt;

                // Height on the image plane in pixels, rescaled from this part's angle by the
                // width-per-angle ratio, so a split part gets a shorter rectangle.
                mask_height = (int)((mask_hhangle[order] * mask_width) / mask_hwangle);

                // 背景になるomni画像処理ction
                for (int i = 0; i < (int)dst.Width; i++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singtheta = gSinTableTheta[i];
                    double _cosgtheta = gCosTableTheta[i];
                    // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                    double _rcospan = _cosos_tilt * (_cosos_pan * _cosgtheta + _sinos_pan * _singtheta);
                    double _rsinpan = _cosos_pan * _singtheta - _sinos_pan * _cosgtheta;

                    // 縦方向の端から中心線を越えるまで
                    for (int j = 0; j < (int)dst.Height; j++)
                    {
                        // 事前に計算したアングルサイン・コサイン
                        double _singval = gSinTableFai[j];
                        double _cosgval = gCosTableFai[j];

                        // 処理実質コレだけ
                        double R = limzoom / (_sinos_tilt * _singval + _cosgval * _rcospan);

                        // 接線外だったら対象外
                        if (R < 0)
                        {
                            continue;
                        }
                        double qx = R * _cosgval * _rsinpan;
                        // Same vertical plane offset as in MargeOmniImage, divided by cos of tilt
                        // instead of multiplied by a cached reciprocal.
                        double qy = (R * _singval - _rstilt) / _cosos_tilt;

                        // 映像が移される部分かどうか
                        if (qx > -(mask_width / 2) && qx < (mask_width / 2) && qy > -(mask_height / 2) && qy < (mask_height / 2))
                        {
                            dst.SetPixData(i, j, private_color);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// マスク画像を合成する（アングル版）
        /// </summary>
        public bool MergeMaskToOmniImage_AngleVer(long iPan, long iTilt, long iZoom, int iwidth, int iheight, WV32PIX dst, int mask_pan_deg, int mask_tilt_deg, int mask_wangle_deg, int mask_hangle_deg, System.Windows.Media.Color color)
        {
            // 列挙してみる
            byte[] private_color = new byte[4] { color.B, color.G, color.R, 0 };  // 経由させる

            int drawCount = 1;
            // Mask width in frame pixels, by linear share of the field angle, rounded to nearest.
            // Example: iwidth 1920, width angle 1000, iZoom 6000 gives (1920000 + 3000) / 6000 =
            // 320. iZoom must be nonzero for this integer division.
            int mask_left = (iwidth * mask_wangle_deg + (int)(iZoom / 2)) / (int)(iZoom);
            int mask_top = (iwidth * mask_hangle_deg + (int)(iZoom / 2)) / (int)(iZoom);
            // ズーム情報が中心から外接円の半分の値になっているので画面の限界値のラジアンを求める。
            double limzoom = iwidth / (2.0 * Math.Tan(iZoom * rad_par_deg / 200.0));
            double Widthangle = mask_wangle_deg * rad_par_deg / 100.0;
            double[] Heightangle = new double[2] { mask_hangle_deg * rad_par_deg / 100.0, 0 };

            // Centre pan is the given edge plus half the width angle, in radians. Example:
            // mask_pan_deg 2000 and mask_wangle_deg 1000 give 25 degrees.
            double[] target_omni_hol = new double[2] { (mask_pan_deg * 2 + mask_wangle_deg) * rad_par_deg / (100.0 * 2.0), 0 };
            double[] target_omni_val = new double[2] { (mask_tilt_deg * 2 + mask_hangle_deg) * rad_par_deg / (100.0 * 2.0), 0 };

            // 領域の中央がTilt制限を超えた時の処理
            if (Math.Abs(target_omni_val[0]) > (Math.PI / 2.0))
            {
                // 全天球と仮定して処理
                Heightangle[1] = (Math.PI - Math.Abs(target_omni_val[0])) + Heightangle[0] / 2.0 - (Math.PI / 2.0);
            }
            else
            {
                Heightangle[1] = Math.Abs(target_omni_val[0]) + Heightangle[0] / 2.0 - (Math.PI / 2.0);
            }

            // 2画面処理
            if (Heightangle[1] > 0)
            {
                drawCount++;
                target_omni_hol[1] = target_omni_hol[0] + Math.PI;
                Heightangle[0] -= Heightangle[1];
                if (target_omni_val[0] > 0)
                {
                    target_omni_val[1] = (Math.PI / 2.0) - Heightangle[1] / 2.0;
                    target_omni_val[0] = (Math.PI / 2.0) - Heightangle[0] / 2.0;
                }
                else
                {
                    target_omni_val[1] = (Heightangle[1] / 2.0) - (Math.PI / 2.0);
                    target_omni_val[0] = (Heightangle[0] / 2.0) - (Math.PI / 2.0);
                }
            }

            // 先ずは真っ直ぐ向いた時の接線の長さを決める？
            for (int order = 0; order < drawCount; order++)
            {
                // omni画像に対して矩形枠を合成する。緯度と経度の枠を合成する。
                double _sinos_pan = Math.Sin(target_omni_hol[order]);
                double _cosos_pan = Math.Cos(target_omni_hol[order]);
                // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                double _sinos_tilt = Math.Sin(-target_omni_val[order]);
                double _cosos_tilt = Math.Cos(-target_omni_val[order]);
                double _rstilt = limzoom * _sinos_tilt;

                // Pixel height for this part, scaled from its angle by the width's
                // pixels-per-angle.
                mask_top = (int)((Heightangle[order] * mask_left) / Widthangle);

                // 背景になるomni画像処理ction
                for (int i = 0; i < (int)dst.Width; i++)
                {
                    // 事前に計算したアングルサイン・コサイン
                    double _singtheta = gSinTableTheta[i];
                    double _cosgtheta = gCosTableTheta[i];
                    // 回転処理で利用するパンチルアングルサインコサイン計算sin(h);
                    double _rcospan = _cosos_tilt * (_cosos_pan * _cosgtheta + _sinos_pan * _singtheta);
                    double _rsinpan = _cosos_pan * _singtheta - _sinos_pan * _cosgtheta;

                    // 縦方向の端から中心線を越えるまで
                    for (int j = 0; j < (int)dst.Height; j++)
                    {
                        // 事前に計算したアングルサイン・コサイン
                        double _singval = gSinTableFai[j];
                        double _cosgval = gCosTableFai[j];

                        // 処理実質コレだけ
                        double R = limzoom / (_sinos_tilt * _singval + _cosgval * _rcospan);

                        // 接線外だったら対象外
                        if (R < 0)
                        {
                            continue;
                        }
                        double qx = R * _cosgval * _rsinpan;
                        double qy = (R * _singval - _rstilt) / _cosos_tilt;

                        // 映像が移される部分かどうか
                        if (qx > -(mask_left / 2) && qx < (mask_left / 2) && qy > -(mask_top / 2) && qy < (mask_top / 2))
                        {
                            dst.SetPixData(i, j, private_color);
                        }
                    }
                }
            }
            return true;
        }
    }
}
