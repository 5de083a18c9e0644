/*
 * Resamples a packed pixel buffer to a new size. Callers pass the source and destination buffers
 * with setSrcData and setDstData, call changeSize, and then read the filled buffer with
 * GetDestImage. changeSize uses area averaging through conv when the width shrinks and
 * nearest-neighbour copying through conv2 otherwise. Both paths take one scale from the width
 * ratio and apply it to both axes, so the height ratio is never used. setSrcData must come first,
 * because it stores the depth that setDstData uses to size destination rows.
 */
using System;

namespace Selnevel.AdminTool.Panorama
{
    public class CWVSizeConverter
    {
        private byte[] srcImage;
        private byte[] dstImage;
        private int srcWidth;
        private int srcHeight;
        private int dstWidth;
        private int dstHeight;
        private int srcByteWidth;
        private int dstByteWidth;
        /// <summary>
        /// Number of source pixels covered by one destination pixel along each axis; only the
        /// shrinking path of changeSize sets it, and conv reads it.
        /// </summary>
        private double rate;
        private double dRrate;
        /// <summary>
        /// Bytes per pixel, 4 until setSrcData replaces it; row sizing, offsets and the per-pixel
        /// channel loops all use it.
        /// </summary>
        private int depth;

        public CWVSizeConverter()
        {
            this.depth = 4;
        }
        public void setSrcData(byte[] srcBuff, int sw, int sh, int depth)
        {
            this.srcImage = srcBuff;
            this.srcWidth = sw;
            this.srcHeight = sh;
            this.depth = depth;

            // The row size is computed from the depth just stored above.
            this.srcByteWidth = calcImgWidthByte(this.srcWidth);
        }

        public void setDstData(byte[] dstBuff, int dw, int dh)
        {
            this.dstImage = dstBuff;
            this.dstWidth = dw;
            this.dstHeight = dh;

            // Uses whatever depth setSrcData last stored, or the default 4 if setSrcData has not
            // been called.
            this.dstByteWidth = calcImgWidthByte(this.dstWidth);
        }

        public void changeSize()
        {
            // Casting to double keeps the fraction: 400 / 1000 gives 0.4 rather than the integer
            // 0.
            double wscale = this.dstWidth / (double)(this.srcWidth);
            if (wscale < 1)
            {
                // With 1000 source columns and 400 destination columns, rate is 2.5, so each
                // output pixel averages a 2.5 by 2.5 block of source.
                this.rate = 1 / wscale;
                this.dRrate = wscale * wscale;
                for (int y = 0; y < this.dstHeight; y++)
                {
                    for (int x = 0; x < this.dstWidth; x++)
                    {
                        conv(x, y);
                    }
                }
            }
            else
            {
                for (int y = 0; y < this.dstHeight; y++)
                {
                    for (int x = 0; x < this.dstWidth; x++)
                    {
                        conv2(x, y, wscale);
                    }
                }
            }
        }

        public byte[] GetDestImage()
        {
            // Returns the same array passed to setDstData, which changeSize has filled in place.
            return this.dstImage;
        }

        /// <summary>
        /// Area-averages the block of source pixels under one destination pixel. Whole pixels
        /// inside the block are summed with weight 1. The partly covered rows and columns just
        /// outside it are added with their covered fraction, and corners with the product of two
        /// fractions. The total is then divided by the summed weights. Example with rate 2.5 and
        /// dstX 1: the span is 2.5 to 5.0, columns 3 and 4 count fully, column 2 gets 0.5 and
        /// column 5 gets 0, so wscale ends at 2.5.
        /// </summary>
        private void conv(int dstX, int dstY)
        {
            double sxd = dstX * this.rate;
            double sxu = sxd + this.rate;

            double syd = dstY * this.rate;
            double syu = syd + this.rate;

            int ixd = (int)Math.Ceiling(sxd);
            // sxd becomes the covered fraction of the column just left of ixd, e.g. ceil(2.5) -
            // 2.5 = 0.5.
            sxd = Math.Ceiling(sxd) - sxd;

            if (ixd < 0) ixd = 0;
            if (ixd == 0) sxd = 0;
            // 右方向
            int ixu = (int)Math.Floor(sxu);
            // sxu becomes the covered fraction of column ixu, which lies just past the last whole
            // column.
            sxu -= Math.Floor(sxu);
            if (this.srcWidth <= ixu) ixu = this.srcWidth;
            if (ixu == this.srcWidth - 1) sxu = 0;

            int iyd = (int)Math.Ceiling(syd);
            syd = Math.Ceiling(syd) - syd;
            if (iyd < 0) iyd = 0;
            if (iyd == 0) syd = 0;

            int iyu = (int)Math.Floor(syu);
            syu -= Math.Floor(syu);
            if (this.srcHeight <= iyu) iyu = this.srcHeight;
            if (iyu == this.srcHeight - 1) syu = 0;


            // r, g and b collect channels at offsets 2, 1 and 0, so pixels are read in blue,
            // green, red order.
            int ipos = 0;
            int ipos2 = 0;
            int ioffset = 0;
            double r = 0;
            double g = 0;
            double b = 0;
            double wscale = 0;
            double hscale = 0;
            for (int lh = iyd; lh < iyu; lh++)
            {
                ipos = offset(0, lh, depth);
                for (int lw = ixd; lw < ixu; lw++)
                {
                    ioffset = ipos + (offset(lw, 0, depth));
                    b += this.srcImage[ioffset];
                    g += this.srcImage[ioffset + 1];
                    r += this.srcImage[ioffset + 2];

                }
                // hscale counts whole rows and wscale whole columns; the edge branches below add
                // the partial fractions to them.
                hscale++;

            }
            for (int lw = ixd; lw < ixu; lw++)
            {
                wscale++;
            }

            //	上辺
            double weit = r;
            double weig = g;
            double weib = b;
            if (iyd > 0)
            {
                ipos = offset(0, iyd - 1, depth);
                for (int lw = ixd < 0 ? 0 : ixd; lw < ixu && lw < this.srcWidth; lw++)
                {
                    ipos2 = offset(lw, 0, depth);
                    weit += syd * this.srcImage[ipos + ipos2 + 2];
                    weig += syd * this.srcImage[ipos + ipos2 + 1];
                    weib += syd * this.srcImage[ipos + ipos2 + 0];
                }
                hscale += syd;
            }
            // 	下辺
            if (iyu < this.srcHeight)
            {
                ipos = offset(0, iyu, depth);
                for (int lw = ixd < 0 ? 0 : ixd; lw < ixu && lw < this.srcWidth; lw++)
                {
                    ipos2 = offset(lw, 0, depth);
                    weit += syu * this.srcImage[ipos + ipos2 + 2];
                    weig += syu * this.srcImage[ipos + ipos2 + 1];
                    weib += syu * this.srcImage[ipos + ipos2 + 0];
                }
                hscale += syu;
            }
            //	左辺
            if (ixd > 0)
            {
                ipos = offset(ixd - 1, 0, depth);
                for (int lh = iyd < 0 ? 0 : iyd; lh < iyu && lh < this.srcHeight; lh++)
                {
                    ipos2 = offset(0, lh, depth);
                    weit += sxd * this.srcImage[ipos + ipos2 + 2];
                    weig += sxd * this.srcImage[ipos + ipos2 + 1];
                    weib += sxd * this.srcImage[ipos + ipos2 + 0];
                }
                wscale += sxd;
            }
            //	右辺
            if (ixu < this.srcWidth)
            {
                ipos = offset(ixu, 0, depth);
                for (int lh = iyd < 0 ? 0 : iyd; lh < iyu && lh < this.srcHeight; lh++)
                {
                    ipos2 = offset(0, lh, depth);
                    weit += sxu * this.srcImage[ipos + ipos2 + 2];
                    weig += sxu * this.srcImage[ipos + ipos2 + 1];
                    weib += sxu * this.srcImage[ipos + ipos2 + 0];
                }
                wscale += sxu;

            }
            //	左上
            if (ixd > 0 && iyd > 0)
            {
                ipos = offset(ixd - 1, iyd - 1, depth);
                weit += sxd * syd * this.srcImage[ipos + 2];
                weig += sxd * syd * this.srcImage[ipos + 1];
                weib += sxd * syd * this.srcImage[ipos + 0];
            }
            //	右上
            if (ixu < this.srcWidth && iyd > 0)
            {
                ipos = offset(ixu, iyd - 1, depth);
                weit += sxu * syd * this.srcImage[ipos + 2];
                weig += sxu * syd * this.srcImage[ipos + 1];
                weib += sxu * syd * this.srcImage[ipos + 0];
            }
            //	左下
            if (ixd > 0 && iyu < this.srcHeight)
            {
                ipos = offset(ixd - 1, iyu, depth);
                weit += sxd * syu * this.srcImage[ipos + 2];
                weig += sxd * syu * this.srcImage[ipos + 1];
                weib += sxd * syu * this.srcImage[ipos + 0];
            }
            //	右下
            if (ixu < this.srcWidth && iyu < this.srcHeight)
            {
                ipos = offset(ixu, iyu, depth);
                weit += sxu * syu * this.srcImage[ipos + 2];
                weig += sxu * syu * this.srcImage[ipos + 1];
                weib += sxu * syu * this.srcImage[ipos + 0];
            }



            ipos = this.dstOffset(dstX, dstY, depth);
            // Dividing by the product of covered width and height turns the weighted sum into an
            // average; with both at 2.5 the divisor is 6.25.
            double weight = 1.0 / (wscale * hscale);

            // The cast to byte truncates the average toward zero.
            this.dstImage[ipos + 2] = (byte)(weit * weight);
            this.dstImage[ipos + 1] = (byte)(weig * weight);
            this.dstImage[ipos + 0] = (byte)(weib * weight);
            // When pixels have more than three bytes, the fourth byte is written as 0.
            if (depth > 3)
            {
                this.dstImage[ipos + 3] = 0;
            }
        }

        /// <summary>
        /// Returns the byte offset of source pixel (x, y) from depth and the source row size.
        /// Callers pass y as 0 or x as 0 to get the column or row part separately and add them.
        /// </summary>
        private int offset(int x, int y, int depth)
        {
            return x * depth + y * srcByteWidth;
        }

        private int dstOffset(int x, int y, int depth)
        {
            return x * depth + y * dstByteWidth;
        }

        /// <summary>
        /// Nearest-neighbour copy for enlarging or equal sizes. The source pixel is found by
        /// dividing the destination coordinate by mul and truncating, so with mul 2, destination x
        /// 5 reads source x 2. All depth bytes are copied, including any fourth byte.
        /// </summary>
        private void conv2(int dstX, int dstY, double mul)
        {
            int dpos = this.offset((int)(dstX / mul), (int)(dstY / mul), depth);
            int spos = this.dstOffset(dstX, dstY, depth);

            for (int i = 0; i < depth; i++)
            {
                this.dstImage[spos + i] = this.srcImage[dpos + i];
            }

            return;
        }

        /// <summary>
        /// Rounds width*depth up to a multiple of depth; the product already is one, so the result
        /// is width*depth, e.g. width 3 and depth 4 give (12 + 3) / 4 * 4 = 12.
        /// </summary>
        private int calcImgWidthByte(int width)
        {
            return (width * depth + (depth - 1)) / depth * depth;
        }

    }
}
