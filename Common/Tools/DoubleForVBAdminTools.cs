/*
 * Converts between doubles and camera setting strings whose decimal point is always '.', whatever
 * the current culture is. Formatting rounds to two decimals, away from zero, and can either pad or
 * drop the trailing zeros. Parsing accepts the invariant float syntax. Parse throws on bad input,
 * while TryParse reports the failure and leaves the caller's value alone.
 */
using System;
using System.Globalization;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// 度単位の数値と、カメラの設定値の文字列(小数点は '.')との変換
    /// </summary>
    public static class DoubleForVBAdminTools
    {
        /// <summary>
        /// 小数第2位までの文字列にする
        /// </summary>
        /// <param name="value">数値</param>
        /// <param name="isFixedPoint">真なら小数部を必ず2桁にする</param>
        /// <returns>文字列</returns>
        public static string ConvertString(double value, bool isFixedPoint)
        {
            // The value is rounded before formatting, so a midpoint goes away from zero. For
            // example, 2.125 becomes "2.13", and 3 becomes "3.00" with isFixedPoint or "3" without
            // it.
            return Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString(isFixedPoint ? "0.00" : "0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 小数第2位までの文字列にする(末尾の0は付けない)
        /// </summary>
        /// <param name="value">数値</param>
        /// <returns>文字列</returns>
        public static string ConvertString(double value)
        {
            return ConvertString(value, false);
        }

        /// <summary>
        /// 文字列を数値にする(不正な文字列は例外)
        /// </summary>
        /// <param name="value">文字列</param>
        /// <returns>数値</returns>
        public static double Parse(string value)
        {
            // NumberStyles.Float allows a sign, surrounding whitespace and an exponent, but not
            // thousands separators, so "1,5" fails here.
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 文字列を数値にする(不正な文字列なら値を変えずに偽を返す)
        /// </summary>
        /// <param name="value">文字列</param>
        /// <param name="result">数値</param>
        /// <returns>変換できたか</returns>
        public static bool TryParse(string value, ref double result)
        {
            double parsed;
            // The out local stops a failed parse from overwriting the caller's ref value, which
            // keeps its previous content on false.
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                return false;
            }
            result = parsed;
            return true;
        }
    }
}
