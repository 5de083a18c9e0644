/*
 * Grows a bitmap vertically so it covers a taller target area, filling the added rows with either
 * black or mirrored copies of the image edge.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Selnevel.AdminTool.Panorama
{
    public class WvImgCnv
    {
        /// <summary>
        /// The margins are the distances between the two areas' top and bottom edges, converted to
        /// pixels using area_img's width per bitmap pixel. On return, bmpbuff refers to a new,
        /// taller bitmap, and img_top and img_bottom hold the number of rows added above and below.
        /// Example: an area width of 2000 over 1000 pixels gives rate 2, so a top margin of 101
        /// becomes (int)(50.5 + 0.5) = 51 rows.
        /// </summary>
        public static PanoramaTake.PanoramaTakeError ExpandBitmap(WvPanoRect area_img, WvPanoRect area_imgex, ref WriteableBitmap bmpbuff, PanoramaTake.ExpConvMode mode, ref int img_top, ref int img_bottom)
        {
            int topmargin = area_imgex.Top - area_img.Top;
            int bottommargin = area_img.Bottom - area_imgex.Bottom;

            double rate = (area_img.Right - area_img.Left) / (double)(bmpbuff.PixelWidth);

 
            img_top = (int)(topmargin / rate + 0.5);
            img_bottom = (int)(bottommargin/ rate + 0.5);

            int byteParPixel = bmpbuff.Format.BitsPerPixel / 8;
            int newheight = (bmpbuff.PixelHeight + img_top + img_bottom);
            byte[] pixels = new byte[bmpbuff.PixelWidth * newheight * byteParPixel];
            // The original pixels start at row img_top, leaving the top rows free. Rows are packed
            // with a stride of PixelWidth*byteParPixel.
            bmpbuff.CopyPixels(pixels, (bmpbuff.PixelWidth * byteParPixel), img_top * bmpbuff.PixelWidth * byteParPixel);

            // 上下かかれたイメージの反転処理
            int ipos;
            int ipos_1;
            int ipos_2;
            ipos = 0;
            ipos_1 = 0;
            // Row k of the top band takes row 2*img_top-1-k, mirroring about the top edge, and
            // each copied row is reversed left to right.
            ipos_2 = (img_top * 2 - 1) * bmpbuff.PixelWidth * byteParPixel;
            while (ipos < img_top)
            {
                if (mode == PanoramaTake.ExpConvMode.TopBlack || mode == PanoramaTake.ExpConvMode.BothBlack)
                {
                    Array.Clear(pixels, ipos_1, (bmpbuff.PixelWidth * byteParPixel));
                }
                else
                {
                    for (int i = 0; i < bmpbuff.PixelWidth; i++)
                    {
                        Buffer.BlockCopy(pixels, ipos_2 + (((bmpbuff.PixelWidth - i) - 1) * byteParPixel), pixels, ipos_1 + (i * byteParPixel), byteParPixel);
                    }
                }
                ipos++;
                ipos_1 += (bmpbuff.PixelWidth * byteParPixel);
                ipos_2 -= (bmpbuff.PixelWidth * byteParPixel);
            }

            ipos += bmpbuff.PixelHeight;
            // Row newheight-1-k takes row img_top+PixelHeight-img_bottom+k, mirroring about the
            // bottom edge with the same left-right reversal.
            ipos_2 = (img_top + bmpbuff.PixelHeight - img_bottom) * bmpbuff.PixelWidth * byteParPixel;
            ipos_1 = ((newheight - 1) * bmpbuff.PixelWidth * byteParPixel);
            while (ipos < newheight)
            {
                if (mode == PanoramaTake.ExpConvMode.BottomBlack || mode == PanoramaTake.ExpConvMode.BothBlack)
                {
                    Array.Clear(pixels, ipos_1, bmpbuff.PixelWidth * byteParPixel);
                }
                else
                {
                    for (int i = 0; i < bmpbuff.PixelWidth; i++)
                    {
                        Buffer.BlockCopy(pixels, ipos_2 + (((bmpbuff.PixelWidth - i) - 1) * byteParPixel), pixels, ipos_1 + (i * byteParPixel), byteParPixel);
                    }
                }
                ipos++;
                ipos_1 -= (bmpbuff.PixelWidth * byteParPixel);
                ipos_2 += (bmpbuff.PixelWidth * byteParPixel);
            }
            // The new bitmap keeps the source's DPI, pixel format and palette.
            WriteableBitmap newbmp = new WriteableBitmap(bmpbuff.PixelWidth, newheight, bmpbuff.DpiX, bmpbuff.DpiY, bmpbuff.Format, bmpbuff.Palette);
            Int32Rect rect = new Int32Rect(0, 0, bmpbuff.PixelWidth, newheight);
            newbmp.WritePixels(rect, pixels, (bmpbuff.PixelWidth * byteParPixel), 0);

            // 大きさが変わったので、buff変数も置き換える
            bmpbuff = newbmp;
 
            return PanoramaTake.PanoramaTakeError.Noerror;
        }

    }
}
