/*
 * Parses a preset. The first four strings are the apply flag, the two names and the camera number.
 * From index 4 on, the array follows PTZInfo's shared position and picture layout.
 */
namespace Selnevel.Common.Tools
{
    /// <summary>
    /// プリセットの設定(ea00～ea15)
    /// </summary>
    public class PresetInfo : PTZInfo
    {
        /// <summary>カメラ番号(ea03)</summary>
        public int CameraNum { get; set; }

        /// <summary>
        /// 設定値を解析する
        /// ea00～ea07 の8値、または ea00～ea07,ea09,ea10,ea12～ea15 の14値を受け付ける
        /// </summary>
        /// <param name="values">設定値</param>
        /// <returns>プリセットの設定</returns>
        public static PresetInfo Parse(string[] values)
        {
            PresetInfo info = new PresetInfo();
            // Only the exact string "1" enables the preset. Any other value, including empty,
            // leaves it off.
            info.IsApply = values[0] == "1";
            info.PresetName = values[1];
            info.PresetNameML = values[2];
            info.CameraNum = ParseInt(values[3]);
            info.ParsePositionAndImage(values, 4);
            return info;
        }
    }
}
