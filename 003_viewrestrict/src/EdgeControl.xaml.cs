/*
 * Edits one edge of the view restriction in a text box, keeping it as an integer that the text
 * shows divided by 100, and compares it with the value last read from the camera. Two callbacks
 * feed it: CameraInformationCompleted reads the current position, the zoom and their limits, and
 * AdminGetSetCompleted reads the stored edge value for the parameter matching EdgeType. Each
 * callback raises a private event on the dispatcher. Handlers chained in the constructor store the
 * camera limits before the allowed range and its label are worked out, and store the edge value
 * before it is shown. The Take In button turns the current position plus a zoom-based offset into
 * an edge value, clamped to that range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using VideoSeriesType = Selnevel.Common.Tools.ImageSizeForVBAdminTools.VideoSeriesType;

namespace Selnevel.AdminTool.ViewRestrict
{
    /// <summary>
    /// EdgeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EdgeControl : UserControl
    {

        #region プロパティ

        /// <summary>
        /// 端処理の種類の列挙子
        /// </summary>
        public enum EdgeTypeEnum
        {
            /// <summary>
            /// The order matters: AdminGetSetCompleted indexes ADMIN_PARAMETERS with (int)EdgeType,
            /// so Top through Wide map to its six entries in turn.
            /// </summary>
            Top,
            Bottom,
            Left,
            Right,
            Tele,
            Wide,
        }


        /// <summary>
        ///エッジ種別
        /// </summary>
        public EdgeTypeEnum EdgeType { set; get; }

        /// <summary>
        /// ラベル表示
        /// </summary>
        public string Label
        {
            set
            {
                this.SetValue(LabelProperty, value);
            }
            get
            {
                return (string)GetValue(LabelProperty);
            }
        }

        /// <summary>
        /// 依存関係プロパティ登録
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(EdgeControl), new PropertyMetadata(OnLabelChanged));

        /// <summary>
        /// 変更するラベルを処理
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EdgeControl control = d as EdgeControl;
            if (control != null)
            {
                string format = (string)control.FindResource("Other_LabelFormat");

                // The format comes from the Other_LabelFormat resource, with the new label as its
                // only argument.
                control.Control_Label_Name.Content = string.Format(format, e.NewValue);
            }
        }


        /// <summary>
        /// 端処理範囲（最小）
        /// </summary>
        public int Minimum
        {
            get
            {
                return this.minimum;
            }
        }
        /// <summary>
        /// 端処理範囲（最大）
        /// </summary>
        public int Maximum
        {
            get
            {
                return this.maximum;
            }
        }

        /// <summary>
        /// 端処理の値（テキストボックスから変換した値）
        /// </summary>
        public int Value
        {
            get
            {
                // int.MinValue stands for "no number" throughout this control. Empty or
                // unparseable text gives it, and it is returned without clamping.
                int valueInt = int.MinValue;    // 入力値
                GetIntValueFromTextBox(out valueInt);
                if (valueInt != int.MinValue)
                {
                    // A value outside the range is reported as the nearest end of the allowed
                    // range, while the text box keeps what was typed.
                    valueInt = GetNearlyValueInRenge(valueInt);
                }
                return valueInt;
            }
            set
            {
                int valInt = value;    // 設定値
                if (valInt != int.MinValue)
                {
                    // The value is clamped before it is written, so setting 20000 when the range
                    // ends at 18000 shows 18000. int.MinValue clears the box instead.
                    valInt = GetNearlyValueInRenge(valInt);
                }
                SetIntValueToTextBox(valInt);
            }
        }

        public event EdgeControlEventHandler IsDirtyChanged;

        #region カメラの値
        /// <summary>
        /// カメラから取得した値
        /// </summary>
        private int cameraValue = int.MinValue;
        /// <summary>
        /// The limits and the zoom stay int.MinValue until CameraInformationCompleted delivers
        /// them. SetCameraValue and SetRengeToLabel read these fields rather than their own
        /// arguments.
        /// </summary>
        private int cameraValueLimitMin = int.MinValue;
        private int cameraValueLimitMax = int.MinValue;
        private int cameraZoom = int.MinValue;
        private int cameraZoomLimitMin = int.MinValue;
        private int cameraZoomLimitMax = int.MinValue;
        #endregion

        /// <summary>
        /// cameraViewRestrict is the edge value last read through AdminGetSetCompleted and is the
        /// baseline for IsDirty. minimum and maximum hold the range computed by SetRengeToLabel;
        /// clamping is skipped while either is unset.
        /// </summary>
        private int cameraViewRestrict = int.MinValue;
        private int minimum = int.MinValue;
        private int maximum = int.MinValue;
        #endregion

        #region プロパティ
        /// <summary>
        /// 入力が正しい形式か
        /// </summary>
        public bool IsRegularFormat
        {
            get
            {
                double inputDouble = double.NaN;
                // Only a parse failure makes this false; empty text counts as well-formed.
                return GetDoubleValueFromTextBox(out inputDouble);
            }
        }

        /// <summary>
        /// 組込型値が表示可能範囲に収まっているか
        /// </summary>
        public bool IsInsideRenge
        {
            get
            {
                int inputInt = int.MinValue;
                GetIntValueFromTextBox(out inputInt);

                // Empty or bad text gives int.MinValue, which GetNearlyValueInRenge returns
                // unchanged, so it counts as inside the range.
                return (inputInt == GetNearlyValueInRenge(inputInt));
            }
        }


        
        /// <summary>
        /// 保存状態の変更有無
        /// </summary>
        public bool IsDirty
        {
            get
            {
                int intVal = int.MinValue;
                // Text that fails to parse always counts as dirty. Empty text yields int.MinValue,
                // so it is clean only while the camera value is also unset.
                if (!GetIntValueFromTextBox(out intVal))
                {
                    return true;
                }

                return (this.cameraViewRestrict != intVal);
            }
        }
        #endregion
        #region 初期化関連

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EdgeControl()
        {
            InitializeComponent();

            // Multicast handlers run in the order added. SetCameraMinMaxValue stores the limits
            // before SetRengeToLabel reads those fields. SetCameraViewRestrict updates the
            // baseline before SetIntValueToTextBox changes the text, which raises IsDirtyChanged.
            this.CurrentValueUpdated += new UpdateCurrentValueCompleted(this.SetCameraValue);
            this.CurrentMinMaxValueUpdated += new UpdateCurrentMinMaxValueCompleted(this.SetCameraMinMaxValue);
            this.CurrentMinMaxValueUpdated += new UpdateCurrentMinMaxValueCompleted(this.SetRengeToLabel);
            this.CurrentViewRestrictUpdated += new UpdateCurrentViewRestrictCompleted(this.SetCameraViewRestrict);
            this.CurrentViewRestrictUpdated += new UpdateCurrentViewRestrictCompleted(this.SetIntValueToTextBox);
        }

        #endregion


        #region delegateメソッド

        public delegate void UpdateCurrentValueCompleted(int value, int zoom);

        /// <summary>
        /// カメラから取得した値を保存する
        /// </summary>
        /// <param name="currentValue">カレントパン値/チルト値</param>
        /// <param name="currentZoom">カレントズーム値</param>
        private void SetCameraValue(int currentValue, int currentZoom)
        {
            // int.MinValue means the camera did not report that item, so the previous field is
            // kept.
            if (currentValue != int.MinValue)
            {
                switch (this.EdgeType)
                {
                    case EdgeTypeEnum.Left:
                    case EdgeTypeEnum.Right:
                        // Pan and tilt are rounded by RoundPTValue. Tilt rounding is told whether
                        // the lower limit is smaller in magnitude than the upper, so the limits
                        // must already be stored; CameraInformationCompleted ensures this by
                        // raising the min/max event first.
                        this.cameraValue = RoundPTValue.RoundPan(currentValue);
                        break;

                    case EdgeTypeEnum.Top:
                    case EdgeTypeEnum.Bottom:
                        this.cameraValue = RoundPTValue.RoundTilt(currentValue, (Math.Abs(this.cameraValueLimitMin) < Math.Abs(this.cameraValueLimitMax)));
                        break;

                    default:
                        // For Wide and Tele the first value read is the zoom itself, so it is
                        // stored as is.
                        this.cameraValue = currentValue;
                        break;
                }
            }
            if (currentZoom != int.MinValue)
            {
                this.cameraZoom = currentZoom;
            }
        }


        public delegate void UpdateCurrentMinMaxValueCompleted(int limitMin, int limitMax, int zoomMin, int zoomMax);

        /// <summary>
        /// カメラから取得した値を保存する
        /// </summary>
        /// <param name="valueMin">パン最小値/チルト最小値</param>
        /// <param name="valueMax">パン最大値/チルト最大値</param>
        /// <param name="zoomMin">ズーム最小値</param>
        /// <param name="zoomMax">ズーム最大値</param>
        private void SetCameraMinMaxValue(int valueMin, int valueMax, int zoomMin, int zoomMax)
        {
            // Each limit is updated only when reported, so a partial reply leaves the others as
            // they were.
            if (valueMin != int.MinValue)
            {
                this.cameraValueLimitMin = valueMin;
            }
            if (valueMax != int.MinValue)
            {
                this.cameraValueLimitMax = valueMax;
            }
            if (zoomMin != int.MinValue)
            {
                this.cameraZoomLimitMin = zoomMin;
            }
            if (zoomMax != int.MinValue)
            {
                this.cameraZoomLimitMax = zoomMax;
            }
        }


        public delegate void UpdateCurrentViewRestrictCompleted(int value);

        /// <summary>
        /// カメラから取得した値を保存する
        /// </summary>
        /// <param name="edgeValue">int</param>
        private void SetCameraViewRestrict(int edgeValue)
        {
            // IsDirtyChanged is raised here only when the new baseline flips the dirty state. The
            // text box update chained after this handler raises it again through TextChanged.
            if (this.cameraViewRestrict != edgeValue)
            {
                bool isDirty = this.IsDirty;
                this.cameraViewRestrict = edgeValue;

                if (isDirty != this.IsDirty)
                {
                    if (IsDirtyChanged != null)
                    {
                        this.IsDirtyChanged(this);
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            // Writes the camera value back through Value, so it is clamped, and int.MinValue
            // clears the box.
            this.Value = this.cameraViewRestrict;
        }

        /// <summary>
        /// 小数点以下切捨て
        /// </summary>
        public void DropFraction()
        {
            // Reading the text as an integer and writing it back replaces it with that integer's
            // formatting. Unreadable text becomes int.MinValue, which empties the box.
            int inputInt = int.MinValue;
            GetIntValueFromTextBox(out inputInt);
            SetIntValueToTextBox(inputInt);
        }

        /// <summary>
        /// テキストボックスから組込型値を取得
        /// </summary>
        /// <param name="value">組込型値</param>
        /// <returns>正しい形式か</returns>
        private bool GetIntValueFromTextBox(out int value)
        {
            value = int.MinValue;

            double doubleVal = double.NaN;
            bool result = GetDoubleValueFromTextBox(out doubleVal);
            if (!double.IsNaN(doubleVal))
            {
                // The double is formatted by DoubleForVBAdminTools.ConvertString, its decimal
                // points are removed and the digits are parsed as an integer. The result stays
                // int.MinValue when the text was empty or failed to parse, since both leave NaN.
                value =  int.Parse(DoubleForVBAdminTools.ConvertString(doubleVal, true).Replace(".", string.Empty));
            }

            return result;
        }

        /// <summary>
        /// テキストボックスから倍精度浮動小数点型値を取得
        /// </summary>
        /// <param name="value">倍精度浮動小数点型値</param>
        /// <returns>正しい形式か</returns>
        private bool GetDoubleValueFromTextBox(out double value)
        {
            value = double.NaN;
            try
            {
                // Empty text leaves NaN and still returns true; only an exception from Parse
                // returns false.
                if (!string.IsNullOrEmpty(this.Control_TextBox_Value.Text))
                {
                    value = DoubleForVBAdminTools.Parse(this.Control_TextBox_Value.Text);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 組込型値をテキストボックスに設定
        /// </summary>
        /// <param name="value">組込型値</param>
        private void SetIntValueToTextBox(int value)
        {
            if (value == int.MinValue)
            {
                this.Control_TextBox_Value.Text = string.Empty;
            }
            else
            {
                try
                {
                    // The stored integer is shown divided by 100, so 1250 is formatted from 12.5.
                    // A formatting error leaves the text as it was.
                    this.Control_TextBox_Value.Text = DoubleForVBAdminTools.ConvertString(value / 100d, true);
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// 最も近い範囲内の値を取得
        /// </summary>
        /// <param name="value">組込型値</param>
        /// <returns>組込型値</returns>
        private int GetNearlyValueInRenge(int value)
        {
            int min = int.MinValue;
            int max = int.MinValue;
            int returnValue = value;

            if (value != int.MinValue)
            {
                // Clamping needs both ends of the range; while either is int.MinValue the value is
                // returned as given. Example: with range -500 to 1000, input 1500 gives 1000 and
                // -800 gives -500.
                if (GetRenge(out min, out max))
                {
                    if (max != int.MinValue)
                    {
                        if (returnValue > max)
                        {
                            returnValue = max;
                        }
                    }
                    if (min != int.MinValue)
                    {
                        if (returnValue < min)
                        {
                            returnValue = min;
                        }
                    }
                }
            }

            return returnValue;
        }


		/// <summary>
		/// Computes the allowed range from the stored camera limits, ignoring its arguments, and
		/// shows it in the range label. Each edge moves the position limits by a zoom-derived
		/// amount that is rounded up for non-negative z. (z*9+31)/32 is the ceiling of 9z/32,
		/// (z*3+7)/8 is that of 3z/8 for the NquadSeries video series, and (z+1)/2 is that of z/2
		/// for pan. Example: z = 100 gives 29, 38 and 50.
		/// </summary>
		private void SetRengeToLabel(int valueMin, int valueMax, int zoomMin, int zoomMax)
        {
            int limitMin = 0;
            int limitMax = 0;

            switch (this.EdgeType)
            {
                case EdgeTypeEnum.Top:
                        if (Application.Current != null && ((App)Application.Current).VideoSeries == VideoSeriesType.NquadSeries)
                        {
                            // Top adds the offset to both limits and caps the maximum at 18000,
                            // taking the minimum from the smallest zoom and the maximum from the
                            // largest. Bottom subtracts, floors the minimum at -17999 and swaps
                            // the zoom pairing.
                            limitMin = this.cameraValueLimitMin + ((this.cameraZoomLimitMin * 3 + 7) / 8);
                            limitMax = Math.Min(this.cameraValueLimitMax + ((this.cameraZoomLimitMax * 3 + 7) / 8), 18000);
                        }
                        else
                        {
                            limitMin = this.cameraValueLimitMin + ((this.cameraZoomLimitMin * 9 + 31) / 32);
                            limitMax = Math.Min(this.cameraValueLimitMax + ((this.cameraZoomLimitMax * 9 + 31) / 32), 18000);
                        }
                    break;

                case EdgeTypeEnum.Bottom:
                        if (Application.Current != null && ((App)Application.Current).VideoSeries == VideoSeriesType.NquadSeries)
                        {
                            limitMin = Math.Max(this.cameraValueLimitMin - ((this.cameraZoomLimitMax * 3 + 7) / 8), -17999);
                            limitMax = this.cameraValueLimitMax - ((this.cameraZoomLimitMin * 3 + 7) / 8);
                        }
                        else
                        {
                            limitMin = Math.Max(this.cameraValueLimitMin - ((this.cameraZoomLimitMax * 9 + 31) / 32), -17999);
                            limitMax = this.cameraValueLimitMax - ((this.cameraZoomLimitMin * 9 + 31) / 32);
                        }
                    break;

                case EdgeTypeEnum.Left:
                    // Left and Right use the pan limits with half the zoom: Left subtracts and is
                    // floored at -17999, Right adds and is capped at 18000.
                    limitMin = Math.Max(this.cameraValueLimitMin - ((this.cameraZoomLimitMax + 1) / 2), -17999);
                    limitMax = this.cameraValueLimitMax - ((this.cameraZoomLimitMin + 1) / 2);
                    break;

                case EdgeTypeEnum.Right:
                    limitMin = this.cameraValueLimitMin + ((this.cameraZoomLimitMin + 1) / 2);
                    limitMax = Math.Min(this.cameraValueLimitMax + ((this.cameraZoomLimitMax + 1) / 2), 18000);
                    break;

                case EdgeTypeEnum.Wide:
                default:
                    // Wide and Tele use the limits unchanged; for these edges they are the zoom
                    // limits, because only zoom is read for them.
                    limitMin = this.cameraValueLimitMin;
                    limitMax = this.cameraValueLimitMax;
                    break;
            }

            // Storing both ends enables clamping in GetNearlyValueInRenge and therefore in Value.
            this.minimum = limitMin;
            this.maximum = limitMax;

            string format = (string)this.FindResource("Other_RengeLabelFormat");

			string minString = DoubleForVBAdminTools.ConvertString(limitMin / 100.0, true);
			string maxString = DoubleForVBAdminTools.ConvertString(limitMax / 100.0, true);
            this.Control_Label_Renge.Content = string.Format(format, minString, maxString);
					// The text box accepts no more characters than the longer of the two formatted
					// bounds.
					this.Control_TextBox_Value.MaxLength = Math.Max(minString.Length, maxString.Length);
        }
        
        /// <summary>
        /// 範囲を返す
        /// </summary>
        /// <param name="min">最小</param>
        /// <param name="max">最大</param>
        /// <returns>真偽値</returns>
        private bool GetRenge(out int min, out int max)
        {
            min = int.MinValue;
            max = int.MinValue;

            // A range with only one end known is treated as no range.
            if (this.minimum == int.MinValue || this.maximum == int.MinValue)
            {
                return false;
            }

            min = this.minimum;
            max = this.maximum;

            return true;
        }


        #region コントロールのイベント

        /// <summary>
        /// TakeInボタンイベントハンドラ（クリック時）
        /// </summary>
        /// <param name="sender">このメソッドを呼び出すコントロール</param>
        /// <param name="e">イベントデータ</param>
        private void Control_Button_TakeIn_Click(object sender, RoutedEventArgs e)
        {
            // カメラの値をまだ受け取っていない
            if (this.cameraValue == int.MinValue || this.cameraZoom == int.MinValue)
            {
                return;
            }

            // The edge is the current position moved by the same rounded-up zoom offset used for
            // the range. Example: Right with pan 17500 and zoom 1200 gives 17500 + 600 = 18100,
            // capped at 18000.
            int valueInt = int.MinValue;

            switch (this.EdgeType)
            {
                case EdgeTypeEnum.Top: 
                        if (Application.Current != null && ((App)Application.Current).VideoSeries == VideoSeriesType.NquadSeries)
                        {
                            valueInt = this.cameraValue + ((this.cameraZoom * 3 + 7) / 8);
                            valueInt = Math.Min(valueInt, 18000);
                        }
                        else
                        {
                            valueInt = this.cameraValue + ((this.cameraZoom * 9 + 31) / 32);
                            valueInt = Math.Min(valueInt, 18000);
                        }
                    break;

                case EdgeTypeEnum.Bottom: 
                        if (Application.Current != null && ((App)Application.Current).VideoSeries == VideoSeriesType.NquadSeries)
                        {
                            valueInt = this.cameraValue - ((this.cameraZoom * 3 + 7) / 8);
                            valueInt = Math.Max(valueInt, -17999);
                        }
                        else
                        {
                            valueInt = this.cameraValue - ((this.cameraZoom * 9 + 31) / 32);
                            valueInt = Math.Max(valueInt, -17999);
                        }
                    break;

                case EdgeTypeEnum.Left:
                    valueInt = this.cameraValue - ((this.cameraZoom + 1) / 2);
                    valueInt = Math.Max(valueInt, -17999);
                    break;

                case EdgeTypeEnum.Right:
                    valueInt = this.cameraValue + ((this.cameraZoom + 1) / 2);
                    valueInt = Math.Min(valueInt, 18000);
                    break;

                case EdgeTypeEnum.Wide:
                default:
                    // Wide and Tele take the current zoom directly.
                    valueInt = this.cameraValue;
                    break;
            }

            // Assigning through Value also clamps to the computed range and rewrites the text,
            // which raises IsDirtyChanged.
            this.Value = valueInt;

        }

        /// <summary>
        /// テキストボックスイベントハンドラ（テキスト変更時）
        /// </summary>
        /// <param name="sender">このメソッドを呼び出すコントロール</param>
        /// <param name="e">イベントデータ</param>
        private void Control_TextBox_Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This fires on every text change, including those made from code by Reset, Take In or
            // camera replies, not only on typing.
            if (this.IsDirtyChanged != null)
            {
                this.IsDirtyChanged(this);
            }
        }

        #endregion

        #region AdminSetWrapper関連

        private static readonly string[] ADMIN_PARAMETERS =
        {
            "db21-0",
            "db22-0",
            "db23-0",
            "db24-0",
            "db25-0",
            "db26-0",
        };

        /// <summary>
        /// AdminGetSet終了時イベント実行メソッド
        /// </summary>
        /// <param name="code">完了コード</param>
        /// <param name="items">取得に利用したパラメータ</param>
        /// <param name="values">取得した値</param>
        public void AdminGetSetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            if (code != AdminSetManager.Code.SUCCESS)
            {
                return;
            }
            // The parameter is chosen by the numeric value of EdgeType; for example Left (2) reads
            // db23-0.
            string parameter = ADMIN_PARAMETERS[(int)this.EdgeType];
            int index = Array.FindIndex(items, delegate(string s) { return s.CompareTo(parameter) == 0; });
            if (index != -1)
            {
                int value = int.MinValue;
                // A null or empty value becomes int.MinValue, which sets the baseline to "no
                // number" and clears the text box.
                if (!string.IsNullOrEmpty(values[index]))
                {
                    double dVal = double.NaN;
                    DoubleForVBAdminTools.TryParse(values[index], ref dVal);
                    // The value is converted the same way as text box input, so the baseline and
                    // the typed value are compared in the same integer form.
                    value = int.Parse(DoubleForVBAdminTools.ConvertString(dVal, true).Replace(".", string.Empty));
                }
                if (this.CurrentViewRestrictUpdated != null)
                {
                    // The event is raised on the dispatcher thread so the chained handlers can
                    // update the text box.
                    this.Dispatcher.Invoke(this.CurrentViewRestrictUpdated, value);
                }
            }
        }

        #endregion


        #region AdminCamReferenceWrapper関連

        /// <summary>
        /// Each format yields three names, the current value and its lower and upper limit, for the
        /// axis put in {0}.
        /// </summary>
        private static readonly string INFO_PARAMETERS =
            "c.1.{0}"
            + ",c.1.{0}.limit.min"
            + ",c.1.{0}.limit.max";

        /// <summary>
        /// データ取得完了時イベント実行メソッド
        /// </summary>
        /// <param name="cameraInfo">カメラインフォメーションクラス</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            string[] names = null;
            switch (this.EdgeType)
            {
                case EdgeTypeEnum.Left:
                case EdgeTypeEnum.Right:
                    // Pan or tilt names come first and zoom names follow, giving six names; every
                    // other edge reads only the three zoom names.
                    names = (string.Format(INFO_PARAMETERS, "pan") + "," + string.Format(INFO_PARAMETERS, "zoom")).Split(',');
                    break;

                case EdgeTypeEnum.Top:
                case EdgeTypeEnum.Bottom:
                    names = (string.Format(INFO_PARAMETERS, "tilt") + "," + string.Format(INFO_PARAMETERS, "zoom")).Split(',');
                    break;

                case EdgeTypeEnum.Wide:
                default:
                    names = string.Format(INFO_PARAMETERS, "zoom").Split(',');
                    break;
            }

            System.Type[] types = new System.Type[names.Length];
            for (int n = 0; n < types.Length; n++)
            {
                types[n] = typeof(int);
            }

            CameraInformation.CameraOperator[] vals = null;
            object[] valuesInt = cameraInfo.GetLastCameraInformationArray(names, types, out vals);

            int currentValue = valuesInt[0] == null ? int.MinValue : (int)valuesInt[0];
            int minValue = valuesInt[1] == null ? int.MinValue : (int)valuesInt[1];
            int maxValue = valuesInt[2] == null ? int.MinValue : (int)valuesInt[2];
            // Zoom always occupies the last three entries. When only three names are read these
            // are the same as the first three, so value and zoom both hold the zoom readings.
            int currentZoom = valuesInt[names.Length - 3] == null ? int.MinValue : (int)valuesInt[names.Length - 3];
            int minZoom = valuesInt[names.Length - 2] == null ? int.MinValue : (int)valuesInt[names.Length - 2];
            int maxZoom = valuesInt[names.Length -1] == null ? int.MinValue : (int)valuesInt[names.Length - 1]; 

            if (CurrentMinMaxValueUpdated != null)
            {
                // The limits are raised before the current value because SetCameraValue reads the
                // stored tilt limits when it rounds.
                this.Dispatcher.Invoke(this.CurrentMinMaxValueUpdated, minValue, maxValue, minZoom, maxZoom);
            }




            if (this.CurrentValueUpdated != null)
            {
                this.Dispatcher.Invoke(this.CurrentValueUpdated, currentValue, currentZoom);
            }


        }
        private event UpdateCurrentMinMaxValueCompleted CurrentMinMaxValueUpdated;
        private event UpdateCurrentValueCompleted CurrentValueUpdated;
        private event UpdateCurrentViewRestrictCompleted CurrentViewRestrictUpdated;


        #endregion

        public delegate void EdgeControlEventHandler(EdgeControl sender);
    }

}
