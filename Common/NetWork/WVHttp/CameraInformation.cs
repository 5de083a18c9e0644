/*
 * Holds a snapshot of camera information items as raw strings and converts the requested items to
 * int, double, Rect or string on demand. The dictionary passed in is stored as given, not copied.
 * Missing items and unparsable values come back as null, and the operator array always has one
 * null slot per name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// カメラ情報(項目名と、カメラから最後に受け取った値)
    /// </summary>
    public class CameraInformation
    {
        /// <summary>カメラ情報の取得方法(このカメラはどれにも全項目を返す)</summary>
        public enum CameraInformationType
        {
            VIDEO_PANO,
            SplitArea,
            Capped
        }

        /// <summary>項目を最後に変更した操作者(このカメラは通知しない)</summary>
        public class CameraOperator
        {
        }

        /// <summary>項目名と値</summary>
        private readonly Dictionary<string, string> values;

        /// <summary>
        /// 項目名と値から作成する
        /// </summary>
        /// <param name="values">項目名と値</param>
        internal CameraInformation(Dictionary<string, string> values)
        {
            this.values = values;
        }

        /// <summary>
        /// 項目の最後の値を、指定した型(int, double, string, Rect)に変換して返す
        /// </summary>
        /// <param name="names">項目名</param>
        /// <param name="types">型</param>
        /// <param name="operators">項目を変更した操作者(不明なら null)</param>
        /// <returns>項目ごとの値(ない項目と変換できない値は null)</returns>
        public object[] GetLastCameraInformationArray(string[] names, Type[] types, out CameraOperator[] operators)
        {
            object[] result = new object[names.Length];
            // Every slot stays null because nothing fills it; callers still get an array of
            // matching length.
            operators = new CameraOperator[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                string value;
                // A missing item leaves null in its slot, so callers test with 'is' before
                // casting.
                if (this.values.TryGetValue(names[i], out value))
                {
                    result[i] = Convert(value, types[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// 文字列を型に変換する(Rect は "左,上,幅,高さ")
        /// </summary>
        private static object Convert(string value, Type type)
        {
            int intValue;
            double doubleValue;
            if (type == typeof(int))
            {
                // Unparsable text becomes null instead of throwing, e.g. "12a".
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue) ? (object)intValue : null;
            }
            if (type == typeof(double))
            {
                return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue) ? (object)doubleValue : null;
            }
            if (type == typeof(Rect))
            {
                string[] parts = value.Split(',');
                double[] numbers = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    // Exactly four comma-separated numbers are required; e.g.
                    // "-18000,9000,36000,18000" gives Rect(-18000, 9000, 36000, 18000), while
                    // three parts or one bad number gives null.
                    if (parts.Length != 4 || !double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                    {
                        return null;
                    }
                }
                return new Rect(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            // Any other requested type gets the raw string back.
            return value;
        }
    }
}
