/*
 * Wraps a caller-owned, row-major pixel buffer with its width, height and bytes per pixel, and
 * writes, blends or samples pixels at given coordinates. Writes and blends go straight into the
 * shared array. GetHoseiPix32 reads it with bicubic interpolation at fractional positions and
 * falls back to a clamped nearest pixel near the borders.
 */
using System;

namespace Selnevel.AdminTool.Panorama
{
    public class WV32PIX
    {
        private uint depth;
        public uint Depth
        {
            get { return this.depth; }
        }
        /// <summary>
        /// Bytes per row; the rounding formula yields width*depth, so 640 pixels at depth 4 give
        /// 2560.
        /// </summary>
        private uint step;
        private uint iWidth;
        public uint Width
        {
            get { return this.iWidth; }
        }
        private uint iHeight;
        public uint Height
        {
            get { return this.iHeight; }
        }
        private byte[] pixdata;

        public WV32PIX(uint width, uint height, byte[] datap, int byteParPixel)
        {
            this.iWidth = width;
            this.iHeight = height;
            this.pixdata = datap;
            this.depth = (uint)byteParPixel;
            this.step = (width * depth + depth - 1) / depth * depth;
        }
        /// <summary>
        /// Copies depth bytes from data into pixel (x, y). Returns false without writing when x or
        /// y is at or past the width or height.
        /// </summary>
        public bool SetPixData (int x, int y, byte[] data)
        {
            if (x >= this.iWidth || y >= this.iHeight) { return false; }
            long pointer = y * step + x * depth;
            for (int index = 0; index < this.depth; index++)
            {
                this.pixdata[pointer + index] = data[index];
            }
            return true;
        }

        /// <summary>
        /// Adds data scaled by rate1/rate2 to each channel of pixel (x, y). Every channel is
        /// checked before any is written, so if one sum passes 255 the method returns false and the
        /// pixel stays unchanged. Example: 200 plus 100 * 1 / 2 gives 250 and is stored, while 200
        /// plus 120 * 1 / 2 gives 260 and is refused. The product is taken before the integer
        /// division, and a rate2 of 0 throws DivideByZeroException.
        /// </summary>
        public bool MargePixData (int x, int y, byte[] data, int rate1, int rate2)
        {
            if (x >= this.iWidth || y >= this.iHeight) { return false; }
            long pointer = y * step + x * depth;
            int[] add = new int[depth];
            for (int index = 0; index < this.depth; index++)
            {
                add[index] = this.pixdata[pointer + index] + data[index] * rate1 / rate2;
                if (add[index]>255){ return false; }
            }
            for (int index = 0; index < this.depth; index++)
            {
                this.pixdata[pointer + index] = (byte)add[index];
            }
            return true;
        }

        /// <summary>
        /// Samples at fractional (x, y) and writes the result into p. On the interpolating path p
        /// needs at least four bytes, because p[3] is set.
        /// </summary>
        public bool GetHoseiPix32(double x, double y, byte[] p)
        {
            int ix = (int)x;
            int iy = (int)y;
            // The 4 by 4 neighbourhood reaches one pixel before and two past the integer position,
            // so positions caught by these bounds take the nearest-pixel path instead.
            if (ix - 1 <= 0 || ix + depth > this.iWidth
                || iy - 1 <= 0 || iy + depth > this.iHeight)
            {
                if (ix <= -1) ix = 0;
                else if (ix >= this.iWidth) ix = (int)(this.iWidth) - 1;
                if (iy <= -1) iy = 0;
                else if (iy >= this.iHeight) iy = (int)(this.iHeight) - 1;
                // After the clamping above, this only holds for an image with zero width or
                // height; p is zeroed and false is returned.
                if (ix < 0 || iy < 0 || ix >= this.iWidth || iy >= this.iHeight)
                {
                    for (int n = 0; n < this.depth; n++) p[n] = 0;
                    return false;
                }
                long pitr = ix * depth + iy * step;
                for (int n = 0; n < this.depth; n++)
                {
                    p[n] = this.pixdata[pitr + n];
                }
                return true;
            }
            // ウィンドウ座標をdouble型で指定　小数点以下の位置に該当するピクセル値を計算する
            /*
                コントロールとなる点から、点Pの X,Y 座標方向への距離を dst([-2,-1,0,1,2])で記述
                コントロールとなる点からの、距離に対するベクトル
                w(x) = 1 - (2 - |x|)*|x|*|x|                -1 < x <=1
                     = 4 - (8 -(5 -|x|)*|x|)*|x|            -2 < x <=2
                点PはコントロールとなるPから、小数点以下の距離だけ離れた位置にある。
               　Pに対するベクトルの長さは、コントロールとなる点__xと__yの長さを元に
                補正係数を乗じたものにするため、距離(ベクトルの長さ)を求める
             */
            double dst;
            // The weights follow the cubic convolution kernel: w(t)=1-2t²+t³ for t up to 1 and
            // 4-8t+5t²-t³ for t up to 2. They are evaluated at the distances to columns ix-1, ix,
            // ix+1 and ix+2. For a fraction of 0.25 they are -0.140625, 0.890625, 0.296875 and
            // -0.046875, which sum to 1.
            dst = 1 + (x - (int)x);
            double hosei_x1 = 4 - (8 - (5 - dst) * dst) * dst;
            dst = x - (int)x;
            double hosei_x2 = 1 - (2 - dst) * dst * dst;
            dst = 1 - (x - (int)x);
            double hosei_x3 = 1 - (2 - dst) * dst * dst;
            dst = 2 - ((x - (int)x));
            double hosei_x4 = 4 - (8 - (5 - dst) * dst) * dst;

            dst = 1 + (y - (int)y);
            double hosei_y1 = 4 - (8 - (5 - dst) * dst) * dst;
            dst = (y - (int)y);
            double hosei_y2 = 1 - (2 - dst) * dst * dst;
            dst = 1 - (y - (int)y);
            double hosei_y3 = 1 - (2 - dst) * dst * dst;
            dst = 2 - (y - (int)y);
            double hosei_y4 = 4 - (8 - (5 - dst) * dst) * dst;

            // x0 points at column ix-1 of row iy; x1, x2 and x3 are the same column in rows iy-1,
            // iy+1 and iy+2. Adding depth steps to the next column.
            long x0 = ((int)x) * depth + ((int)y) * step - depth;
            long x1 = x0 - step;
            long x2 = x0 + step;
            long x3 = x2 + step;

            // Only the first three channels are interpolated; each pointer moves forward one byte
            // per pass to reach the next channel.
            for (int i = 0; i < 3; i++)
            {
                double val = hosei_y1 * pixdata[x1 + 0] * hosei_x1 +
                            hosei_y2 * pixdata[x0 + 0] * hosei_x1 +
                            hosei_y3 * pixdata[x2 + 0] * hosei_x1 +
                            hosei_y4 * pixdata[x3 + 0] * hosei_x1 +

                            hosei_y1 * pixdata[x1 + depth] * hosei_x2 +
                            hosei_y2 * pixdata[x0 + depth] * hosei_x2 +
                            hosei_y3 * pixdata[x2 + depth] * hosei_x2 +
                            hosei_y4 * pixdata[x3 + depth] * hosei_x2 +

                            hosei_y1 * pixdata[x1 + depth * 2] * hosei_x3 +
                            hosei_y2 * pixdata[x0 + depth * 2] * hosei_x3 +
                            hosei_y3 * pixdata[x2 + depth * 2] * hosei_x3 +
                            hosei_y4 * pixdata[x3 + depth * 2] * hosei_x3 +

                            hosei_y1 * pixdata[x1 + depth * 3] * hosei_x4 +
                            hosei_y2 * pixdata[x0 + depth * 3] * hosei_x4 +
                            hosei_y3 * pixdata[x2 + depth * 3] * hosei_x4 +
                            hosei_y4 * pixdata[x3 + depth * 3] * hosei_x4;

                // The negative lobes of the kernel can push the sum outside 0..255, so it is
                // clamped before the cast.
                p[i] = (byte)Math.Min(Math.Max((int)val, 0), 255);
                x1++; x0++; x2++; x3++;
            }
            p[3] = 0;
            return true;
        }


    }
}
