/*
 * Holds the camera's pan, tilt and zoom limits in hundredths of a degree, with int.MinValue
 * meaning "not yet received". IsFill and IsEmpty test all six limits against that sentinel.
 * VisibleArea widens the pan and tilt limits by half of the widest view angle. The result gives
 * the outer edges the picture can reach.
 */
namespace Selnevel.Common.Tools
{
    /// <summary>
    /// カメラの可動範囲(1/100度単位、int.MinValue は未取得)
    /// </summary>
    public class MovableAreaInfo
    {
        #region プロパティ

        /// <summary>パンの最小値</summary>
        public int PanMin { get; set; }

        /// <summary>パンの最大値</summary>
        public int PanMax { get; set; }

        /// <summary>チルトの最小値</summary>
        public int TiltMin { get; set; }

        /// <summary>チルトの最大値</summary>
        public int TiltMax { get; set; }

        /// <summary>ズームの最小値(望遠端の画角)</summary>
        public int ZoomMin { get; set; }

        /// <summary>ズームの最大値(広角端の画角)</summary>
        public int ZoomMax { get; set; }

        /// <summary>映像が16:9か(偽は4:3)</summary>
        public bool IsHD { get; set; }

        /// <summary>すべての値を取得したか</summary>
        public bool IsFill
        {
            get
            {
                // If only some of the limits are set, IsFill and IsEmpty are both false.
                return this.PanMin != int.MinValue && this.PanMax != int.MinValue
                    && this.TiltMin != int.MinValue && this.TiltMax != int.MinValue
                    && this.ZoomMin != int.MinValue && this.ZoomMax != int.MinValue;
            }
        }

        /// <summary>どの値も取得していないか</summary>
        public bool IsEmpty
        {
            get
            {
                return this.PanMin == int.MinValue && this.PanMax == int.MinValue
                    && this.TiltMin == int.MinValue && this.TiltMax == int.MinValue
                    && this.ZoomMin == int.MinValue && this.ZoomMax == int.MinValue;
            }
        }

        /// <summary>
        /// 見ることのできる範囲: 可動範囲の端に広角端の画角の半分を加えた範囲
        /// </summary>
        public VisibleAreaInfo VisibleArea
        {
            get
            {
                // Half of the wide-end angle is added on each side, because the picture extends
                // that far beyond the pan limit when the camera stops there.
                int halfWidth = this.ZoomMax / 2;
                // The vertical angle is derived from the horizontal one using the aspect ratio.
                // For example, ZoomMax 6000 with IsHD gives 6000 * 0.5625 = 3375, and the integer
                // /2 gives 1687, while the horizontal half is 3000.
                int halfHeight = (int)(this.ZoomMax * (this.IsHD ? 9.0 / 16.0 : 3.0 / 4.0)) / 2;
                // Top comes from TiltMax and Bottom from TiltMin, which keeps VisibleAreaInfo's
                // Top > Bottom order. IsApply is left at false.
                return new VisibleAreaInfo
                {
                    Left = this.PanMin - halfWidth,
                    Right = this.PanMax + halfWidth,
                    Top = this.TiltMax + halfHeight,
                    Bottom = this.TiltMin - halfHeight,
                    Tele = this.ZoomMin,
                    Wide = this.ZoomMax
                };
            }
        }

        #endregion

        /// <summary>
        /// 未取得の可動範囲を作成する
        /// </summary>
        public MovableAreaInfo()
        {
            // All six limits start at the sentinel, so a new instance reports IsEmpty. IsHD
            // defaults to false, which means 4:3.
            this.PanMin = int.MinValue;
            this.PanMax = int.MinValue;
            this.TiltMin = int.MinValue;
            this.TiltMax = int.MinValue;
            this.ZoomMin = int.MinValue;
            this.ZoomMax = int.MinValue;
        }
    }
}
