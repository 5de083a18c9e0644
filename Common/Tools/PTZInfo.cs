/*
 * Holds a camera position in hundredths of a degree together with picture settings, and parses
 * them from arrays of setting strings. PresetInfo and HomeInfo derive from this class and call
 * ParsePositionAndImage at their own offset. Degree strings are converted through
 * DoubleForVBAdminTools, and empty ones become int.MinValue. Copy transfers every PTZInfo
 * property, but not properties a subclass adds, such as CameraNum.
 */
using System;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// カメラの位置(パン・チルト・ズーム)と画質の設定
    /// 位置は1/100度単位で、int.MinValue は未設定を表す
    /// </summary>
    public class PTZInfo
    {
        #region 定数・列挙型

        /// <summary>ホワイトバランスのゲインの既定値</summary>
        public const int DEFAULT_GAIN_LEVEL = 128;

        /// <summary>ピント調整(値はカメラに設定する値)</summary>
        public enum FocusMode : int
        {
            Auto = 0,
            Manual = 1,
            Infinity = 2
        }

        /// <summary>シェード補正(切とレベル1～7)</summary>
        public enum ShadeCorrectionMode : int
        {
            OFF = 0,
            LV1 = 1,
            LV2 = 2,
            LV3 = 3,
            LV4 = 4,
            LV5 = 5,
            LV6 = 6,
            LV7 = 7
        }

        /// <summary>ホワイトバランス(値はカメラに設定する値)</summary>
        public enum WhiteBalanceMode : int
        {
            Auto = 0,
            Manual = 1,
            FluorescentDayLight = 2,
            FluorescentLight = 3,
            FluorescentWarmLight = 4,
            Mercury = 5,
            Sodium = 6,
            Halogen = 7
        }

        #endregion

        #region プロパティ

        /// <summary>パン(1/100度)</summary>
        public int Pan { get; set; }

        /// <summary>チルト(1/100度)</summary>
        public int Tilt { get; set; }

        /// <summary>ズーム(1/100度)</summary>
        public int Zoom { get; set; }

        /// <summary>ビューアで使用するか</summary>
        public bool IsApply { get; set; }

        /// <summary>名称</summary>
        public string PresetName { get; set; }

        /// <summary>名称(多言語)</summary>
        public string PresetNameML { get; set; }

        /// <summary>明るさ(逆光補正)</summary>
        public int Brightness { get; set; }

        /// <summary>ピント調整</summary>
        public FocusMode Focus { get; set; }

        /// <summary>ピント位置</summary>
        public int FocusValue { get; set; }

        /// <summary>シェード補正</summary>
        public ShadeCorrectionMode ShadeCorrection { get; set; }

        /// <summary>ホワイトバランス</summary>
        public WhiteBalanceMode WhiteBalance { get; set; }

        /// <summary>ホワイトバランスのRゲイン</summary>
        public int WhiteBalanceRGain { get; set; }

        /// <summary>ホワイトバランスのBゲイン</summary>
        public int WhiteBalanceBGain { get; set; }

        #endregion

        /// <summary>
        /// 位置のない既定の設定を作成する
        /// </summary>
        public PTZInfo()
        {
            // Position uses the int.MinValue sentinel, while Brightness, FocusValue and IsApply
            // keep their default of 0/false.
            this.Pan = int.MinValue;
            this.Tilt = int.MinValue;
            this.Zoom = int.MinValue;
            this.PresetName = string.Empty;
            this.PresetNameML = string.Empty;
            this.Focus = FocusMode.Auto;
            this.ShadeCorrection = ShadeCorrectionMode.OFF;
            this.WhiteBalance = WhiteBalanceMode.Auto;
            // Both gains start at 128, the same fallback that ParsePositionAndImage uses for empty
            // gain strings.
            this.WhiteBalanceRGain = DEFAULT_GAIN_LEVEL;
            this.WhiteBalanceBGain = DEFAULT_GAIN_LEVEL;
        }

        /// <summary>
        /// 別の設定の値をすべて写す(null は既定の設定として扱う)
        /// </summary>
        /// <param name="info">写す元</param>
        public void Copy(PTZInfo info)
        {
            // A null source is replaced by a fresh instance, so this object receives the
            // constructor defaults, including the position sentinels.
            info = info ?? new PTZInfo();
            this.Pan = info.Pan;
            this.Tilt = info.Tilt;
            this.Zoom = info.Zoom;
            this.IsApply = info.IsApply;
            // Strings are immutable, so sharing the references is enough.
            this.PresetName = info.PresetName;
            this.PresetNameML = info.PresetNameML;
            this.Brightness = info.Brightness;
            this.Focus = info.Focus;
            this.FocusValue = info.FocusValue;
            this.ShadeCorrection = info.ShadeCorrection;
            this.WhiteBalance = info.WhiteBalance;
            this.WhiteBalanceRGain = info.WhiteBalanceRGain;
            this.WhiteBalanceBGain = info.WhiteBalanceBGain;
        }

        #region 解析

        /// <summary>
        /// 度単位の文字列を1/100度に変換する(空は int.MinValue)
        /// </summary>
        /// <param name="value">度単位の文字列</param>
        /// <returns>1/100度</returns>
        internal static int ParseDegree(string value)
        {
            // Null or empty input yields the sentinel instead of an exception. Any other malformed
            // text still throws from DoubleForVBAdminTools.Parse.
            if (string.IsNullOrEmpty(value))
            {
                return int.MinValue;
            }
            // Degrees are scaled to hundredths, so "-30.5" becomes -3050. Math.Round without a
            // mode rounds exact halves to even.
            return (int)Math.Round(DoubleForVBAdminTools.Parse(value) * 100);
        }

        /// <summary>
        /// 整数の文字列を解析する(空は0)
        /// </summary>
        /// <param name="value">文字列</param>
        /// <returns>値</returns>
        protected static int ParseInt(string value)
        {
            // Empty gives 0. Non-empty text must be an integer, or int.Parse throws.
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
        }

        /// <summary>
        /// パン・チルト・ズーム・明るさと、あれば続く画質の設定を読み込む
        /// </summary>
        /// <param name="values">値の配列</param>
        /// <param name="index">パンの位置</param>
        protected void ParsePositionAndImage(string[] values, int index)
        {
            // index points at the pan value. The four values from index to index+3 are required,
            // so a shorter array throws IndexOutOfRangeException.
            this.Pan = ParseDegree(values[index]);
            this.Tilt = ParseDegree(values[index + 1]);
            this.Zoom = ParseDegree(values[index + 2]);
            this.Brightness = ParseInt(values[index + 3]);
            // The picture settings are read only if all six follow the brightness. Otherwise,
            // focus, shade correction and white balance keep their constructor defaults. For
            // PresetInfo (index 4), this means 8 values stop here and 14 values are read in full.
            // For HomeInfo (index 0), the counts are 4 and 10.
            if (values.Length < index + 10)
            {
                return;
            }
            // Enum casts do not validate, so an integer outside the defined members is stored as
            // is.
            this.Focus = (FocusMode)ParseInt(values[index + 4]);
            this.FocusValue = ParseInt(values[index + 5]);
            this.ShadeCorrection = (ShadeCorrectionMode)ParseInt(values[index + 6]);
            this.WhiteBalance = (WhiteBalanceMode)ParseInt(values[index + 7]);
            // An empty gain falls back to 128 here instead of ParseInt's 0.
            this.WhiteBalanceRGain = string.IsNullOrEmpty(values[index + 8]) ? DEFAULT_GAIN_LEVEL : int.Parse(values[index + 8]);
            this.WhiteBalanceBGain = string.IsNullOrEmpty(values[index + 9]) ? DEFAULT_GAIN_LEVEL : int.Parse(values[index + 9]);
        }

        #endregion
    }
}
