/*
 * Lets the user edit one camera preset, or the home position, at a time. SetPresetList loads the
 * preset array, the home entry and the visible-area limits, and builds a combo box with one row
 * per preset and a final home row; the selected row decides which entry feeds currentPresetInfo.
 * CameraInformationCompleted turns camera readings into currentCameraParameter and the movement
 * limits in movableAreaInfo, which the get-camera and save buttons copy into the preset. Almost
 * every edit ends in SetSaveButtonAndPreviewButtonStatus, which asks the host to enable saving and
 * re-validates the pan, tilt and zoom boxes to enable preview. These values are kept as integers
 * in hundredths and shown as decimals.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.Tools;
using System;
using Selnevel.Common.NetWork.WVHttp;
using System.Threading;
using System.Windows.Threading;
using System.Data;
using Selnevel.Common;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// Preset関連操作のユーザコントロールビュー
    /// </summary>
    public partial class PresetSettingControl : UserControl
    {
        /// <summary>
        /// シェード補正の最大値（ComboBoxの決めうちも行っている為、変更の際は注意する事）
        /// </summary>
        private const int SHADE_CORRECTION_MAXIMUM = 7;

        /// <summary>
        /// プリセット設定の保存を行うDelegateの型
        /// </summary>
        /// <param name="saveType">保存種別</param>
        public delegate void SavePresetSettingDelegate(bool? saveType);

        /// <summary>
        /// 一番最後に取得したカメラ情報を取得するDelegateの宣言
        /// </summary>
        public PresetSettingMasterControl.GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        /// <summary>
        /// プリセット設定を保存を行うDelegateの宣言
        /// </summary>
        public SavePresetSettingDelegate SavePresetSetting;

        /// <summary>
        /// 見え方確認を行うDelegateの宣言
        /// </summary>
        public PresetSettingMasterControl.PreviewCameraDelegate DoPreview;

        /// <summary>
        /// 保存ボタンの状態切り替えを行うDelegateの宣言
        /// </summary>
        public PresetSettingMasterControl.SetEnableSaveButtonDelegate SetEnableSaveButton;

        /// <summary>
        /// パノラマビューのプリセット指定枠の設定を行うDelegateの宣言
        /// </summary>
        public event PresetSettingMasterControl.SetPanoramaPreviewFramePositionDelegate SetPanoramaPreviewFramePosition;

        /// <summary>
        /// 現在の設定項目を設定するDelegateの宣言
        /// </summary>
        public PresetSettingMasterControl.SetSelectedSettingTabDelegate SetSelectedSettingTab;

        /// <summary>
        /// 移動可能領域を設定するDelegateの宣言
        /// </summary>
        private delegate void SetMovableAreaInfoCompletedDelegate();

        /// <summary>
        /// 移動可能領域の設定完了時の処理
        /// </summary>
        private SetMovableAreaInfoCompletedDelegate SetMovableAreaInfoCompleted;

        /// <summary>
        /// プリセット情報の配列
        /// </summary>
        private PresetInfo[] presetInfos;

        /// <summary>
        /// ホームポジション情報
        /// </summary>
        private HomeInfo homeInfo;

        /// <summary>
        /// 見える範囲制限情報
        /// </summary>
        private VisibleAreaInfo visibleAreaInfo;

        /// <summary>
        /// 一番最後に見え方確認を行った位置情報
        /// </summary>
        private PTZInfo lastPanoramaPreviewFramePosition;

        /// <summary>
        /// タブ位置を切り替え
        /// </summary>
        private bool isTabChenged;

        /// <summary>
        /// Row order of the shade-correction combo box built in the constructor: an Off row, then
        /// one row per level up to SHADE_CORRECTION_MAXIMUM, so a row index equals its level
        /// number.
        /// </summary>
        private enum ShadeComboboxItemOrder : int
        {
            Off = 0,
            LV1 = 1,
            LV2 = 2,
            LV3 = 3,
            LV4 = 4,
            LV5 = 5,
            LV6 = 6,
            LV7 = 7
        }

        /// <summary>
        /// Must match the order in which the constructor adds white-balance rows, because the
        /// SelectionChanged handler casts SelectedIndex straight to this enum and
        /// SetStatusByCurrentPresetInfo casts it back; reordering either side alone maps rows to
        /// the wrong mode.
        /// </summary>
        private enum WhiteBalanceComboboxItemOrder : int
        {
            Auto = 0,
            Manual = 1,
            FluorescentH = 2,
            FluorescentL = 3,
            FluorescentW = 4,
            Mercury = 5,
            Sodium = 6,
            Halogen = 7
        }

        /// <summary>
        /// Matches the three focus rows added in the constructor; an index of -1, or any value not
        /// listed, falls to the Auto branch in both directions of the mapping.
        /// </summary>
        private enum FocusComboboxItemOrder : int
        {
            Auto = 0,
            Manual = 1,
            Infinity = 2
        }

        /// <summary>
        /// Off and On rows of the backlight combo box; On is stored as Brightness 2 and Off as 0,
        /// and any Brightness above 0 is shown as On.
        /// </summary>
        private enum BacklightRevisionComboboxItemOrder : int
        {
            Off = 0,
            On = 1
        }

        /// <summary>
        /// Movement limits reported by the camera, each stored after dividing the raw value by 100
        /// so it is on the same scale as the text boxes. CameraInformationCompleted fills them one
        /// at a time, and IsFill says when all seven have arrived.
        /// </summary>
        protected class MovableAreaInfo
        {
            public MovableAreaInfo()
            {
                // NaN marks a limit that has not been received yet. Until then the range checks in
                // IsInputValueOK do not fail, because any comparison with NaN is false.
                PanMin = double.NaN;
                PanMax = double.NaN;
                TiltMin = double.NaN;
                TiltMax = double.NaN;
                ZoomMin = double.NaN;
                // Filled from the "c.1.zoom.d" reading; it, not ZoomMin, is the lower zoom bound
                // for the range label, for validation and for the get-camera button.
                OpticalZoomMin = double.NaN;
                ZoomMax = double.NaN;
            }

            public double PanMin { get; set; }

            public double PanMax { get; set; }

            public double TiltMin { get; set; }

            public double TiltMax { get; set; }

            /// <summary>
            /// Used as the lower zoom clamp only when SetCameraSettingToPreset runs with false,
            /// that is from the save button.
            /// </summary>
            public double ZoomMin { get; set; }

            public double OpticalZoomMin { get; set; }

            public double ZoomMax { get; set; }

            public bool IsFill
            {
                get
                {
                    // True only once all seven limits hold numbers; the range label and the
                    // clamping in SetCameraSettingToPreset wait for this.
                    return !double.IsNaN(this.PanMin) && !double.IsNaN(this.PanMax) && !double.IsNaN(this.TiltMin) && !double.IsNaN(this.TiltMax) && !double.IsNaN(this.ZoomMin) && !double.IsNaN(this.OpticalZoomMin) && !double.IsNaN(this.ZoomMax);
                }
            }
        }

        /// <summary>
        /// Cameraのinfoのパラメータ
        /// </summary>
        private enum CameraInfoParameter : int
        {
            /// <summary>
            /// Each value is the position of a reading in cameraInfoParameters, in
            /// cameraInfoParametersType and in the results array, so all three must stay in the
            /// same order. Tilt comes last, after its two limits, so one pass of the loop in
            /// CameraInformationCompleted has set TiltMin and TiltMax before the tilt reading is
            /// rounded.
            /// </summary>
            Exp = 0,
            Brightness = 1,
            WhiteBalance = 2,
            WhiteBalanceValue = 3,
            Shade = 4,
            ShadeParam = 5,
            Focus = 6,
            FocusValue = 7,
            Zoom = 8,
            ZoomDigitalBoundary = 9,
            ZoomLimitMin = 10,
            ZoomLimitMax = 11,
            Pan = 12,
            PanLimitMin = 13,
            PanLimitMax = 14,
            TiltLimitMin = 15,
            TiltLimitMax = 16,
            Tilt = 17,
        }

        /// <summary>
        /// 一番最後に取得したカメラ情報を取得するパラメータ群の項目名
        /// </summary>
        private string[] cameraInfoParameters = { "c.1.exp", "c.1.ae.brightness",
            "c.1.wb", "c.1.wb.value",
            "c.1.shade", "c.1.shade.param",
            "c.1.focus", "c.1.focus.value",
            "c.1.zoom", "c.1.zoom.d", "c.1.zoom.limit.min", "c.1.zoom.limit.max",
            "c.1.pan", "c.1.pan.limit.min", "c.1.pan.limit.max",
            "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.tilt"
        };

        /// <summary>
        /// 一番最後に取得したカメラ情報を取得するパラメータ群の型
        /// </summary>
        private Type[] cameraInfoParametersType = { typeof(string), typeof(int), 
            typeof(string), typeof(string),
            typeof(string), typeof(int), 
            typeof(string), typeof(int), 
            typeof(string), typeof(double), typeof(double), typeof(double), 
            typeof(string), typeof(double), typeof(double), 
            typeof(double), typeof(double), typeof(string)
        };

        /// <summary>
        /// 選択中のプリセットのコンボボックスのインデックス
        /// </summary>
        private int currentPresetComboboxIndex = -1;

        /// <summary>
        /// 選択中のプリセット情報
        /// </summary>
        private PTZInfo currentPresetInfo = new PTZInfo();

        /// <summary>
        /// 現在のカメラのパラメータ
        /// </summary>
        private ControlCameraParameter currentCameraParameter = new ControlCameraParameter();

        /// <summary>
        /// 移動可能領域情報
        /// </summary>
        private MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>
        /// プリセット設定タイプがTrueならスタンダード版、Falseならフルカスタマイズ版
        /// </summary>
        private bool isNomalPresetSetting = true;

        /// <summary>
        /// プリセット項目名の書式
        /// </summary>
        private string presetTitle = string.Empty;

        /// <summary>
        /// ホームポジション項目名
        /// </summary>
        private string homePositionTitle = string.Empty;

        #region Properties

        /// <summary>
        /// 現在選択中のプリセットインデックスを取得する
        /// </summary>
        public int CurrentSelectedPresetIndex
        {
            // Returns -1 when the home row is selected (with 8 presets, row 8 gives -1); otherwise
            // the raw row index, which is also -1 before any row is chosen or while presetInfos is
            // null.
            get
            {
                if (this.presetInfos != null && this.currentPresetComboboxIndex >= this.presetInfos.Length)
                {
                    return -1;
                }

                return this.currentPresetComboboxIndex;
            }
        }

        /// <summary>
        /// 現在の設定でプリセット or ホームポジションが選択されているか判定する
        /// </summary>
        private bool IsSelectedPresetOrHomePosition
        {
            get
            {
                // True for any chosen row, preset or home; the combo-box handlers use this to
                // ignore the events raised while the form is being filled or cleared.
                return this.currentPresetComboboxIndex > -1 && this.currentPresetInfo != null;
            }
        }

        /// <summary>
        /// 現在の設定でプリセットが選択されているか判定する
        /// </summary>
        private bool IsSelectedPreset
        {
            get
            {
                // Rows below presetInfos.Length are presets; the row at Length is the home
                // position, so this is false for it.
                return this.IsSelectedPresetOrHomePosition && this.presetInfos != null && this.currentPresetComboboxIndex < this.presetInfos.Length;
            }
        }

        /// <summary>
        /// パン、チルト、ズームの入力欄が全て未入力状態かを判定する
        /// </summary>
        private bool IsPTZTextBoxAllEmpty
        {
            get
            {
                // A partly filled set of boxes is not "all empty"; the save checks treat all-empty
                // as "no position" and partly empty as missing input.
                return string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text)
                    && string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text)
                    && string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text);
            }
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PresetSettingControl()
        {
            // Creates the named controls used by every following line.
            InitializeComponent();

            // Both handlers run in this order each time a movement limit arrives; SetPTZRangeLabel
            // does nothing until all limits are present.
            this.SetMovableAreaInfoCompleted += this.SetPTZRangeLabel;
            this.SetMovableAreaInfoCompleted += this.SetSaveButtonAndPreviewButtonStatus;

            //Language が en の時は多言語名称を非表示化する
            string uiCultureName = "en";
            // If reading the UI culture throws, uiCultureName stays "en" and the multilingual name
            // group ends up hidden.
            try
            {
                uiCultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }
            catch
            {
                //処理継続
            }
            // Compares the two-letter code, so both "en-US" and "en-GB" give "en" and hide the
            // group, while "ja" keeps it visible.
            if ("en" == uiCultureName)
            {
                this.Control_StackPanel_PresetNameMLGroup.Visibility = Visibility.Collapsed;
            }

            // presetTitle is later used as a composite format string with the 1-based preset
            // number as its only argument.
            this.presetTitle = (string)this.FindResource("Other_Preset");
            this.homePositionTitle = (string)this.FindResource("Other_HomePosition");


            // Each list is a one-column DataTable whose DefaultView feeds the combo box, with
            // DisplayMemberPath showing the "Member" text; the rows must be added in the order of
            // the matching ComboboxItemOrder enum.
            DataTable backlightRevisionTable = new DataTable("BacklightRevisionList");
            backlightRevisionTable.Columns.Add("Member", typeof(string));
            backlightRevisionTable.Rows.Add((string)this.FindResource("Other_BacklightRevisionOff"));
            backlightRevisionTable.Rows.Add((string)this.FindResource("Other_BacklightRevisionOn"));
            this.Control_ComboBox_BacklightRevision.ItemsSource = backlightRevisionTable.DefaultView;
            this.Control_ComboBox_BacklightRevision.DisplayMemberPath = "Member";
            // Starting at -1 leaves nothing chosen until a preset or the home row is loaded; the
            // SelectionChanged handlers also ignore changes while no row is selected.
            this.Control_ComboBox_BacklightRevision.SelectedIndex = -1;

            DataTable focusTable = new DataTable("FocusList");
            focusTable.Columns.Add("Member", typeof(string));
            focusTable.Rows.Add((string)this.FindResource("Other_FocusAuto"));
            focusTable.Rows.Add((string)this.FindResource("Other_FocusManual"));
            focusTable.Rows.Add((string)this.FindResource("Other_FocusInfinity"));
            this.Control_ComboBox_Focus.ItemsSource = focusTable.DefaultView;
            this.Control_ComboBox_Focus.DisplayMemberPath = "Member";
            this.Control_ComboBox_Focus.SelectedIndex = -1;

            DataTable shadeCorrectionTable = new DataTable("ShadeCorrectionList");
            shadeCorrectionTable.Columns.Add("Member", typeof(string));
            shadeCorrectionTable.Rows.Add((string)this.FindResource("Other_ShadeCorrectionOff"));
            // Gives eight rows in total, Off plus levels 1 to 7, so a row index can be cast
            // directly to ShadeCorrectionMode and back.
            for (int i = 1; i <= PresetSettingControl.SHADE_CORRECTION_MAXIMUM; i++)
            {
                shadeCorrectionTable.Rows.Add(i.ToString());
            }
            this.Control_ComboBox_ShadeCorrection.ItemsSource = shadeCorrectionTable.DefaultView;
            this.Control_ComboBox_ShadeCorrection.DisplayMemberPath = "Member";
            this.Control_ComboBox_ShadeCorrection.SelectedIndex = -1;

            // Row order here fixes the meaning of each index in WhiteBalanceComboboxItemOrder:
            // Auto, Manual, the three fluorescent kinds, Mercury, Sodium, Halogen.
            DataTable whiteBalanceTable = new DataTable("WhiteBalanceList");
            whiteBalanceTable.Columns.Add("Member", typeof(string));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceAuto"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceManual"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceFluorescentH"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceFluorescentL"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceFluorescentW"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceMercury"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceSodium"));
            whiteBalanceTable.Rows.Add((string)this.FindResource("Other_WhiteBalanceHalogen"));
            this.Control_ComboBox_WhiteBalance.ItemsSource = whiteBalanceTable.DefaultView;
            this.Control_ComboBox_WhiteBalance.DisplayMemberPath = "Member";
            this.Control_ComboBox_WhiteBalance.SelectedIndex = -1;
        }

        /// <summary>
        /// カメラ情報取得完了時の処理
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            //この中は、取得最新に限り行われる処理
            if (this.GetLastCameraInformationArray != null)
            {
                // Runs only when the host has supplied GetLastCameraInformationArray; without it
                // camera readings are ignored.
                CameraInformation.CameraOperator[] opes;
                // The host looks up each name in cameraInfoParameters and returns values in the
                // same positions, typed per cameraInfoParametersType; a null entry means that
                // reading is missing and is skipped below.
                object[] results = this.GetLastCameraInformationArray(cameraInfo, this.cameraInfoParameters, this.cameraInfoParametersType, out opes);
                for (int i = 0; i < results.Length; i++)
                {
                    if (results[i] != null)
                    {
                        // The array position is cast to CameraInfoParameter, so position 0 is Exp,
                        // 8 is Zoom, 17 is Tilt.
                        CameraInfoParameter order = (CameraInfoParameter)i;
                        switch (order)
                        {
                            case CameraInfoParameter.Exp:

                                try
                                {
                                    // The reading is parsed by enum member name; if parsing fails
                                    // the mode becomes -1, which matches no named value, so
                                    // SetCameraSettingToPreset treats it as not Manual and takes
                                    // Brightness from AEBrightness.
                                    this.currentCameraParameter.Exposure = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), (string)results[i]);
                                }
                                catch
                                {
                                    this.currentCameraParameter.Exposure = (ControlCameraParameter.ExposureMode)(-1);
                                }

                                break;

                            case CameraInfoParameter.Brightness:

                                // Each case checks the runtime type first, so a value of an
                                // unexpected type leaves the previous setting unchanged.
                                if (results[i] is int)
                                {
                                    this.currentCameraParameter.AEBrightness = (int)results[i];
                                }
                                break;

                            case CameraInfoParameter.WhiteBalance:

                                if (results[i] is string)
                                {
                                    // Any string not listed, including "auto", falls to Auto.
                                    switch ((string)results[i])
                                    {
                                        case "manual":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Manual;
                                            break;

                                        case "fluorescent_l":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.FluorescentLight;
                                            break;

                                        case "fluorescent_h":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.FluorescentDayLight;
                                            break;

                                        case "fluorescent_w":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.FluorescentWarmLight;
                                            break;

                                        case "sodium":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Sodium;
                                            break;

                                        case "halogen":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Halogen;
                                            break;

                                        case "mercury":

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Mercury;
                                            break;

                                        default:

                                            this.currentCameraParameter.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.Auto;
                                            break;
                                    }
                                }
                                break;

                            case CameraInfoParameter.WhiteBalanceValue:

                                if (results[i] is string)
                                {
                                    // The value is read as "R-B", for example "120-80" giving R
                                    // 120 and B 80; both gains are reset to 0 first, so a value
                                    // without exactly two parts, or one containing a minus sign
                                    // such as "-5-10", leaves both at 0.
                                    string[] values = ((string)results[i]).Split(new char[] { '-' });

                                    this.currentCameraParameter.WhiteBlanceRGain = 0;
                                    this.currentCameraParameter.WhiteBlanceBGain = 0;

                                    if (values.Length == 2)
                                    {
                                        int valueR = 0;
                                        int valueB = 0;
                                        // TryParse sets its output to 0 on failure, so a part that
                                        // is not an integer gives a gain of 0.
                                        int.TryParse(values[0], out valueR);
                                        int.TryParse(values[1], out valueB);

                                        this.currentCameraParameter.WhiteBlanceRGain = valueR;
                                        this.currentCameraParameter.WhiteBlanceBGain = valueB;
                                    }
                                }
                                break;

                            case CameraInfoParameter.Shade:

                                if (results[i] is string)
                                {
                                    // Only the exact string "on" counts as On; anything else,
                                    // including "ON", is Off.
                                    this.currentCameraParameter.Shade = (string)results[i] == "on" ? ControlCameraParameter.OnOff.On : ControlCameraParameter.OnOff.Off;
                                }
                                break;

                            case CameraInfoParameter.ShadeParam:

                                if (results[i] is int)
                                {
                                    this.currentCameraParameter.ShadeParam = (int)results[i];
                                }
                                break;

                            case CameraInfoParameter.Focus:

                                if (results[i] is string)
                                {
                                    // Unlike white balance there is no default branch, so an
                                    // unknown focus string keeps the previous Focus value.
                                    switch (((string)results[i]))
                                    {
                                        case "auto":

                                            this.currentCameraParameter.Focus = ControlCameraParameter.FocusMode.Auto;
                                            break;

                                        case "infinity":

                                            this.currentCameraParameter.Focus = ControlCameraParameter.FocusMode.Infinity;
                                            break;

                                        case "manual":

                                            this.currentCameraParameter.Focus = ControlCameraParameter.FocusMode.Manual;
                                            break;
                                    }
                                }
                                break;

                            case CameraInfoParameter.FocusValue:

                                if (results[i] is int)
                                {
                                    this.currentCameraParameter.FocusValue = (int)results[i];
                                }
                                break;

                            case CameraInfoParameter.Zoom:

                                if (results[i] is string)
                                {
                                    // Kept as text; SetCameraSettingToPreset parses it and, if
                                    // parsing fails, stores no zoom.
                                    this.currentCameraParameter.Zoom = (string)results[i];
                                }
                                break;

                            case CameraInfoParameter.ZoomDigitalBoundary:

                                if (results[i] is double)
                                {
                                    // Dividing by 100 puts the limit on the text-box scale, for
                                    // example 1000 becomes 10. Dispatcher.Invoke runs the
                                    // completion handlers synchronously on the control's thread,
                                    // so they can update labels whichever thread delivers the
                                    // reading.
                                    this.movableAreaInfo.OpticalZoomMin = (double)results[i] / 100;
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                                }
                                break;

                            case CameraInfoParameter.ZoomLimitMin:

                                if (results[i] is double)
                                {
                                    // No refresh is triggered here; the ZoomLimitMax case that
                                    // follows in the same pass runs the completion handlers.
                                    this.movableAreaInfo.ZoomMin = (double)results[i] / 100;
                                }
                                break;

                            case CameraInfoParameter.ZoomLimitMax:

                                if (results[i] is double)
                                {
                                    this.movableAreaInfo.ZoomMax = (double)results[i] / 100;
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                                }
                                break;

                            case CameraInfoParameter.Pan:

                                if (results[i] is string)
                                {
                                    int pan = 0;
                                    if (int.TryParse((string)results[i], out pan))
                                    {
                                        // An integer reading is rounded by RoundPTValue.RoundPan
                                        // before being stored; a non-integer string is stored
                                        // unchanged and later yields "no pan" in
                                        // SetCameraSettingToPreset.
                                        pan = RoundPTValue.RoundPan(pan);
                                        this.currentCameraParameter.Pan = pan.ToString();
                                    }
                                    else
                                    {
                                        this.currentCameraParameter.Pan = (string)results[i];
                                    }
                                }
                                break;

                            case CameraInfoParameter.PanLimitMin:

                                if (results[i] is double)
                                {
                                    this.movableAreaInfo.PanMin = (double)results[i] / 100;
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                                }
                                break;

                            case CameraInfoParameter.PanLimitMax:

                                if (results[i] is double)
                                {
                                    this.movableAreaInfo.PanMax = (double)results[i] / 100;
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                                }
                                break;

                            case CameraInfoParameter.Tilt:

                                if (results[i] is string)
                                {
                                    int tilt = 0;
                                    if (int.TryParse((string)results[i], out tilt))
                                    {
                                        // The rounding is told whether |TiltMin| is smaller than
                                        // |TiltMax|; while either limit is still NaN the
                                        // comparison is false. For example limits -30 and 90 give
                                        // true.
                                        tilt = RoundPTValue.RoundTilt(tilt, Math.Abs(this.movableAreaInfo.TiltMin) < Math.Abs(this.movableAreaInfo.TiltMax));
                                        this.currentCameraParameter.Tilt = tilt.ToString();
                                    }
                                    else
                                    {
                                        this.currentCameraParameter.Tilt = (string)results[i];
                                    }
                                }
                                break;

                            case CameraInfoParameter.TiltLimitMin:

                                if (results[i] is double)
                                {
                                    this.movableAreaInfo.TiltMin = (double)results[i] / 100;
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                                }
                                break;

                            case CameraInfoParameter.TiltLimitMax:

                                if (results[i] is double)
                                {
                                    this.movableAreaInfo.TiltMax = (double)results[i] / 100;
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, this.SetMovableAreaInfoCompleted);
                                }
                                break;
                        }
                    }
                }
            }
        }

        #region SetMovableAreaInfo時のイベント

        /// <summary>
        /// 移動可能領域情報が揃った場合に範囲表示を設定する
        /// </summary>
        public void SetPTZRangeLabel()
        {
            // Waits for all seven limits, so partial readings leave the labels as they were.
            if (this.movableAreaInfo.IsFill)
            {
                // The resource format string takes the lower bound as {0} and the upper as {1};
                // zoom shows OpticalZoomMin to ZoomMax, matching the bounds IsInputValueOK checks.
                string rangeFormat = (string)this.FindResource("Other_PTZRangeFormat");
                this.Control_Label_PanRange.Content = string.Format(rangeFormat, DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.PanMin, true), DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.PanMax, true));
                this.Control_Label_TiltRange.Content = string.Format(rangeFormat, DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.TiltMin, true), DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.TiltMax, true));
                this.Control_Label_ZoomRange.Content = string.Format(rangeFormat, DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.OpticalZoomMin, true), DoubleForVBAdminTools.ConvertString(this.movableAreaInfo.ZoomMax, true));

                // The event has no invocation list when nothing has subscribed, hence the check
                // before raising it.
                if (this.SetPanoramaPreviewFramePosition != null)
                {
                    this.SetPanoramaPreviewFramePosition(this.currentPresetInfo);
                }
            }
        }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// プリセット情報の一覧を設定する
        /// </summary>
        public void SetPresetList(PresetInfo[] presetList, HomeInfo homePos, VisibleAreaInfo visibleArea)
        {
            // A call with any null argument is ignored entirely, leaving the current lists and
            // selection as they were.
            if (presetList == null || homePos == null || visibleArea == null)
            {
                return;
            }

            // First load. Selecting row 0 at the end raises SelectionChanged; because the stored
            // index is still -1 the handler skips the discard question, stores index 0 and loads
            // preset 0 into the form.
            if (this.presetInfos == null && this.homeInfo == null)
            {
                this.presetInfos = presetList;
                this.homeInfo = homePos;
                this.visibleAreaInfo = visibleArea;

                //プリセットコンボボックスを作成
                DataTable presetTable = new DataTable("PresetList");
                presetTable.Columns.Add("Member", typeof(string));
                // With 8 presets, rows 0 to 7 are presets numbered 1 to 8 and row 8 is the home
                // position, which is why an index equal to presetInfos.Length means home
                // throughout.
                for (int i = 1; i <= presetList.Length; i++)
                {
                    presetTable.Rows.Add(string.Format(this.presetTitle, i));
                }
                presetTable.Rows.Add(this.homePositionTitle);
                this.Control_ComboBox_Preset.ItemsSource = presetTable.DefaultView;
                this.Control_ComboBox_Preset.DisplayMemberPath = "Member";
                this.Control_ComboBox_Preset.SelectedIndex = 0;
            }
            else
            {
                // Later loads replace the data and reload the still-selected row from the new
                // arrays, refreshing the names as well.
                this.presetInfos = presetList;
                this.homeInfo = homePos;
                this.visibleAreaInfo = visibleArea;
                this.currentPresetInfo.Copy((this.currentPresetComboboxIndex >= this.presetInfos.Length) ? (PTZInfo)this.homeInfo : this.presetInfos[this.currentPresetComboboxIndex]);
                this.SetStatusByCurrentPresetInfo(true);
            }

            // Re-evaluates the save and preview buttons against the newly loaded data.
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        #endregion

        #region 画面要素イベント

        /// <summary>
        /// プリセット選択コンボボックスのSelectionChanged処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void Control_ComboBox_Preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //同じ項目を選択した際は何もしない
            if (this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetComboboxIndex)
            {
                return;
            }

            //プリセット情報が変更されていれば、変更を破棄するかを確認する
            if (this.IsSelectedPresetOrHomePosition
                && !this.IsEqualValue(this.IsSelectedPreset ? (PTZInfo)this.presetInfos[this.currentPresetComboboxIndex] : this.homeInfo)
                && MessageBoxResult.Cancel == PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Information_PresetSettingChanged, this.Control_ComboBox_Preset.Text))
            {
                this.Control_ComboBox_Preset.SelectedIndex = this.currentPresetComboboxIndex;
                return;
            }

            // The new index is stored before loading, because IsSelectedPreset and IsEqualValue
            // read it.
            this.currentPresetComboboxIndex = this.Control_ComboBox_Preset.SelectedIndex;

            //現在のプリセット情報を設定
            this.currentPresetInfo.Copy(this.currentPresetComboboxIndex >= this.presetInfos.Length ? (PTZInfo)this.homeInfo : this.presetInfos[this.currentPresetComboboxIndex]);
            this.SetStatusByCurrentPresetInfo(true);
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// プリセット初期化ボタンのClick処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_DeletePresetSetting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Replaces the working values with a new PTZInfo and refreshes every control, names
            // included; the selected row is kept, so saving becomes possible when the stored entry
            // differs from these values.
            this.currentPresetInfo = new PTZInfo();
            this.SetStatusByCurrentPresetInfo(true);
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// スタンダード・フル切り替えボタンのClick処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_PresetSettingType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Standard mode hides the detail group; full mode shows it.
            this.isNomalPresetSetting = !this.isNomalPresetSetting;
            if (this.isNomalPresetSetting)
            {
                this.Control_StackPanel_PresetDetailSettingGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Each numeric box first gets an empty Style and then the "TextBox" resource style
                // before the detail group is made visible.
                this.Control_Commoncontrol_PanNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_TiltNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_ZoomNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Style = new Style();
                this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Style = new Style();

                this.Control_Commoncontrol_PanNumericTextBox.Style = (Style)this.FindResource("TextBox");
                this.Control_Commoncontrol_TiltNumericTextBox.Style = (Style)this.FindResource("TextBox");
                this.Control_Commoncontrol_ZoomNumericTextBox.Style = (Style)this.FindResource("TextBox");
                this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Style = (Style)this.FindResource("TextBox");
                this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Style = (Style)this.FindResource("TextBox");

                this.Control_StackPanel_PresetDetailSettingGroup.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// プリセット表示のCheckChanged処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_CheckBox_UsesViewer_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the check state into IsApply, which IsEqualValue and the save-button check
            // both compare.
            this.currentPresetInfo.IsApply = (bool)this.Control_CheckBox_UsesViewer.IsChecked;
            this.SetSaveButtonAndPreviewButtonStatus();
        }
        /// <summary>
        /// プリセット名称のテキスト変更時のイベント
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void Control_CommonControl_PresetNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Name text is not copied into currentPresetInfo while typing; IsEqualValue reads the
            // box directly, and GetCurrentPresetInfoForSave copies it at the end.
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        private void Control_TextBox_PresetNameML_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// P(パン)の値が変更された場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void Control_Commoncontrol_PanNumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pan, tilt and zoom also stay only in their text boxes until saving; validation,
            // comparison and preview all parse the box text.
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// T(チルト)の値が変更された場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void Control_Commoncontrol_TiltNumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// Z(ズーム)の値が変更された場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void Control_Commoncontrol_ZoomNumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// バックライト補正のSelectionChanged処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void Control_ComboBox_BacklightRevision_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsSelectedPresetOrHomePosition)
            {
                // The On row stores Brightness 2 and any other index stores 0.
                this.currentPresetInfo.Brightness = (this.Control_ComboBox_BacklightRevision.SelectedIndex == ((int)PresetSettingControl.BacklightRevisionComboboxItemOrder.On)) ? 2 : 0;
                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// ピント調整のSelectionChanged処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void Control_ComboBox_Focus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsSelectedPresetOrHomePosition)
            {
                // The Auto row, an index of -1 and any unlisted index all store Auto.
                switch ((FocusComboboxItemOrder)this.Control_ComboBox_Focus.SelectedIndex)
                {
                    case FocusComboboxItemOrder.Manual:
                        this.currentPresetInfo.Focus = PTZInfo.FocusMode.Manual;
                        break;

                    case FocusComboboxItemOrder.Infinity:
                        this.currentPresetInfo.Focus = PTZInfo.FocusMode.Infinity;
                        break;

                    default:
                        this.currentPresetInfo.Focus = PTZInfo.FocusMode.Auto;
                        break;
                }

                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// シェード補正のSelectionChanged処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void Control_ComboBox_ShadeCorrection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsSelectedPresetOrHomePosition)
            {
                // An index of -1 becomes 0 (Off); otherwise the row index is the shade mode, so
                // row 3 stores level 3.
                this.currentPresetInfo.ShadeCorrection = (PTZInfo.ShadeCorrectionMode)(this.Control_ComboBox_ShadeCorrection.SelectedIndex == -1 ? 0 : this.Control_ComboBox_ShadeCorrection.SelectedIndex);
                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// ホワイトバランスのSelectionChanged処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void Control_ComboBox_WhiteBalance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsSelectedPresetOrHomePosition)
            {
                bool enabled = false;
                // Only Manual sets enabled, so the R and B gain controls are usable only for
                // manual white balance; switching away disables them without resetting the stored
                // gains.
                switch ((WhiteBalanceComboboxItemOrder)this.Control_ComboBox_WhiteBalance.SelectedIndex)
                {
                    case WhiteBalanceComboboxItemOrder.Manual:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Manual;
                        enabled = true;
                        break;

                    case WhiteBalanceComboboxItemOrder.FluorescentL:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentLight;
                        break;

                    case WhiteBalanceComboboxItemOrder.FluorescentH:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentDayLight;
                        break;

                    case WhiteBalanceComboboxItemOrder.FluorescentW:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentWarmLight;
                        break;

                    case WhiteBalanceComboboxItemOrder.Sodium:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Sodium;
                        break;

                    case WhiteBalanceComboboxItemOrder.Halogen:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Halogen;
                        break;

                    case WhiteBalanceComboboxItemOrder.Mercury:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Mercury;
                        break;

                    default:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Auto;
                        break;
                }

                this.Control_StackPanel_WhiteBalanceRGainGroup.IsEnabled = enabled;
                this.Control_StackPanel_WhiteBalanceBGainGroup.IsEnabled = enabled;

                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// R:の調整値がフォーカスが外れた場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">KeyboardFocusChangedEventArgs</param>
        private void Control_Commoncontrol_WhiteBalanceRGainNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //最小値ヒット時、最大値ヒット時、コンボボックスの入力に應じて入力を補正する
            int value = 0;
            // Text that is not an integer becomes 0; the value is then held between the slider's
            // Minimum and Maximum, so text above Maximum is rewritten as Maximum and 0 is raised
            // to Minimum when Minimum is above 0.
            int.TryParse(this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Text, out value);
            value = Math.Max(value, (int)this.Control_Slider_WhiteBalanceRGain.Minimum);
            value = Math.Min(value, (int)this.Control_Slider_WhiteBalanceRGain.Maximum);
            this.Control_Commoncontrol_WhiteBalanceRGainNumericTextBox.Text = value.ToString();
        }

        /// <summary>
        /// R:のスライダーの値が変更された場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedPropertyChangedEventArgs</param>
        private void Control_Slider_WhiteBalanceRGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //本来は、TickFluenceによって、丁度良い値が最初から入ることは期待していた。
            //ただ、期待した値の入り方をしていなかったので、それは暫定対処として、
            //プログラム的に強制的にTickFluenceに試入るようにしている部分である。
            this.Control_Slider_WhiteBalanceRGain.Value = (int)this.Control_Slider_WhiteBalanceRGain.Value;

            if (this.IsSelectedPresetOrHomePosition)
            {
                // Stores the whole-number gain only when a row is selected, so the slider resets
                // done while loading do not write into the preset.
                this.currentPresetInfo.WhiteBalanceRGain = (int)this.Control_Slider_WhiteBalanceRGain.Value;
                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// B:の調整値がフォーカスが外れた場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">KeyboardFocusChangedEventArgs</param>
        private void Control_Commoncontrol_WhiteBalanceBGainNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //最小値ヒット時、最大値ヒット時、コンボボックスの入力に應じて入力を補正する
            int value = 0;
            // Same clamping as for the R gain, against the B slider's Minimum and Maximum.
            int.TryParse(this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Text, out value);
            value = Math.Max(value, (int)this.Control_Slider_WhiteBalanceBGain.Minimum);
            value = Math.Min(value, (int)this.Control_Slider_WhiteBalanceBGain.Maximum);
            this.Control_Commoncontrol_WhiteBalanceBGainNumericTextBox.Text = value.ToString();
        }

        /// <summary>
        /// B:のスライダーの値が変更された場合の処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedPropertyChangedEventArgs</param>
        private void Control_Slider_WhiteBalanceBGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //本来は、TickFluenceによって、丁度良い値が最初から入ることは期待していた。
            //ただ、期待した値の入り方をしていなかったので、それは暫定対処として、
            //プログラム的に強制的にTickFluenceに試入るようにしている部分である。
            this.Control_Slider_WhiteBalanceBGain.Value = (int)this.Control_Slider_WhiteBalanceBGain.Value;

            if (this.IsSelectedPresetOrHomePosition)
            {
                // Stores the B gain only when a row is selected, as for the R gain.
                this.currentPresetInfo.WhiteBalanceBGain = (int)this.Control_Slider_WhiteBalanceBGain.Value;
                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        #endregion

        #region プリディット名・パノラマ制御・PTZ・画像制御

        /// <summary>
        /// 現在設定中のプリセット情報から、各項目の状態を設定する
        /// </summary>
        /// <param name="isSetPresetName">プリセット名を設定するか</param>
        private void SetStatusByCurrentPresetInfo(bool isSetPresetName)
        {
            //プリセット選択の際は、全てをOKにする
            if (this.IsSelectedPreset)
            {
                // Names and the viewer check box are enabled only for presets, never for the home
                // row.
                this.Control_StackPanel_PresetNameGroup.IsEnabled = true;
                this.Control_StackPanel_PresetNameMLGroup.IsEnabled = true;

                // SetCameraSettingToPreset passes false, so names typed so far survive while the
                // other values are refreshed from the camera.
                if (isSetPresetName)
                {
                    this.Control_CommonControl_PresetNameTextBox.Text = this.currentPresetInfo.PresetName;
                    this.Control_TextBox_PresetNameML.Text = this.currentPresetInfo.PresetNameML;
                }

                this.Control_CheckBox_UsesViewer.IsEnabled = true;
                this.Control_CheckBox_UsesViewer.IsChecked = this.currentPresetInfo.IsApply;
            }
            else //どちらも選択されていない場合は、全てを空にする
            {
                // For home or no selection the names are cleared; that raises TextChanged, which
                // refreshes the buttons.
                this.Control_StackPanel_PresetNameGroup.IsEnabled = false;
                this.Control_StackPanel_PresetNameMLGroup.IsEnabled = false;

                this.Control_CommonControl_PresetNameTextBox.Text = string.Empty;
                this.Control_TextBox_PresetNameML.Text = string.Empty;

                this.Control_CheckBox_UsesViewer.IsEnabled = false;
                this.Control_CheckBox_UsesViewer.IsChecked = false;
            }

            if (this.IsSelectedPresetOrHomePosition)
            {
                this.Control_StackPanel_PanGroup.IsEnabled = true;
                this.Control_StackPanel_TiltGroup.IsEnabled = true;
                this.Control_StackPanel_ZoomGroup.IsEnabled = true;
                // SetPTZValue writes the boxes from currentPresetInfo unless a tab change just
                // happened, and remembers this position for TabChanged.
                this.SetPTZValue(this.currentPresetInfo);

                if (this.SetPanoramaPreviewFramePosition != null)
                {
                    this.SetPanoramaPreviewFramePosition(this.currentPresetInfo);
                }

                this.Control_StackPanel_BacklightRevisionGroup.IsEnabled = true;
                // Any Brightness above 0 shows On; the SelectionChanged this raises writes the
                // value back, so a stored Brightness of 1 becomes 2.
                this.Control_ComboBox_BacklightRevision.SelectedIndex = currentPresetInfo.Brightness > 0 ? ((int)BacklightRevisionComboboxItemOrder.On) : ((int)BacklightRevisionComboboxItemOrder.Off);

                this.Control_StackPanel_FocusGroup.IsEnabled = true;
                // Setting SelectedIndex raises the combo box's SelectionChanged handler, which
                // writes the same mode back into currentPresetInfo.
                switch (this.currentPresetInfo.Focus)
                {
                    case PTZInfo.FocusMode.Manual:
                        this.Control_ComboBox_Focus.SelectedIndex = (int)PresetSettingControl.FocusComboboxItemOrder.Manual;
                        break;

                    case PTZInfo.FocusMode.Infinity:
                        this.Control_ComboBox_Focus.SelectedIndex = (int)PresetSettingControl.FocusComboboxItemOrder.Infinity;
                        break;

                    default:
                        this.Control_ComboBox_Focus.SelectedIndex = (int)PresetSettingControl.FocusComboboxItemOrder.Auto;
                        break;
                }

                this.Control_StackPanel_ShadeCorrectionGroup.IsEnabled = true;
                // The shade mode number is used as the row index, so it must lie between 0 and
                // SHADE_CORRECTION_MAXIMUM.
                this.Control_ComboBox_ShadeCorrection.SelectedIndex = (int)currentPresetInfo.ShadeCorrection;

                this.Control_StackPanel_WhiteBalanceGroup.IsEnabled = true;
                // The white-balance rows are set before the sliders; the handler this triggers
                // enables the gain controls only for Manual.
                switch (this.currentPresetInfo.WhiteBalance)
                {
                    case PTZInfo.WhiteBalanceMode.Manual:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.Manual;
                        break;

                    case PTZInfo.WhiteBalanceMode.FluorescentLight:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.FluorescentL;
                        break;

                    case PTZInfo.WhiteBalanceMode.FluorescentDayLight:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.FluorescentH;
                        break;

                    case PTZInfo.WhiteBalanceMode.FluorescentWarmLight:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.FluorescentW;
                        break;

                    case PTZInfo.WhiteBalanceMode.Sodium:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.Sodium;
                        break;

                    case PTZInfo.WhiteBalanceMode.Halogen:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.Halogen;
                        break;

                    case PTZInfo.WhiteBalanceMode.Mercury:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.Mercury;
                        break;

                    default:
                        this.Control_ComboBox_WhiteBalance.SelectedIndex = (int)PresetSettingControl.WhiteBalanceComboboxItemOrder.Auto;
                        break;
                }
                // The sliders' ValueChanged handlers truncate these values to whole numbers and
                // write them back into currentPresetInfo.
                this.Control_Slider_WhiteBalanceRGain.Value = this.currentPresetInfo.WhiteBalanceRGain;
                this.Control_Slider_WhiteBalanceBGain.Value = this.currentPresetInfo.WhiteBalanceBGain;
            }
            else //どちらも選択されていない場合は、全てを空にする
            {
                // With no selection the combo boxes go to row 0, and the guarded handlers leave
                // currentPresetInfo untouched.
                this.Control_StackPanel_PanGroup.IsEnabled = false;
                this.Control_StackPanel_TiltGroup.IsEnabled = false;
                this.Control_StackPanel_ZoomGroup.IsEnabled = false;
                this.Control_Commoncontrol_PanNumericTextBox.Text = string.Empty;
                this.Control_Commoncontrol_TiltNumericTextBox.Text = string.Empty;
                this.Control_Commoncontrol_ZoomNumericTextBox.Text = string.Empty;

                this.Control_StackPanel_BacklightRevisionGroup.IsEnabled = false;
                this.Control_ComboBox_BacklightRevision.SelectedIndex = 0;

                this.Control_StackPanel_FocusGroup.IsEnabled = false;
                this.Control_ComboBox_Focus.SelectedIndex = 0;

                this.Control_StackPanel_ShadeCorrectionGroup.IsEnabled = false;
                this.Control_ComboBox_ShadeCorrection.SelectedIndex = 0;

                this.Control_StackPanel_WhiteBalanceGroup.IsEnabled = false;
                this.Control_ComboBox_WhiteBalance.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// PTZ情報をViewに設定する
        /// </summary>
        /// <param name="info">設定するPTZ情報</param>
        public void SetPTZValue(PTZInfo info)
        {
            // int.MinValue means no value and shows an empty box; other values are hundredths, for
            // example 12345 is shown via ConvertString from 123.45.
            if (info != null && !this.isTabChenged)
            {
                this.Control_Commoncontrol_PanNumericTextBox.Text = (int.MinValue == info.Pan) ? string.Empty : DoubleForVBAdminTools.ConvertString(info.Pan / 100.0, true);
                this.Control_Commoncontrol_TiltNumericTextBox.Text = (int.MinValue == info.Tilt) ? string.Empty : DoubleForVBAdminTools.ConvertString(info.Tilt / 100.0, true);
                this.Control_Commoncontrol_ZoomNumericTextBox.Text = (int.MinValue == info.Zoom) ? string.Empty : DoubleForVBAdminTools.ConvertString(info.Zoom / 100.0, true);

                // Created on first use; TabChanged does nothing until this position exists.
                if (this.lastPanoramaPreviewFramePosition == null)
                {
                    this.lastPanoramaPreviewFramePosition = new PTZInfo();
                }
                this.lastPanoramaPreviewFramePosition.Copy(info);
            }

            // The flag is cleared whether or not the boxes were written, so only the first call
            // after a tab change is skipped.
            this.isTabChenged = false;
            this.SetSaveButtonAndPreviewButtonStatus();
        }

        /// <summary>
        /// 入力値が正しいか判定する
        /// </summary>
        /// <param name="statusMessage">判定の結果がNGの場合に汎用メッセージで使用するメッセージ</param>
        /// <param name="isSaveCheck">保存時のチェックかどうか</param>
        /// <returns>妥当な値かどうか</returns>
        private bool IsInputValueOK(bool isSaveCheck, out string statusMessage)
        {
            // Collects every problem into statusMessage and returns true only when none was found;
            // with isSaveCheck it also checks names and rewrites valid boxes in normalized form.
            statusMessage = string.Empty;
            try
            {
                if (this.IsSelectedPreset)
                {
                    if (isSaveCheck)
                    {
                        // Another preset with the same non-empty name counts as a duplicate; the
                        // message shows that preset's 1-based number, and stored empty names never
                        // clash.
                        for (int j = 0; j < this.presetInfos.Length; j++)
                        {
                            if (j != this.currentPresetComboboxIndex && this.presetInfos[j].PresetName == this.Control_CommonControl_PresetNameTextBox.Text && !string.IsNullOrEmpty(this.presetInfos[j].PresetName))
                            {
                                statusMessage += string.Format((string)Application.Current.FindResource("Other_PresetNameRepetitionErrorStatusMessage"), (string)Application.Current.FindResource("Other_PresetName"), j + 1);
                            }
                        }

                        for (int j = 0; j < this.presetInfos.Length; j++)
                        {
                            if (j != this.currentPresetComboboxIndex && this.presetInfos[j].PresetNameML == this.Control_TextBox_PresetNameML.Text && !string.IsNullOrEmpty(this.presetInfos[j].PresetNameML))
                            {
                                if (statusMessage.Length > 0)
                                {
                                    statusMessage += "\n";
                                }
                                statusMessage += string.Format((string)Application.Current.FindResource("Other_PresetNameRepetitionErrorStatusMessage"), (string)Application.Current.FindResource("Other_PresetNameML"), j + 1);
                            }
                        }
                    }
                }

                // Preview checks always run; save checks skip pan, tilt and zoom only when all
                // three boxes are blank. For example, saving with only the pan box blank reports
                // missing pan input.
                if ((!isSaveCheck || !this.IsPTZTextBoxAllEmpty))
                {
                    double pan = double.NaN;
                    if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, ref pan))
                    {
                        // Re-parsing the ConvertString output checks the value as it will be
                        // displayed rather than the raw parse.
                        pan = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(pan, true));
                        // Out-of-range values are reported against the camera's pan limits; while
                        // a limit is NaN this test cannot fail.
                        if (pan > this.movableAreaInfo.PanMax || pan < this.movableAreaInfo.PanMin)
                        {
                            if (statusMessage.Length > 0)
                            {
                                statusMessage += "\n";
                            }
                            statusMessage += string.Format((string)Application.Current.FindResource("Other_OverRengeStatusMessage"), (string)Application.Current.FindResource("Other_Pan"));
                        }
                        else if (isSaveCheck)
                        {
                            // On save the box is rewritten in ConvertString form, which
                            // GetCurrentPresetInfoForSave later turns into hundredths by removing
                            // the decimal point.
                            this.Control_Commoncontrol_PanNumericTextBox.Text = DoubleForVBAdminTools.ConvertString(pan, true);
                        }
                    }
                    else
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        // Non-empty text that fails to parse gets the format message; an empty box
                        // gets the no-input message.
                        statusMessage += string.Format((string)Application.Current.FindResource((this.Control_Commoncontrol_PanNumericTextBox.Text.Length > 0) ? "Other_PTZFormatErrorStatusMessage" : "Other_PTZNoInputErrorStatusMessage"), (string)Application.Current.FindResource("Other_Pan"));
                    }

                    double tilt = double.NaN;
                    if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, ref tilt))
                    {
                        tilt = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(tilt, true));
                        if (tilt > this.movableAreaInfo.TiltMax || tilt < this.movableAreaInfo.TiltMin)
                        {
                            if (statusMessage.Length > 0)
                            {
                                statusMessage += "\n";
                            }
                            statusMessage += string.Format((string)Application.Current.FindResource("Other_OverRengeStatusMessage"), (string)Application.Current.FindResource("Other_Tilt"));
                        }
                        else if (isSaveCheck)
                        {
                            this.Control_Commoncontrol_TiltNumericTextBox.Text = DoubleForVBAdminTools.ConvertString(tilt, true);
                        }
                    }
                    else
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format((string)Application.Current.FindResource((this.Control_Commoncontrol_TiltNumericTextBox.Text.Length > 0) ? "Other_PTZFormatErrorStatusMessage" : "Other_PTZNoInputErrorStatusMessage"), (string)Application.Current.FindResource("Other_Tilt"));
                    }

                    double zoom = double.NaN;
                    if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, ref zoom))
                    {
                        zoom = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(zoom, true));
                        // The lower zoom bound is OpticalZoomMin, not ZoomMin, matching the range
                        // label.
                        if (zoom > this.movableAreaInfo.ZoomMax || zoom < this.movableAreaInfo.OpticalZoomMin)
                        {
                            if (statusMessage.Length > 0)
                            {
                                statusMessage += "\n";
                            }
                            statusMessage += string.Format((string)Application.Current.FindResource("Other_OverRengeStatusMessage"), (string)Application.Current.FindResource("Other_Zoom"));
                        }
                        else if (isSaveCheck)
                        {
                            this.Control_Commoncontrol_ZoomNumericTextBox.Text = DoubleForVBAdminTools.ConvertString(zoom, true);
                        }
                    }
                    else
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format((string)Application.Current.FindResource((this.Control_Commoncontrol_ZoomNumericTextBox.Text.Length > 0) ? "Other_PTZFormatErrorStatusMessage" : "Other_PTZNoInputErrorStatusMessage"), (string)Application.Current.FindResource("Other_Zoom"));
                    }
                }
            }
            catch
            {
                // Any exception, for example a missing resource key or a failing parse, makes the
                // input count as invalid.
                return false;
            }

            return string.IsNullOrEmpty(statusMessage);
        }

        /// <summary>
        /// プリセットとホームポジションがそれぞれ見える範囲内かを判定する
        /// </summary>
        /// <param name="statusMessage">見える範囲外とOKを判定するためのメッセージ</param>
        /// <returns>プリセットとホームポジションがそれぞれ見える範囲内か</returns>
        private bool IsPresetAndHomeInViewRestrictRange(out string statusMessage)
        {
            statusMessage = string.Empty;
            try
            {
                // No position at all counts as inside the visible area.
                if (this.IsPTZTextBoxAllEmpty)
                {
                    return true;
                }

                // Without visible-area limits, or when they are not applied, every position
                // passes.
                if (this.visibleAreaInfo == null || !this.visibleAreaInfo.IsApply)
                {
                    return true;
                }

                //見える範囲が中心となっている部分では、座標値、及び、表示領域は数値が大きい値で表示したい為、int化している
                double doubleValueOfPanText = double.NaN;
                double doubleValueOfTiltText = double.NaN;
                double doubleValueOfZoomText = double.NaN;
                // Any box that does not parse fails the check, with no message added.
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, ref doubleValueOfPanText)
                    || !DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, ref doubleValueOfTiltText)
                    || !DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, ref doubleValueOfZoomText))
                {
                    return false;
                }
                // The rendered text with its decimal point removed gives hundredths, for example
                // "12.50" becomes 1250.
                int intValueOfPanText = int.Parse(DoubleForVBAdminTools.ConvertString(doubleValueOfPanText, true).Replace(".",string.Empty));
                int intValueOfTiltText = int.Parse(DoubleForVBAdminTools.ConvertString(doubleValueOfTiltText, true).Replace(".", string.Empty));
                int intValueOfZoomText = int.Parse(DoubleForVBAdminTools.ConvertString(doubleValueOfZoomText, true).Replace(".", string.Empty));

                //見える範囲の上エリア境界線の判定
                if (this.visibleAreaInfo.Top != int.MinValue)
                {
                    // Adds the ceiling of 9/32 of the zoom to the tilt. With tilt 1000 and zoom
                    // 6400, (57600 + 31) / 32 is 1800, so the line is 2800 and a Top below 2800 is
                    // reported.
                    int boundaryLine = intValueOfTiltText + (intValueOfZoomText * 9 + 31) / 32;
                    if (this.visibleAreaInfo.Top < boundaryLine)
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        // Tilt, zoom and the computed line are turned back into decimals by
                        // dividing by 100.0 for the message.
                        statusMessage += string.Format((string)Application.Current.FindResource("Other_TiltTopErrorStatusMessage"), DoubleForVBAdminTools.ConvertString((intValueOfTiltText / 100.0), true), DoubleForVBAdminTools.ConvertString((intValueOfZoomText / 100.0), true), DoubleForVBAdminTools.ConvertString((boundaryLine / 100.0), true));
                    }
                }

                //見える範囲の下エリア境界線の判定
                if (this.visibleAreaInfo.Bottom != int.MinValue)
                {
                    // Same offset subtracted: with tilt 1000 and zoom 6400 the line is -800, and a
                    // Bottom above -800 is reported.
                    int boundaryLine = intValueOfTiltText - (intValueOfZoomText * 9 + 31) / 32;
                    if (this.visibleAreaInfo.Bottom > boundaryLine)
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format((string)Application.Current.FindResource("Other_TiltBottomErrorStatusMessage"), DoubleForVBAdminTools.ConvertString((intValueOfTiltText / 100.0), true), DoubleForVBAdminTools.ConvertString((intValueOfZoomText / 100.0), true), DoubleForVBAdminTools.ConvertString((boundaryLine / 100.0), true));
                    }
                }

                //見える範囲の左エリア境界線の判定
                if (this.visibleAreaInfo.Left != int.MinValue)
                {
                    // Subtracts the ceiling of half the zoom from the pan. With pan 0 and zoom
                    // 6400, (6400 + 1) / 2 is 3200, so the line is -3200 and a Left above it is
                    // reported.
                    int boundaryLine = intValueOfPanText - (intValueOfZoomText + 1) / 2;
                    if (this.visibleAreaInfo.Left > boundaryLine)
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format((string)Application.Current.FindResource("Other_PanLeftErrorStatusMessage"), DoubleForVBAdminTools.ConvertString((intValueOfPanText / 100.0), true), DoubleForVBAdminTools.ConvertString((intValueOfZoomText / 100.0), true), DoubleForVBAdminTools.ConvertString((boundaryLine / 100.0), true));
                    }
                }

                //見える範囲の右エリア境界線の判定
                if (this.visibleAreaInfo.Right != int.MinValue)
                {
                    // Same half-zoom offset added, giving 3200 in that example; a Right below it
                    // is reported.
                    int boundaryLine = intValueOfPanText + (intValueOfZoomText + 1) / 2;
                    if (this.visibleAreaInfo.Right < boundaryLine)
                    {
                        if (statusMessage.Length > 0)
                        {
                            statusMessage += "\n";
                        }
                        statusMessage += string.Format((string)Application.Current.FindResource("Other_PanRightErrorStatusMessage"), DoubleForVBAdminTools.ConvertString((intValueOfPanText / 100.0), true), DoubleForVBAdminTools.ConvertString((intValueOfZoomText / 100.0), true), DoubleForVBAdminTools.ConvertString((boundaryLine / 100.0), true));
                    }
                }

                //見える範囲のテレエリア移動範囲境界線の判定
                if (this.visibleAreaInfo.Tele != int.MinValue && this.visibleAreaInfo.Tele > intValueOfZoomText)
                {
                    if (statusMessage.Length > 0)
                    {
                        statusMessage += "\n";
                    }
                    statusMessage += string.Format((string)Application.Current.FindResource("Other_ZoomTeleErrorStatusMessage"), DoubleForVBAdminTools.ConvertString((intValueOfZoomText) / 100.0, true));
                }

                //見える範囲のワイドエリア移動範囲境界線の判定
                if (this.visibleAreaInfo.Wide != int.MinValue && this.visibleAreaInfo.Wide < intValueOfZoomText)
                {
                    if (statusMessage.Length > 0)
                    {
                        statusMessage += "\n";
                    }
                    statusMessage += string.Format((string)Application.Current.FindResource("Other_ZoomWideErrorStatusMessage"), DoubleForVBAdminTools.ConvertString((intValueOfZoomText) / 100.0, true));
                }
            }
            catch
            {
                // Any exception, such as a failing int.Parse, counts as outside the range.
                return false;
            }

            return string.IsNullOrEmpty(statusMessage);
        }

        /// <summary>
        /// カメラ情報をpresetInfoに保存する
        /// </summary>
        /// <param name="isSetToMaxOpticalTele">ズームの下限を光学ズームの上限とするかどうか</param> 
        private void SetCameraSettingToPreset(bool isSetToMaxOpticalTele)
        {
            // Does nothing without a selected row; otherwise it overwrites the working preset with
            // the camera readings and refreshes the controls.
            if (this.IsSelectedPresetOrHomePosition)
            {
                int pan = 0;
                int tilt = 0;
                int zoom = 0;

                if (int.TryParse(this.currentCameraParameter.Pan, out pan)
                    && this.movableAreaInfo.IsFill)
                {
                    // The camera pan is held within the limits scaled back to hundredths; with
                    // PanMin -170 and PanMax 170, a reading of 18000 becomes 17000. A failed parse
                    // or incomplete limits store int.MinValue, meaning no pan.
                    this.currentPresetInfo.Pan = Math.Min(Math.Max(pan, (int)(this.movableAreaInfo.PanMin * 100)), (int)(this.movableAreaInfo.PanMax * 100));
                }
                else
                {
                    this.currentPresetInfo.Pan = int.MinValue;
                }

                if (int.TryParse(this.currentCameraParameter.Tilt, out tilt)
                    && this.movableAreaInfo.IsFill)
                {
                    // Tilt is clamped the same way between TiltMin and TiltMax times 100.
                    this.currentPresetInfo.Tilt = Math.Min(Math.Max(tilt, (int)(this.movableAreaInfo.TiltMin * 100)), (int)(this.movableAreaInfo.TiltMax * 100));
                }
                else
                {
                    this.currentPresetInfo.Tilt = int.MinValue;
                }
                
                // True (get-camera button) uses OpticalZoomMin as the lower zoom bound; false
                // (save button) uses ZoomMin.
                if (isSetToMaxOpticalTele)
                {
                    if (int.TryParse(this.currentCameraParameter.Zoom, out zoom)
                        && this.movableAreaInfo.IsFill)
                    {
                        this.currentPresetInfo.Zoom = Math.Min(Math.Max(zoom, (int)(this.movableAreaInfo.OpticalZoomMin * 100)), (int)(this.movableAreaInfo.ZoomMax * 100));
                    }
                    else
                    {
                        this.currentPresetInfo.Zoom = int.MinValue;
                    }
                }
                else if (int.TryParse(this.currentCameraParameter.Zoom, out zoom)
                          && this.movableAreaInfo.IsFill)
                {
                    this.currentPresetInfo.Zoom = Math.Min(Math.Max(zoom, (int)(this.movableAreaInfo.ZoomMin * 100)), (int)(this.movableAreaInfo.ZoomMax * 100));
                }
                else
                {
                    this.currentPresetInfo.Zoom = int.MinValue;
                }

                if (this.currentCameraParameter.Exposure != ControlCameraParameter.ExposureMode.Manual)
                {
                    // Outside manual exposure the brightness reading is halved with integer
                    // division, so 5 becomes 2; manual exposure stores 0.
                    this.currentPresetInfo.Brightness = this.currentCameraParameter.AEBrightness / 2;
                }
                else
                {
                    this.currentPresetInfo.Brightness = 0;
                }

                // Shade off stores level 0, otherwise the camera's shade parameter plus one, so a
                // parameter of 3 selects level 4.
                this.currentPresetInfo.ShadeCorrection = (PTZInfo.ShadeCorrectionMode)(this.currentCameraParameter.Shade == ControlCameraParameter.OnOff.Off ? 0 : this.currentCameraParameter.ShadeParam + 1);

                // Focus value is kept only for manual focus; every other mode stores 0.
                this.currentPresetInfo.FocusValue = 0;
                switch (this.currentCameraParameter.Focus)
                {
                    case ControlCameraParameter.FocusMode.Manual:
                        this.currentPresetInfo.Focus = PTZInfo.FocusMode.Manual;
                        this.currentPresetInfo.FocusValue = this.currentCameraParameter.FocusValue;
                        break;

                    case ControlCameraParameter.FocusMode.Infinity:
                        this.currentPresetInfo.Focus = PTZInfo.FocusMode.Infinity;
                        break;

                    default:
                        this.currentPresetInfo.Focus = PTZInfo.FocusMode.Auto;
                        break;
                }

                // Gains go back to DEFAULT_GAIN_LEVEL unless the camera is in manual white
                // balance, where its R and B gains are copied.
                this.currentPresetInfo.WhiteBalanceRGain = PTZInfo.DEFAULT_GAIN_LEVEL;
                this.currentPresetInfo.WhiteBalanceBGain = PTZInfo.DEFAULT_GAIN_LEVEL;
                switch (this.currentCameraParameter.WhiteBlance)
                {
                    case ControlCameraParameter.WhiteBalanceMode.Manual:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Manual;
                        this.currentPresetInfo.WhiteBalanceRGain = this.currentCameraParameter.WhiteBlanceRGain;
                        this.currentPresetInfo.WhiteBalanceBGain = this.currentCameraParameter.WhiteBlanceBGain;
                        break;

                    case ControlCameraParameter.WhiteBalanceMode.FluorescentLight:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentLight;
                        break;

                    case ControlCameraParameter.WhiteBalanceMode.FluorescentDayLight:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentDayLight;
                        break;

                    case ControlCameraParameter.WhiteBalanceMode.FluorescentWarmLight:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.FluorescentWarmLight;
                        break;

                    case ControlCameraParameter.WhiteBalanceMode.Sodium:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Sodium;
                        break;

                    case ControlCameraParameter.WhiteBalanceMode.Halogen:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Halogen;
                        break;

                    case ControlCameraParameter.WhiteBalanceMode.Mercury:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Mercury;
                        break;

                    default:

                        this.currentPresetInfo.WhiteBalance = PTZInfo.WhiteBalanceMode.Auto;
                        break;
                }

                // false keeps the typed names; the other controls, the pan, tilt and zoom boxes
                // included, are refilled from the new values.
                this.SetStatusByCurrentPresetInfo(false);
                this.SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// カメラ情報取得ボタンのClick処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_GetCameraParameter_Click(object sender, RoutedEventArgs e)
        {
            //現在のカメラ設定をpresetInfoに保存する
            this.SetCameraSettingToPreset(true);

            // After clamping with OpticalZoomMin, if the stored zoom equals that bound and the
            // camera's real zoom was lower, the user is told the zoom was raised. For example
            // OpticalZoomMin 10 gives 1000, and a camera zoom of 800 triggers the message.
            int nowRealZoom = 0;
            if ((int)(this.movableAreaInfo.OpticalZoomMin * 100) == this.currentPresetInfo.Zoom
                && int.TryParse(this.currentCameraParameter.Zoom, out nowRealZoom)
                && nowRealZoom < this.currentPresetInfo.Zoom)
            {
                PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Information_SetToMaxOpticalTele);
            }
        }

        #endregion

        /// <summary>
        /// 見え方確認ボタンのClick処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // Preview needs the host delegate and a selected row.
            if (this.DoPreview != null && this.IsSelectedPresetOrHomePosition)
            {
                this.DoPreview();
            }
        }

        /// <summary>
        /// 現在のプリセット情報を見え方確認用に取得する
        /// </summary>
        /// <returns>現在のプリセット情報</returns>
        public PTZInfo GetCurrentPresetInfoForPreview()
        {
            // Returns null when nothing is selected; otherwise a new object, so currentPresetInfo
            // itself is not changed.
            PTZInfo targetInfo = null;

            if (this.IsSelectedPresetOrHomePosition)
            {
                double panText = double.NaN;
                double tiltText = double.NaN;
                double zoomText = double.NaN;

                targetInfo = new PTZInfo();
                // Starts from the working values so the image settings match, then replaces pan,
                // tilt and zoom from the boxes.
                targetInfo.Copy(this.currentPresetInfo);

                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, ref panText))
                {
                    // The rendered text without its decimal point gives hundredths; a box that
                    // fails to parse gives int.MinValue, meaning no value.
                    targetInfo.Pan = int.Parse(DoubleForVBAdminTools.ConvertString(panText, true).Replace(".", string.Empty));
                }
                else
                {
                    targetInfo.Pan = int.MinValue;
                }

                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, ref tiltText))
                {
                    targetInfo.Tilt = int.Parse(DoubleForVBAdminTools.ConvertString(tiltText, true).Replace(".", string.Empty));
                }
                else
                {
                    targetInfo.Tilt = int.MinValue;
                }

                if (DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, ref zoomText))
                {
                    targetInfo.Zoom = int.Parse(DoubleForVBAdminTools.ConvertString(zoomText, true).Replace(".", string.Empty));
                }
                else
                {
                    targetInfo.Zoom = int.MinValue;
                }
            }

            return targetInfo;
        }

        /// <summary>
        /// 保存ボタンの状態と見え方確認ボタンの状態を設定する
        /// </summary>
        private void SetSaveButtonAndPreviewButtonStatus()
        {
            if (this.SetEnableSaveButton != null)
            {
                // The second argument is true only when the input is complete and differs from the
                // stored entry.
                this.SetEnableSaveButton(true, this.IsInputEffectiveValueAndModificationSetting());
            }

            //エラーメッセージに関しては、全て正しい値の場合の判定以外、いらない気がするので、この呼び出し方にしている。
            string statusMessage = string.Empty;
            // Preview is enabled only when all three boxes parse and lie within the limits; the
            // message text is not used here.
            this.Control_Button_Preview.IsEnabled = this.IsInputValueOK(false, out statusMessage);
        }

        /// <summary>
        /// 現在画面に設定している値を見方に、入力値が有効、且つ、現在のプリセット情報から
        /// 最終的に適用させる値が変更されたかどうかを判定する（遡及するのは保存するか否か）
        /// </summary>
        /// <returns>入力値が有効、且つ、現在のプリセット情報から最終的に適用させる値が変更されたかどうか</returns>
        private bool IsInputEffectiveValueAndModificationSetting()
        {
            // Decides whether saving makes sense: the form must differ from the stored entry and
            // be either a complete position or a fully cleared entry.
            bool result = false;

            if (this.IsSelectedPresetOrHomePosition && this.presetInfos != null && this.homeInfo != null)
            {
                // Preset rows are compared with their own stored preset; the home row uses the
                // else branch further down.
                if (this.currentPresetComboboxIndex < this.presetInfos.Length)
                {
                    // With any position box filled, all three must be filled, a name is required
                    // when the preset is shown in the viewer, and the form must differ from the
                    // stored preset.
                    if (!this.IsPTZTextBoxAllEmpty)
                    {
                        //NaNの場合に変更を行った認識する挙動になるので、PTZの入力のどれか一つでも空欄はこの時点で抑止
                        //数値化失敗の場合に変更を行った認識する挙動になるので、PTZの入力のどれか一つでも空欄はこの時点で抑止
                        if (!string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text) && !string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text) && !string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text)
                            && (this.currentPresetInfo.IsApply && !string.IsNullOrEmpty(this.Control_CommonControl_PresetNameTextBox.Text) || !currentPresetInfo.IsApply)
                            && !IsEqualValue(this.presetInfos[this.currentPresetComboboxIndex]))
                        {
                            result = true;
                        }
                    }//PTZが仮に空欄でも、PTZを使わない設定になっていく様であれば、OKである。
                    else if (!IsEqualValue(this.presetInfos[this.currentPresetComboboxIndex])
                        && !this.currentPresetInfo.IsApply && string.IsNullOrEmpty(this.Control_CommonControl_PresetNameTextBox.Text)
                        && string.IsNullOrEmpty(this.Control_TextBox_PresetNameML.Text)
                        && 0 == this.currentPresetInfo.Brightness
                        && PTZInfo.FocusMode.Auto == this.currentPresetInfo.Focus
                        && 0 == this.currentPresetInfo.FocusValue
                        && PTZInfo.ShadeCorrectionMode.OFF == this.currentPresetInfo.ShadeCorrection
                        && PTZInfo.WhiteBalanceMode.Auto == this.currentPresetInfo.WhiteBalance
                        && PTZInfo.DEFAULT_GAIN_LEVEL == this.currentPresetInfo.WhiteBalanceRGain
                        && PTZInfo.DEFAULT_GAIN_LEVEL == this.currentPresetInfo.WhiteBalanceBGain)
                    {
                        result = true;
                    }
                }
                else //プリセット情報ではなくホームポジションが選択されている場合
                {
                    //パン、チルト、ズーム・・・プリセットがオール空欄であること、全ての項目が、ホームポジション情報と内容が等しくないこと
                    if (!this.IsPTZTextBoxAllEmpty)
                    {
                        if (!string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text) && !string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text) && !string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text)
                            && !IsEqualValue(this.homeInfo))
                        {
                            result = true;
                        }
                    }
                    else if (!IsEqualValue(this.homeInfo)
                        && 0 == this.currentPresetInfo.Brightness
                        && PTZInfo.FocusMode.Auto == this.currentPresetInfo.Focus
                        && 0 == this.currentPresetInfo.FocusValue
                        && PTZInfo.ShadeCorrectionMode.OFF == this.currentPresetInfo.ShadeCorrection
                        && PTZInfo.WhiteBalanceMode.Auto == this.currentPresetInfo.WhiteBalance
                        && PTZInfo.DEFAULT_GAIN_LEVEL == this.currentPresetInfo.WhiteBalanceRGain
                        && PTZInfo.DEFAULT_GAIN_LEVEL == this.currentPresetInfo.WhiteBalanceBGain)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 現在画面に設定している値が、指定のプリセット情報と等しいかどうかを判定する
        /// </summary>
        /// <param name="baseInfo">判定に使用するプリセット情報</param>
        /// <returns>現在画面に設定している値が、指定のプリセット情報と等しいかどうか</returns>
        public bool IsEqualValue(PTZInfo baseInfo)
        {
            // No base entry counts as different.
            if (baseInfo == null)
            {
                return false;
            }

            int panInputText = int.MinValue;
            int tiltInputText = int.MinValue;
            int zoomInputText = int.MinValue;
            // An empty box stays int.MinValue, which equals a stored empty position; text that
            // does not parse counts as a difference.
            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text))
            {
                double doubleValueOfPanText = double.NaN;
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_PanNumericTextBox.Text, ref doubleValueOfPanText))
                {
                    return false;
                }
                // The rendered text without its decimal point gives hundredths, the same scale as
                // the stored values.
                panInputText = int.Parse(DoubleForVBAdminTools.ConvertString(doubleValueOfPanText, true).Replace(".", string.Empty));
            }

            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text))
            {
                double doubleValueOfTiltText = double.NaN;
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_TiltNumericTextBox.Text, ref doubleValueOfTiltText))
                {
                    return false;
                }
                tiltInputText = int.Parse(DoubleForVBAdminTools.ConvertString(doubleValueOfTiltText, true).Replace(".", string.Empty));
            }

            if (!string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text))
            {
                double doubleValueOfZoomText = double.NaN;
                if (!DoubleForVBAdminTools.TryParse(this.Control_Commoncontrol_ZoomNumericTextBox.Text, ref doubleValueOfZoomText))
                {
                    return false;
                }
                zoomInputText = int.Parse(DoubleForVBAdminTools.ConvertString(doubleValueOfZoomText, true).Replace(".", string.Empty));
            }

            // A preset must also match the viewer setting and both names; a home entry ignores
            // them. An entry of neither type is always unequal.
            if (((baseInfo is PresetInfo) //PTZ情報タイプがプリセットだった場合は、プリセット名と表示設定も判定
                    && this.currentPresetInfo.IsApply == baseInfo.IsApply //そして、表示可・不可の状態が等しいこと
                    && this.Control_CommonControl_PresetNameTextBox.Text == baseInfo.PresetName
                    && this.Control_TextBox_PresetNameML.Text == baseInfo.PresetNameML) //プリセット名の状態が等しいこと
                || (baseInfo is HomeInfo)) //PTZ情報タイプがホームだった場合は、プリセット情報関係なく判定
            {
                //パノラマビューの座標とズームの状態が相違ないこと
                if (baseInfo.Pan == panInputText && baseInfo.Tilt == tiltInputText && baseInfo.Zoom == zoomInputText
                    && baseInfo.Brightness == this.currentPresetInfo.Brightness //バックライト補正の設定状態が等しいこと
                    && baseInfo.Focus == this.currentPresetInfo.Focus //ピント調整の設定状態が等しいこと
                    && baseInfo.FocusValue == this.currentPresetInfo.FocusValue //フォーカス値調整の設定状態が等しいこと
                    && baseInfo.ShadeCorrection == this.currentPresetInfo.ShadeCorrection //シェード補正の設定状態が等しいこと
                    && baseInfo.WhiteBalance == this.currentPresetInfo.WhiteBalance //ホワイトバランスの設定状態が等しいこと
                    && baseInfo.WhiteBalanceRGain == this.currentPresetInfo.WhiteBalanceRGain //ホワイトバランス詳細制御（赤）の設定状態が等しいこと
                    && baseInfo.WhiteBalanceBGain == this.currentPresetInfo.WhiteBalanceBGain) //ホワイトバランス詳細制御（青）の設定状態が等しいこと
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 保存ボタンのClick処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_Regist_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the host has supplied the save delegate.
            if (this.SavePresetSetting != null)
            {
                //プリセットの名前が空欄であれば、プリセット番号と同じ名前を設定する
                if (this.IsSelectedPreset)
                {
                    if (string.IsNullOrEmpty(this.Control_CommonControl_PresetNameTextBox.Text))
                    {
                        // A blank name defaults to the 1-based preset number, for example "3" for
                        // row 2.
                        string name = (this.currentPresetComboboxIndex + 1).ToString();

                        // Stops at the first null entry. When another preset already has the
                        // candidate name, the number goes up by one and the scan restarts.
                        for (int i = 0; i < this.presetInfos.Length && this.presetInfos[i] != null; i++)
                        {
                            if (i != this.currentPresetComboboxIndex && name == this.presetInfos[i].PresetName)
                            {
                                name = (int.Parse(name) + 1).ToString();
                                // Setting -1 makes the loop's increment restart at 0, so every
                                // name is checked again against the new candidate; with presets
                                // named "3" and "4" the result is "5".
                                i = -1;
                            }
                        }
                        this.Control_CommonControl_PresetNameTextBox.Text = name;
                    }

                    // Saving a preset always marks it as shown in the viewer.
                    this.currentPresetInfo.IsApply = true;
                }

                //現在のカメラ設定をpresetInfoに保存する
                this.SetCameraSettingToPreset(false);

                string statusMessage = string.Empty;
                // On failure the host switches tabs, the buttons are refreshed and every collected
                // problem is shown; the save delegate is not called.
                if (!this.IsInputValueOK(true, out statusMessage))
                {
                    this.SetSelectedSettingTab(true);
                    this.SetSaveButtonAndPreviewButtonStatus();
                    PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_InvalidPresetSettings, statusMessage);
                    return;
                }

                // Hands control to the host's save routine.
                this.SavePresetSetting(true);
            }
        }

        /// <summary>
        /// 保存実行する現在の設定の最新情報を取得する
        /// </summary>
        /// <returns>保存実行する現在の設定の最新情報</returns>
        public PTZInfo GetCurrentPresetInfoForSave()
        {
            //もう一度、入力値を認識して、正しい値（表示している値に対しての認識）を前提に保存行為を実施する
            if (this.SetSelectedSettingTab != null && this.IsSelectedPresetOrHomePosition)
            {
                //入力値のチェック
                string statusMessage = string.Empty;
                // Checks again in save mode, which also rewrites valid boxes in normalized form
                // for the parsing below.
                if (!this.IsInputValueOK(true, out statusMessage))
                {
                    this.SetSelectedSettingTab(true);
                    this.SetSaveButtonAndPreviewButtonStatus();
                    PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_InvalidPresetSettings, statusMessage);
                    return null;
                }

                //プリセット位置とホームポジションが配置見える範囲内であるかのチェック
                if (!this.IsPresetAndHomeInViewRestrictRange(out statusMessage))
                {
                    this.SetSelectedSettingTab(true);

                    //保存キャンセルする判定
                    if (MessageBoxResult.Cancel == PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Information_ApplySettingsWithOutsidePresetAndHome, statusMessage))
                    {
                        return null;
                    }
                }

                //TextBoxの値から、PTZ情報を更新する
                this.currentPresetInfo.Pan = int.MinValue;
                this.currentPresetInfo.Tilt = int.MinValue;
                this.currentPresetInfo.Zoom = int.MinValue;
                if (!string.IsNullOrEmpty(this.Control_Commoncontrol_PanNumericTextBox.Text))
                {
                    // Removing the decimal point from the normalized text gives hundredths, for
                    // example "12.50" becomes 1250.
                    this.currentPresetInfo.Pan = int.Parse(this.Control_Commoncontrol_PanNumericTextBox.Text.Replace(".", string.Empty));
                }
                if (!string.IsNullOrEmpty(this.Control_Commoncontrol_TiltNumericTextBox.Text))
                {
                    this.currentPresetInfo.Tilt = int.Parse(this.Control_Commoncontrol_TiltNumericTextBox.Text.Replace(".", string.Empty));
                }
                if (!string.IsNullOrEmpty(this.Control_Commoncontrol_ZoomNumericTextBox.Text))
                {
                    this.currentPresetInfo.Zoom = int.Parse(this.Control_Commoncontrol_ZoomNumericTextBox.Text.Replace(".", string.Empty));
                }

                //フォーカス値の補正とプリセット名の反映
                if (this.currentPresetInfo.FocusValue < 0)
                {
                    this.currentPresetInfo.FocusValue = 0;
                }
                // Names are copied for presets only.
                if (this.IsSelectedPreset)
                {
                    this.currentPresetInfo.PresetName = this.Control_CommonControl_PresetNameTextBox.Text;
                    this.currentPresetInfo.PresetNameML = this.Control_TextBox_PresetNameML.Text;
                }

                // Returns the control's own instance, so later edits here also change the object
                // the caller holds.
                return this.currentPresetInfo;
            }

            // Null when the tab delegate is missing or nothing is selected.
            return null;
        }

        /// <summary>
        /// タブ変更時の処理
        /// </summary>
        public void TabChanged()
        {
            //入力値が正しい場合は現在の入力値で、そうでない場合は最後に設定した値でパノラマビューの表示枠を設定する
            if (this.lastPanoramaPreviewFramePosition != null && this.SetPanoramaPreviewFramePosition != null)
            {
                // Makes the next SetPTZValue call leave the boxes alone, so text typed before the
                // tab change is kept.
                this.isTabChenged = true;
                string statusMessage = string.Empty;
                // Valid input moves the remembered frame to the typed position; otherwise the last
                // position set from data is shown.
                if (this.IsInputValueOK(false, out statusMessage))
                {
                    this.lastPanoramaPreviewFramePosition.Copy(this.GetCurrentPresetInfoForPreview());
                }
                // The panorama frame is drawn from the remembered position in both cases.
                this.SetPanoramaPreviewFramePosition(this.lastPanoramaPreviewFramePosition);
            }
        }
    }
}
