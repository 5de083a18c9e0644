namespace Selnevel.Common.Tools
{
    /// <summary>
    /// カメラから取得したパン・チルト値(1/100度)を一周(-180～180度)の範囲に丸める
    /// </summary>
    public static class RoundPTValue
    {
        /// <summary>
        /// パン値を -180度以上 180度未満に丸める
        /// </summary>
        /// <param name="pan">パン値</param>
        /// <returns>丸めた値</returns>
        public static int RoundPan(int pan)
        {
            return Round(pan, false);
        }

        /// <summary>
        /// チルト値を一周の範囲に丸める
        /// </summary>
        /// <param name="tilt">チルト値</param>
        /// <param name="isUpper">可動範囲が上向きに広いか(真なら 180度を含み -180度を含まない)</param>
        /// <returns>丸めた値</returns>
        public static int RoundTilt(int tilt, bool isUpper)
        {
            return Round(tilt, isUpper);
        }

        /// <summary>
        /// 値を一周の範囲に丸める
        /// </summary>
        private static int Round(int value, bool includeUpperEnd)
        {
            int rounded = ((value % 36000) + 36000) % 36000;
            if (includeUpperEnd ? rounded > 18000 : rounded >= 18000)
            {
                rounded -= 36000;
            }
            return rounded;
        }
    }
}
