/*
 * Saves and loads the viewer's display size through a registry-backed helper. It also derives the
 * size to request from the camera: the width is the display width, and the height follows the
 * series' aspect ratio.
 */
using System.Windows;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 映像の表示サイズと受信サイズ
    /// </summary>
    public static class ImageSizeForVBAdminTools
    {
        /// <summary>カメラの映像シリーズ(同じシリーズを表す名前は同じ値: SXGA は 4:3)</summary>
        public enum VideoSeriesType
        {
            V1,
            VGA,
            SXGA,
            /// <summary>
            /// These names share SXGA's value, so the SXGA comparison in GetRecvImageSize also
            /// matches NquadSeries and VBX55.
            /// </summary>
            NquadSeries = SXGA,
            VBX55 = SXGA,
            Other
        }

        /// <summary>保存した表示サイズ</summary>
        public static Size GetDisplayImageSize()
        {
            return DisplayStatusForVBAdminToolsOnRegistry.GetDisplayImageSize();
        }

        /// <summary>表示サイズを保存する</summary>
        public static void SetDisplayImageSize(Size size)
        {
            DisplayStatusForVBAdminToolsOnRegistry.SetDisplayImageSize(size);
        }

        /// <summary>
        /// 表示サイズに合う受信サイズ(SXGA は 4:3、他は 16:9 で、幅は表示サイズと同じ)
        /// </summary>
        public static Size GetRecvImageSize(Size displaySize, VideoSeriesType series)
        {
            // Every series other than SXGA, including V1, VGA and Other, gets 16:9. Size holds
            // doubles, so a width of 640 gives 480 for SXGA or 360 otherwise, and a width of 650
            // gives the fractional height 365.625.
            return new Size(displaySize.Width, series == VideoSeriesType.SXGA ? displaySize.Width * 3 / 4 : displaySize.Width * 9 / 16);
        }
    }
}
