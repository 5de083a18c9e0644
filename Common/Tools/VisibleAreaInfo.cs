/*
 * Holds the visible-area limit in hundredths of a degree: tilt top and bottom, pan left and right,
 * and the tele and wide zoom angles. Parse reads seven strings in a fixed order and converts each
 * edge with PTZInfo.ParseDegree, so empty strings become int.MinValue. MovableAreaInfo.VisibleArea
 * also builds instances from the movable limits.
 */
namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 見える範囲制限の設定(db20～db26)
    /// 端は1/100度単位で、int.MinValue は未設定を表す(上端 &gt; 下端、左端 &lt; 右端)
    /// </summary>
    public class VisibleAreaInfo
    {
        #region プロパティ

        /// <summary>制限を適用するか</summary>
        public bool IsApply { get; set; }

        /// <summary>上端(チルト)</summary>
        public int Top { get; set; }

        /// <summary>下端(チルト)</summary>
        public int Bottom { get; set; }

        /// <summary>左端(パン)</summary>
        public int Left { get; set; }

        /// <summary>右端(パン)</summary>
        public int Right { get; set; }

        /// <summary>望遠端(最小の画角)</summary>
        public int Tele { get; set; }

        /// <summary>広角端(最大の画角)</summary>
        public int Wide { get; set; }

        /// <summary>幅(右端 - 左端)</summary>
        public int Width
        {
            // Width is derived from the edges, so Left -17000 and Right 17000 give 34000.
            get { return this.Right - this.Left; }
        }

        /// <summary>高さ(上端 - 下端)</summary>
        public int Height
        {
            // Top lies above Bottom, so Top 9000 and Bottom -3000 give a positive 12000.
            get { return this.Top - this.Bottom; }
        }

        #endregion

        /// <summary>
        /// 未設定の範囲を作成する
        /// </summary>
        public VisibleAreaInfo()
        {
            // Every edge starts at the sentinel, and IsApply stays false until it is parsed or
            // set.
            this.Top = int.MinValue;
            this.Bottom = int.MinValue;
            this.Left = int.MinValue;
            this.Right = int.MinValue;
            this.Tele = int.MinValue;
            this.Wide = int.MinValue;
        }

        /// <summary>
        /// 設定値(適用, 上, 下, 左, 右, 望遠, 広角)を解析する
        /// </summary>
        /// <param name="values">設定値</param>
        /// <returns>見える範囲制限の設定</returns>
        public static VisibleAreaInfo Parse(string[] values)
        {
            VisibleAreaInfo info = new VisibleAreaInfo();
            // Only "1" turns the limit on. An array shorter than seven values throws
            // IndexOutOfRangeException when it is indexed.
            info.IsApply = values[0] == "1";
            info.Top = PTZInfo.ParseDegree(values[1]);
            info.Bottom = PTZInfo.ParseDegree(values[2]);
            info.Left = PTZInfo.ParseDegree(values[3]);
            info.Right = PTZInfo.ParseDegree(values[4]);
            info.Tele = PTZInfo.ParseDegree(values[5]);
            info.Wide = PTZInfo.ParseDegree(values[6]);
            return info;
        }
    }
}
