/*
 * Collects the settings for one camera control request and turns them into the name/value array
 * that CameraRequest.Send puts into the query string. Unset values map to null, which Send omits,
 * so only the items that were set reach the camera. Each enum's underlying number doubles as an
 * index into a fixed list of camera spellings in ToParameters, which is why aliases share a value
 * and why the numbering matters.
 */
using System.Collections.Generic;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// カメラ制御の内容
    /// 作成したままの値は何も変更しない(列挙型は null、数値は int.MinValue、位置は null)。
    /// 列挙型の名前のうち、同じ設定を表すものは同じ値。
    /// </summary>
    public class ControlCameraParameter
    {
        #region 列挙型

        /// <summary>露出(小文字の名前はカメラの値と同じ綴り、keep は現在の露出に固定)</summary>
        public enum ExposureMode
        {
            /// <summary>
            /// These numbers index the texts that ToParameters passes to Text: Auto and auto (0)
            /// give "auto", keep (4) gives "keep". Renumbering changes what is sent.
            /// </summary>
            Auto = 0,
            auto = Auto,
            FlickerFree = 1,
            flickerfree = FlickerFree,
            TV = 2,
            tv = TV,
            Manual = 3,
            manual = Manual,
            keep = 4
        }

        /// <summary>ホワイトバランス(current は現在の値に固定)</summary>
        public enum WhiteBalanceMode
        {
            Auto = 0,
            auto = Auto,
            Manual = 1,
            FluorescentLight = 2,
            Fluorescent_L = FluorescentLight,
            FluorescentDayLight = 3,
            Fluorescent_H = FluorescentDayLight,
            FluorescentWarmLight = 4,
            Fluorescent_W = FluorescentWarmLight,
            Sodium = 5,
            Halogen = 6,
            Mercury = 7,
            /// <summary>
            /// current is 8 and matches the ninth text, "current", in the ToParameters list.
            /// </summary>
            current = 8
        }

        /// <summary>ピント(fix は現在の位置に固定)</summary>
        public enum FocusMode
        {
            Auto = 0,
            AutoFocus = Auto,
            auto = Auto,
            Infinity = 1,
            InfinityFocus = Infinity,
            Manual = 2,
            ManualFocus = Manual,
            fix = 3
        }

        /// <summary>入・切(off は名前をカメラの値と比べるため独自の値を持つ)</summary>
        public enum OnOff
        {
            /// <summary>
            /// Off (0) and off (2) both map to the text "off" in ToParameters, so either name sends
            /// the same value.
            /// </summary>
            Off = 0,
            On = 1,
            on = On,
            off = 2
        }

        #endregion

        #region プロパティ

        /// <summary>露出</summary>
        public ExposureMode? Exposure { get; set; }

        /// <summary>マニュアル露出のシャッター</summary>
        public int MESS { get; set; }

        /// <summary>マニュアル露出の絞り</summary>
        public int MEIris { get; set; }

        /// <summary>マニュアル露出のゲイン</summary>
        public int MEGain { get; set; }

        /// <summary>明るさ</summary>
        public int AEBrightness { get; set; }

        /// <summary>ホワイトバランス</summary>
        public WhiteBalanceMode? WhiteBlance { get; set; }

        /// <summary>ホワイトバランスのRゲイン</summary>
        public int WhiteBlanceRGain { get; set; }

        /// <summary>ホワイトバランスのBゲイン</summary>
        public int WhiteBlanceBGain { get; set; }

        /// <summary>ピント</summary>
        public FocusMode? Focus { get; set; }

        /// <summary>ピント位置</summary>
        public int FocusValue { get; set; }

        /// <summary>シェード補正</summary>
        public OnOff? Shade { get; set; }

        /// <summary>シェード補正のレベル</summary>
        public int ShadeParam { get; set; }

        /// <summary>パン(1/100度)</summary>
        public string Pan { get; set; }

        /// <summary>チルト(1/100度)</summary>
        public string Tilt { get; set; }

        /// <summary>ズーム(1/100度)</summary>
        public string Zoom { get; set; }

        #endregion

        /// <summary>
        /// 何も変更しない制御を作成する
        /// </summary>
        public ControlCameraParameter()
        {
            // int.MinValue marks a number as unset, and Number turns it into null so the item is
            // not sent; int.MinValue itself therefore can never be sent.
            this.MESS = int.MinValue;
            this.MEIris = int.MinValue;
            this.MEGain = int.MinValue;
            this.AEBrightness = int.MinValue;
            this.WhiteBlanceRGain = int.MinValue;
            this.WhiteBlanceBGain = int.MinValue;
            this.FocusValue = int.MinValue;
            this.ShadeParam = int.MinValue;
        }

        /// <summary>
        /// カメラに送る項目名と値の並び(変更しない項目は値が null)
        /// </summary>
        /// <returns>名前と値を交互に並べた配列</returns>
        internal string[] ToParameters()
        {
            // Items alternate name and value as Send expects; nulls are kept here and dropped by
            // Send. wb.value is sent only when both gains are set, joined as "R-B", e.g. 200 and
            // 180 give "200-180".
            List<string> parameters = new List<string>
            {
                "pan", this.Pan,
                "tilt", this.Tilt,
                "zoom", this.Zoom,
                "exp", this.Exposure.HasValue ? Text(this.Exposure.Value, "auto", "flickerfree", "tv", "manual", "keep") : null,
                "me.shutter", Number(this.MESS),
                "me.iris", Number(this.MEIris),
                "me.gain", Number(this.MEGain),
                "ae.brightness", Number(this.AEBrightness),
                "wb", this.WhiteBlance.HasValue ? Text(this.WhiteBlance.Value, "auto", "manual", "fluorescent_l", "fluorescent_h", "fluorescent_w", "sodium", "halogen", "mercury", "current") : null,
                "wb.value", this.WhiteBlanceRGain == int.MinValue || this.WhiteBlanceBGain == int.MinValue ? null : this.WhiteBlanceRGain + "-" + this.WhiteBlanceBGain,
                "focus", this.Focus.HasValue ? Text(this.Focus.Value, "auto", "infinity", "manual", "fix") : null,
                "focus.value", Number(this.FocusValue),
                "shade", this.Shade.HasValue ? Text(this.Shade.Value, "off", "on", "off") : null,
                "shade.param", Number(this.ShadeParam)
            };
            return parameters.ToArray();
        }

        /// <summary>
        /// 列挙値をカメラの値にする(定義外の値は null)
        /// </summary>
        private static string Text(object value, params string[] texts)
        {
            // Converting the boxed enum yields its underlying number, e.g. FocusMode.fix is 3 and
            // gives "fix"; a number outside the list, such as a cast 9, gives null and the item is
            // not sent.
            int index = System.Convert.ToInt32(value);
            return index >= 0 && index < texts.Length ? texts[index] : null;
        }

        /// <summary>
        /// 数値をカメラの値にする(int.MinValue は null)
        /// </summary>
        private static string Number(int value)
        {
            return value == int.MinValue ? null : value.ToString();
        }
    }
}
