/*
 * Integer rectangle given by its four edges, with a copy constructor. Width and Height are
 * absolute differences, so swapped edges still give a non-negative size.
 */
using System;

namespace Selnevel.AdminTool.Panorama
{
    public class WvPanoRect
    {
        public WvPanoRect()
        {
            Left = Right = Top = Bottom = 0;
        }

        public WvPanoRect(WvPanoRect src)
        {
            Left = src.Left;
            Right = src.Right;
            Top = src.Top;
            Bottom = src.Bottom;
        }

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return System.Math.Abs(Right - Left);
        }
        public int Height()
        {
            return System.Math.Abs(Bottom - Top);
        }
    }
}
