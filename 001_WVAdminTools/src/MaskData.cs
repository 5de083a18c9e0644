/*
 * Holds one mask region: a display color, pan, tilt and zoom values, and a Left/Top/Width/Height
 * rectangle. SetColorFromID turns a numeric color id into Color using the byte tables at the end
 * of the class. Clone gives callers a separate copy to edit.
 */
using System;

using Selnevel.AdminTool.Panorama.Properties;
using System.Windows.Media;

namespace Selnevel.AdminTool.Panorama
{
    public class MaskData : ICloneable
    {
        public Color Color {get;set;}
        /// <summary>
        /// Ids 0 through 7 pick black, blue, cyan, green, yellow, red, magenta and white, in that
        /// order. Id 8 and any other value, negative ones included, fall through to gray.
        /// </summary>
        public void SetColorFromID(int id)
        {
            switch (id)
            {
                case 0:
                    Color = Color.FromRgb(MASK_COLOR_BLACK[0], MASK_COLOR_BLACK[1], MASK_COLOR_BLACK[2]);
                    break;
                case 1:
                    Color = Color.FromRgb(MASK_COLOR_BLUE[0], MASK_COLOR_BLUE[1], MASK_COLOR_BLUE[2]);
                    break;
                case 2:
                    Color = Color.FromRgb(MASK_COLOR_CYAN[0], MASK_COLOR_CYAN[1], MASK_COLOR_CYAN[2]);
                    break;
                case 3:
                    Color = Color.FromRgb(MASK_COLOR_GREEN[0], MASK_COLOR_GREEN[1], MASK_COLOR_GREEN[2]);
                    break;
                case 4:
                    Color = Color.FromRgb(MASK_COLOR_YELLOW[0], MASK_COLOR_YELLOW[1], MASK_COLOR_YELLOW[2]);
                    break;
                case 5:
                    Color = Color.FromRgb(MASK_COLOR_RED[0], MASK_COLOR_RED[1], MASK_COLOR_RED[2]);
                    break;
                case 6:
                    Color = Color.FromRgb(MASK_COLOR_MAGENTA[0], MASK_COLOR_MAGENTA[1], MASK_COLOR_MAGENTA[2]);
                    break;
                case 7:
                    Color = Color.FromRgb(MASK_COLOR_WHITE[0], MASK_COLOR_WHITE[1], MASK_COLOR_WHITE[2]);
                    break;
                case 8:
                default:
                    Color = Color.FromRgb(MASK_COLOR_GRAY[0], MASK_COLOR_GRAY[1], MASK_COLOR_GRAY[2]);
                    break;
            }
        }
        public long Pan { get; set; }
        public long Tilt { get; set; }
        public long Zoom { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Defaults are black, pan and tilt 0, zoom 5580, and a 480 by 270 rectangle at the origin.
        /// </summary>
        public MaskData()
        {
            this.Color = Color.FromRgb(0, 0, 0);
            this.Pan = 0;
            this.Tilt = 0;
            this.Zoom = 5580;
            this.Left = 0;
            this.Top = 0;
            this.Width = 480;
            this.Height = 270;
        }

        /// <summary>
        /// MemberwiseClone copies the value members, including the Color struct, but the color
        /// table arrays are shared by reference between the original and the clone.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        /// <summary>
        /// Each table holds red, green and blue bytes in the order Color.FromRgb takes them.
        /// </summary>
        public readonly byte[] MASK_COLOR_BLACK = { 0, 0, 0 };       //!<　黒
        public readonly byte[] MASK_COLOR_BLUE = { 0, 0, 255 };      //!<　青
        public readonly byte[] MASK_COLOR_CYAN = { 0, 255, 255 };    //!<　水色
        public readonly byte[] MASK_COLOR_GREEN = { 0, 255, 0 };     //!<　緑
        public readonly byte[] MASK_COLOR_YELLOW = { 255, 255, 0 };  //!<　黄
        public readonly byte[] MASK_COLOR_RED = { 255, 0, 0 };       //!<　赤
        public readonly byte[] MASK_COLOR_MAGENTA = { 255, 0, 255 }; //!<　桃
        public readonly byte[] MASK_COLOR_WHITE = { 255, 255, 255 }; //!<　白
        public readonly byte[] MASK_COLOR_GRAY = { 97, 97, 97 };     //!<　灰色
    }
}
