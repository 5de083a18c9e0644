namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ホームポジションの設定(db11～db14, db27, db28, db60～db63)
    /// </summary>
    public class HomeInfo : PTZInfo
    {
        /// <summary>
        /// 設定値を解析する(db11～db14 の4値、または画質の設定を含む10値)
        /// </summary>
        /// <param name="values">設定値</param>
        /// <returns>ホームポジションの設定</returns>
        public static HomeInfo Parse(string[] values)
        {
            HomeInfo info = new HomeInfo();
            info.ParsePositionAndImage(values, 0);
            return info;
        }
    }
}
