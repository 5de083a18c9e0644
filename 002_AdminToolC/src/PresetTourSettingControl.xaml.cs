/*
 * Edits a camera's preset tour in a WPF panel: a list of up to 20 stops, each naming a preset, a
 * pan/tilt speed index, a zoom speed index and a pause time, plus an auto-tour mode. The host
 * first calls SetPresetList to build the preset combo box, then SetPresetTourInfo to load the
 * stored tour. That tour is checked against the combo box items, so this order matters.
 * CameraInformationCompleted fills the pan, tilt and zoom limits, and TabChanged passes in a
 * preset being edited on another tab. Button states, greyed items and the panorama frame all come
 * from these limits. Every list change pushes a "modified" flag to the host's save button, and
 * GetCurrentPresetTourInfo reads the list back out.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Selnevel.Common;
using Selnevel.Common.Control;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// PresetTourSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PresetTourSettingControl : UserControl
    {
        /// <summary>パノラマプレビューのパン・チルト・ズーム位置を取得・設定</summary>
        public event PresetSettingMasterControl.SetPanoramaPreviewFramePositionDelegate SetPanoramaPreviewFramePosition;
        
        /// <summary>プリセットツアーの最大設定数</summary>
        private const int MAXIMUM_PRESET_TOUR_ITEMS_COUNT = 20;

        /// <summary>
        /// プレビューボタン押下
        /// </summary>
        public PresetSettingMasterControl.PreviewCameraDelegate DoPreview;
        /// <summary>
        /// 保存ボタンの状態を変更する
        /// </summary>
        public PresetSettingMasterControl.SetEnableSaveButtonDelegate SetEnableSaveButton;
        /// <summary>
        /// 選択されているタブを変更する
        /// </summary>
        public PresetSettingMasterControl.SetSelectedSettingTabDelegate SetSelectedSettingTab;
        /// <summary>タブが表示された時にプリセットツアーに切り替わったかどうか</summary>
        private bool isFirstVisibled = false;
        /// <summary>
        /// Format string from the "Other_Preset" resource; SetPresetList formats it with the
        /// 1-based preset number to label each combo box item.
        /// </summary>
        private string presetTitle = string.Empty;
        /// <summary>
        /// Index of the preset being edited on another tab, or -1 for none. When it equals the
        /// combo box selection, currentPresetInfo is used in place of the stored presetInfos entry
        /// throughout this class.
        /// </summary>
        private int currentPresetSettingIndex = -1;

        /// <summary>パノラマプレビューの枠の状態を設定</summary>
        public PresetSettingMasterControl.SetPanoramaPreviewFrameStatus SetPanoramaPreviewFrameStatus;
        /// <summary>プリセットの情報一覧</summary>
        private Selnevel.Common.Tools.PresetInfo[] presetInfos = null;
        /// <summary>プリセットツアーの情報</summary>
        private PresetTourInfo presetTourInfo = null;
        /// <summary>設定中のプリセット情報</summary>
        private PTZInfo currentPresetInfo = null;
        /// <summary>設定中のパノラマプレビューの位置</summary>
        private PTZInfo currentPanoramaPreviewPosition = null;
        /// <summary>稼動範囲の情報</summary>
        private MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>カメラ情報の取得</summary>
        public PresetSettingMasterControl.GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        /// <summary>リストの表示行数計算用タイマー</summary>
        private DispatcherTimer itemCalcTimer;
        /// <summary>リストに表示できる行数</summary>
        private int listViewItemCount;
        /// <summary>表示行数を計算済みかどうか</summary>
        private bool isExistItemCalc;

        /// <summary>カメラ情報取得用のパラメータ名配列</summary>
        private string[] cameraInfoParameters = {
            //c.1.zoom.d => 0
            "c.1.zoom.d",
            //c.1.zoom.limit.max => 1
            "c.1.zoom.limit.max",
            //c.1.pan.limit.min => 2
            "c.1.pan.limit.min",
            //c.1.pan.limit.max => 3
            "c.1.pan.limit.max",
            //c.1.tilt.limit.min => 4
            "c.1.tilt.limit.min",
            //c.1.tilt.limit.max => 5
            "c.1.tilt.limit.max"};

        /// <summary>カメラ情報取得用のパラメータの型配列</summary>
        private Type[] cameraInfoParametersType = {
            //c.1.zoom.d => 0
            typeof(Int32),
            //c.1.zoom.limit.max => 1
            typeof(Int32),
            //c.1.pan.limit.min => 2
            typeof(Int32),
            //c.1.pan.limit.max => 3
            typeof(Int32),
            //c.1.tilt.limit.min => 4
            typeof(Int32),
            //c.1.tilt.limit.max => 5
            typeof(Int32)};

        /// <summary>カメラ情報取得用のパラメータ</summary>
        private enum CameraInfoParameter
        {
            /// <summary>ズームデジタル境界焦点距離</summary>
            ZoomDigitalBoundary = 0,
            /// <summary>光学(+Digital)限界焦点距離</summary>
            ZoomLimitMax = 1,
            /// <summary>パン撮影範囲のCCD可動 水平Min</summary>
            PanLimitMin = 2,
            /// <summary>パン撮影範囲のCCD可動 水平Max</summary>
            PanLimitMax = 3,
            /// <summary>チルト撮影範囲のCCD可動 垂直Min</summary>
            TiltLimitMin = 4,
            /// <summary>チルト撮影範囲のCCD可動 垂直Max</summary>
            TiltLimitMax = 5
        }

        /// <summary>
        /// 稼動範囲の定義
        /// PanMin != Int32.MinValue
        /// &amp;&amp; PanMax != Int32.MinValue
        /// &amp;&amp; TiltMin != Int32.MinValue
        /// &amp;&amp; TiltMax != Int32.MinValue
        /// &amp;&amp; OpticalZoomMin != Int32.MinValue
        /// &amp;&amp; ZoomMax != Int32.MinValue
        /// </summary>
        protected class MovableAreaInfo
        {
            /// <summary>パン可動範囲最小値</summary>
            public int PanMin { get; set; }
            /// <summary>パン可動範囲最大値</summary>
            public int PanMax { get; set; }
            /// <summary>チルト可動範囲最小値</summary>
            public int TiltMin { get; set; }
            /// <summary>チルト可動範囲最大値</summary>
            public int TiltMax { get; set; }
            /// <summary>光学(+Digital)限界 最小値</summary>
            public int OpticalZoomMin { get; set; }
            /// <summary>光学(+Digital)限界 最大値</summary>
            public int ZoomMax { get; set; }

            /// <summary>最小値・最大値を全て設定しているか</summary>
            public bool IsFill
            {
                // True only after every limit has been replaced by a real camera value. Until
                // then, callers skip or fail the range checks.
                get
                {
                    // int.MinValue is the "not yet received" marker that the constructor sets. A
                    // camera value of exactly int.MinValue would therefore read as missing.
                    return PanMin != int.MinValue
                        && PanMax != int.MinValue
                        && TiltMin != int.MinValue
                        && TiltMax != int.MinValue
                        && OpticalZoomMin != int.MinValue
                        && ZoomMax != int.MinValue;
                }
            }

            /// <summary>
            /// Starts all six limits at the int.MinValue marker so IsFill stays false until
            /// CameraInformationCompleted has stored each one.
            /// </summary>
            public MovableAreaInfo()
            {
                PanMin = int.MinValue;
                PanMax = int.MinValue;
                TiltMin = int.MinValue;
                TiltMax = int.MinValue;
                OpticalZoomMin = int.MinValue;
                ZoomMax = int.MinValue;
            }
        }

        /// <summary>
        /// Builds the three option combo boxes from one-column DataTables whose "Member" column
        /// holds the localized labels. A row's position is the stored value: auto tour 0 to 2,
        /// pan/tilt speed 0 to 2 (slow, normal, fast), zoom speed 0 to 1 (slow, fast).
        /// SetPresetTourInfo and GetCurrentPresetTourMemberSetting rely on this index-to-value
        /// mapping.
        /// </summary>
        public PresetTourSettingControl()
        {
            InitializeComponent();

            presetTitle = (string)this.FindResource("Other_Preset");
            
            DataTable autoPresetTourTable = new DataTable("AutoPresetTourList");
            autoPresetTourTable.Columns.Add("Member", typeof(string));
            // Row 0 is the mode under which Control_ComboBox_AutoPresetTour_SelectionChanged
            // disables the editing panel.
            autoPresetTourTable.Rows.Add((string)this.FindResource("Other_AutoPresetTourNoUse"));
            autoPresetTourTable.Rows.Add((string)this.FindResource("Other_AutoPresetTourConnectedViewer"));
            autoPresetTourTable.Rows.Add((string)this.FindResource("Other_AutoPresetTourEveryTime"));
            Control_ComboBox_AutoPresetTour.ItemsSource = autoPresetTourTable.DefaultView;
            Control_ComboBox_AutoPresetTour.DisplayMemberPath = "Member";
            Control_ComboBox_AutoPresetTour.SelectedIndex = 0;

            DataTable tiltSpeedTable = new DataTable("FocusList");
            tiltSpeedTable.Columns.Add("Member", typeof(string));
            tiltSpeedTable.Rows.Add((string)this.FindResource("Other_PTZSpeedSlow"));
            tiltSpeedTable.Rows.Add((string)this.FindResource("Other_PTZSpeedNormal"));
            tiltSpeedTable.Rows.Add((string)this.FindResource("Other_PTZSpeedFast"));
            Control_ComboBox_PanTiltSpeed.ItemsSource = tiltSpeedTable.DefaultView;
            Control_ComboBox_PanTiltSpeed.DisplayMemberPath = "Member";
            Control_ComboBox_PanTiltSpeed.SelectedIndex = 0;

            DataTable zoomSpeedTable = new DataTable("FocusList");
            zoomSpeedTable.Columns.Add("Member", typeof(string));
            zoomSpeedTable.Rows.Add((string)this.FindResource("Other_PTZSpeedSlow"));
            zoomSpeedTable.Rows.Add((string)this.FindResource("Other_PTZSpeedFast"));
            Control_ComboBox_ZoomSpeed.ItemsSource = zoomSpeedTable.DefaultView;
            Control_ComboBox_ZoomSpeed.DisplayMemberPath = "Member";
            Control_ComboBox_ZoomSpeed.SelectedIndex = 0;

            // A 1 ms timer polls until the selected list row has been generated and laid out, so
            // TimerTick can read its real height.
            this.itemCalcTimer = new DispatcherTimer();
            this.itemCalcTimer.Interval = TimeSpan.FromMilliseconds(1);
            this.itemCalcTimer.Tick += new EventHandler(TimerTick);
        }

        /// <summary>
        /// カメラ情報取得コールバック
        /// </summary>
        /// <param name="cameraInfo">取得したカメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Reads the six limit values through the host delegate. The result array is indexed in
            // the same order as cameraInfoParameters, cameraInfoParametersType and
            // CameraInfoParameter, so those three must stay aligned. Entries that are null or not
            // int are skipped and keep their previous value, or the int.MinValue marker if none
            // has arrived yet.
            if (this.GetLastCameraInformationArray != null)
            {
                CameraInformation.CameraOperator[] Operators;
                var infoValues = this.GetLastCameraInformationArray.Invoke(cameraInfo, this.cameraInfoParameters, this.cameraInfoParametersType, out Operators);
                for (int i = 0; i < infoValues.Length; i++)
                {
                    //データ取得に失敗している場合、次の処理へ
                    if (infoValues[i] == null)
                    {
                        continue;
                    }
                    // The loop index is cast straight to the enum; an index past TiltLimitMax
                    // matches no case and is ignored.
                    switch((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ZoomDigitalBoundary:
                            if (infoValues[i] is int)
                            {
                                // The digital zoom boundary becomes the lower zoom limit, so
                                // IsIntoMovableArea treats any zoom below it as out of range.
                                this.movableAreaInfo.OpticalZoomMin = (int)infoValues[i];
                            }
                            break;
                        case CameraInfoParameter.ZoomLimitMax:
                            if (infoValues[i] is int)
                            {
                                this.movableAreaInfo.ZoomMax = (int)infoValues[i];
                            }
                            break;
                        case CameraInfoParameter.PanLimitMin:
                            if (infoValues[i] is int)
                            {
                                this.movableAreaInfo.PanMin = (int)infoValues[i];
                            }
                            break;
                        case CameraInfoParameter.PanLimitMax:
                            if (infoValues[i] is int)
                            {
                                this.movableAreaInfo.PanMax = (int)infoValues[i];
                            }
                            break;
                        case CameraInfoParameter.TiltLimitMin:
                            if (infoValues[i] is int)
                            {
                                this.movableAreaInfo.TiltMin = (int)infoValues[i];
                            }
                            break;
                        case CameraInfoParameter.TiltLimitMax:
                            if (infoValues[i] is int)
                            {
                                this.movableAreaInfo.TiltMax = (int)infoValues[i];
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// プリセット情報を設定する
        /// </summary>
        /// <param name="presetList">プリセットの情報</param>
        public void SetPresetList(PresetInfo[] presetList)
        {
            // A null list is ignored and leaves the current presets and combo box untouched.
            if (presetList == null)
            {
                return;
            }
            
            // On the first call only, one combo box item is created per preset, with item index
            // i-1 standing for preset number i. Selecting index 0 raises the selection handler,
            // which refreshes the preview and buttons.
            if (this.presetInfos == null)
            {
                this.presetInfos = presetList;
                for (int i = 1; i <= presetList.Length; i++)
                {
                    Control_ComboBox_Preset.Items.Add(new ComboBoxItem() { Content = string.Format(presetTitle, i) });
                }

                Control_ComboBox_Preset.SelectedIndex = 0;
                return;
            }
            else
            {
                // Later calls replace only the data; the combo box items built on the first call
                // are kept. The other-tab edit state is cleared, then item colours, the Preview
                // button and the panorama frame are recomputed from the new presets.
                this.presetInfos = presetList;
                this.currentPresetSettingIndex = -1;
                this.currentPresetInfo = null;
                this.currentPanoramaPreviewPosition = null;
                this.ChangeTourListCtrlColor();
                this.SetPreviewStatus();
                this.ChangePanoramaPreview();
            }
        }

        /// <summary>
        /// 稼動範囲内に収まっているかをチェック
        /// </summary>
        /// <param name="info">PTZ情報</param>
        /// <returns>稼動範囲内ならtrue、範囲外ならfalse</returns>
        private bool IsIntoMovableArea(PTZInfo info)
        {
            // Inclusive bounds on all three axes; info must not be null because its properties are
            // read directly. Before the limits arrive, each max is int.MinValue, so ordinary
            // positions fail the check.
            if (this.movableAreaInfo.PanMin <= info.Pan
                && info.Pan <= this.movableAreaInfo.PanMax
                && this.movableAreaInfo.TiltMin <= info.Tilt
                && info.Tilt <= this.movableAreaInfo.TiltMax
                && this.movableAreaInfo.OpticalZoomMin <= info.Zoom
                && info.Zoom <= this.movableAreaInfo.ZoomMax)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Computes two positions. setPtz is the position whose axes are range-checked and decides
        /// the Preview button. previewPtz is what the panorama frame is moved to. With no combo box
        /// selection, both stay as freshly constructed PTZInfo objects.
        /// </summary>
        private void SetPreviewStatus()
        {
            var previewPtz = new PTZInfo();
            var setPtz = new PTZInfo();
            if (this.Control_ComboBox_Preset.SelectedIndex > -1)
            {
                // The other tab's edited position is used only when limits are known, the same
                // preset is selected there, and both of its positions were supplied by TabChanged.
                var isSetCurrentPTZ = this.movableAreaInfo.IsFill && this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex
                    && this.currentPanoramaPreviewPosition != null && this.currentPresetInfo != null;
                if (isSetCurrentPTZ)
                {
                    setPtz.Copy(this.currentPresetInfo);
                }
                else
                {
                    if (this.presetInfos != null
                        && this.presetInfos.Length > this.Control_ComboBox_Preset.SelectedIndex
                        && this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex] != null)
                    {
                        // For a stored preset, the frame gets the unclamped stored position,
                        // copied before the range checks below.
                        setPtz.Copy(this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]);
                        previewPtz.Copy(setPtz);
                    }
                }

                // Each axis outside its limit is replaced by the int.MinValue marker. Example:
                // with pan limits -170 to 170, a pan of 200 becomes int.MinValue and the Preview
                // button is disabled. Before limits arrive, every max is int.MinValue, so any
                // larger value is marked.
                if (setPtz.Pan > this.movableAreaInfo.PanMax || setPtz.Pan < this.movableAreaInfo.PanMin)
                {
                    setPtz.Pan = Int32.MinValue;
                }
                if (setPtz.Tilt > this.movableAreaInfo.TiltMax || setPtz.Tilt < this.movableAreaInfo.TiltMin)
                {
                    setPtz.Tilt = Int32.MinValue;
                }
                if (setPtz.Zoom > this.movableAreaInfo.ZoomMax || setPtz.Zoom < this.movableAreaInfo.OpticalZoomMin)
                {
                    setPtz.Zoom = Int32.MinValue;
                }

                if (isSetCurrentPTZ)
                {
                    // If any edited axis is out of range, the frame falls back to the other tab's
                    // panorama position instead of the edited preset.
                    if (setPtz.Pan == Int32.MinValue
                        || setPtz.Tilt == Int32.MinValue
                        || setPtz.Zoom == Int32.MinValue)
                    {
                        previewPtz.Copy(this.currentPanoramaPreviewPosition);
                    }
                    else
                    {
                        previewPtz.Copy(setPtz);
                    }
                }
            }

            if (this.SetPanoramaPreviewFramePosition != null)
            {
                this.SetPanoramaPreviewFramePosition.Invoke(previewPtz);
            }

            // Preview is allowed only when all three axes survived the range checks.
            this.Control_Button_Preview.IsEnabled = (setPtz.Pan != Int32.MinValue
                && setPtz.Tilt != Int32.MinValue
                && setPtz.Zoom != Int32.MinValue);
        }

        /// <summary>
        /// Refreshes preview and buttons for the new preset. The panorama frame is updated only
        /// after TabChanged has run at least once.
        /// </summary>
        private void Control_ComboBox_Preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetPreviewStatus();
            this.SetPresetTourListButtonsStatus();
            if (this.isFirstVisibled)
            {
                this.ChangePanoramaPreview();
            }
        }

        /// <summary>
        /// Greys out combo box items whose preset, or its other-tab edited version, lies outside
        /// the limits, and paints the rest black. Nothing is done until the limits are known. This
        /// assumes one combo box item per presetInfos entry, as built by SetPresetList.
        /// </summary>
        private void ChangeTourListCtrlColor()
        {
            if (!this.movableAreaInfo.IsFill)
            {
                return;
            }
            for (int i = 0; i < this.presetInfos.Length; i++)
            {
                Brush brush = Brushes.Black;
                PTZInfo info = (this.currentPresetSettingIndex == i) ? this.currentPresetInfo : this.presetInfos[i];
                if (!this.IsIntoMovableArea(info))
                {
                    brush = Brushes.Gray;
                }
                ((ComboBoxItem)this.Control_ComboBox_Preset.Items[i]).Foreground = brush;
            }
        }

        /// <summary>
        /// プレビューボタンを押したら、実行する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // Preview itself is carried out by the host through the DoPreview delegate.
            if (this.DoPreview != null)
            {
                this.DoPreview();
            }
        }

        /// <summary>
        /// Loads a stored tour and keeps it as the baseline that
        /// IsInputEffectiveValueAndModificationSetting compares against. A null tour is ignored.
        /// </summary>
        public void SetPresetTourInfo(PresetTourInfo tourInfo)
        {
            if (tourInfo == null)
            {
                return;
            }
            this.presetTourInfo = tourInfo;
            // An auto-tour value with no matching combo box row falls back to 0.
            this.Control_ComboBox_AutoPresetTour.SelectedIndex = 
                (this.Control_ComboBox_AutoPresetTour.Items.Count > this.presetTourInfo.AutoPresetTour) ? this.presetTourInfo.AutoPresetTour : 0;
            this.Control_ListView_PresetTour.Items.Clear();
            if (this.presetTourInfo.PresetTourSchedule != null)
            {
                for (int i = 0; i < this.presetTourInfo.PresetTourSchedule.Length; i++)
                {
                    if (this.presetTourInfo.PresetTourSchedule[i] != null)
                    {
                        // PresetNumber is 1-based and the combo box is 0-based. For example,
                        // preset 5 maps to item 4.
                        var presetIndexer = this.presetTourInfo.PresetTourSchedule[i].PresetNumber - 1;
                        var tiltSpeedIndexer = this.presetTourInfo.PresetTourSchedule[i].PanTiltSpeed;
                        var zoomSpeedIndexer = this.presetTourInfo.PresetTourSchedule[i].ZoomSpeed;

                        // A stop is loaded only if its preset and both speed indexes name existing
                        // combo box rows with text. Any other stop is left out. The list then
                        // holds fewer stops than the baseline, so the save button reports a
                        // change.
                        if (presetIndexer >= 0 && this.Control_ComboBox_Preset.Items.Count > presetIndexer
                            && this.Control_ComboBox_Preset.Items[presetIndexer] != null
                            && ((ComboBoxItem)this.Control_ComboBox_Preset.Items[presetIndexer]).Content.ToString().Length > 0
                            && this.Control_ComboBox_PanTiltSpeed.Items.Count > tiltSpeedIndexer
                            && this.Control_ComboBox_PanTiltSpeed.Items[tiltSpeedIndexer] != null
                            && ((DataRowView)this.Control_ComboBox_PanTiltSpeed.Items[tiltSpeedIndexer]).Row.ItemArray.Length > 0
                            && this.Control_ComboBox_ZoomSpeed.Items.Count > zoomSpeedIndexer
                            && this.Control_ComboBox_ZoomSpeed.Items[zoomSpeedIndexer] != null
                            && ((DataRowView)this.Control_ComboBox_ZoomSpeed.Items[zoomSpeedIndexer]).Row.ItemArray.Length > 0)
                        {
                            // Display strings are taken from the combo boxes, so they follow the
                            // current localization rather than anything stored in the tour.
                            PresetTourMember member = new PresetTourMember()
                            {
                                PresetNumber = this.presetTourInfo.PresetTourSchedule[i].PresetNumber,
                                PresetName = ((ComboBoxItem)this.Control_ComboBox_Preset.Items[presetIndexer]).Content.ToString(),
                                PanTiltSpeed = this.presetTourInfo.PresetTourSchedule[i].PanTiltSpeed,
                                PanTiltSpeedString = (string)((DataRowView)this.Control_ComboBox_PanTiltSpeed.Items[tiltSpeedIndexer]).Row.ItemArray[0],
                                ZoomSpeed = this.presetTourInfo.PresetTourSchedule[i].ZoomSpeed,
                                ZoomSpeedString = (string)((DataRowView)this.Control_ComboBox_ZoomSpeed.Items[zoomSpeedIndexer]).Row.ItemArray[0],
                                PauseTime = this.presetTourInfo.PresetTourSchedule[i].PauseTime
                            };
                            this.Control_ListView_PresetTour.Items.Add(member);
                        }
                    }
                }
                // When every row fits in the visible area, the list is scrolled back to the first
                // row. This applies only after TimerTick has measured the row count.
                if (this.isExistItemCalc && this.Control_ListView_PresetTour.Items.Count > 0 && this.Control_ListView_PresetTour.Items.Count <= this.listViewItemCount)
                {
                    this.Control_ListView_PresetTour.ScrollIntoView(this.Control_ListView_PresetTour.Items.GetItemAt(0));
                }
            }
            this.SetPresetTourListButtonsStatus();
        }

        /// <summary>
        /// Copies the selected stop back into the editors. Setting the preset combo box raises its
        /// own handler. The row-height measurement is started once, on the first selection.
        /// </summary>
        private void Control_ListView_PresetTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Control_ListView_PresetTour.SelectedItem != null)
            {
                // Converts the 1-based preset number back to the combo box index.
                this.Control_ComboBox_Preset.SelectedIndex = ((PresetTourMember)this.Control_ListView_PresetTour.SelectedItem).PresetNumber - 1;
                this.Control_ComboBox_PanTiltSpeed.SelectedIndex = ((PresetTourMember)this.Control_ListView_PresetTour.SelectedItem).PanTiltSpeed;
                this.Control_ComboBox_ZoomSpeed.SelectedIndex = ((PresetTourMember)this.Control_ListView_PresetTour.SelectedItem).ZoomSpeed;
                this.Control_Slider_PauseTime.Value = ((PresetTourMember)this.Control_ListView_PresetTour.SelectedItem).PauseTime;
                this.Control_ListView_PresetTour.ScrollIntoView(this.Control_ListView_PresetTour.SelectedItem);
                if (this.isExistItemCalc == false && this.itemCalcTimer.IsEnabled == false)
                {
                    this.itemCalcTimer.Start();
                }
            }
            this.SetPresetTourListButtonsStatus();
            this.ChangePanoramaPreview();
        }

        /// <summary>
        /// Waits until the selected row exists and has a height, then derives how many rows fit.
        /// Example: list 300, header 25, row 25 gives (300-25)/25 - 0.5 = 10.5, truncated to 10.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            ListViewItem selectedItem = (ListViewItem)this.Control_ListView_PresetTour.ItemContainerGenerator.ContainerFromIndex(Control_ListView_PresetTour.SelectedIndex);
            if (selectedItem == null)
            {
                // 選択が外れた場合は次の選択まで止め、行が未生成の場合は次の Tick を待つ
                if (this.Control_ListView_PresetTour.SelectedIndex < 0)
                {
                    this.itemCalcTimer.Stop();
                }
                // Returning leaves the timer running, so the next tick tries again.
                return;
            }
            double itemHeight = selectedItem.ActualHeight;

            if (itemHeight == 0.0)
            {
                return;
            }
            // Stopping here and setting isExistItemCalc means the measurement runs only once.
            this.itemCalcTimer.Stop();
            this.listViewItemCount = (int)((Control_ListView_PresetTour.ActualHeight - Control_ListViewColumnHeader_Preset.ActualHeight) / itemHeight - 0.5);
            this.isExistItemCalc = true;
        }

        /// <summary>
        /// Up needs a selection that is not the first row, Down one that is not the last, and
        /// Remove any selection. Add needs fewer than 20 stops and, once limits are known, a chosen
        /// preset within range. Edit needs a list selection and a preset within range, and that
        /// check is applied even before limits arrive. The save button state is refreshed last.
        /// </summary>
        private void SetPresetTourListButtonsStatus()
        {
            this.Control_Button_Up.IsEnabled = (this.Control_ListView_PresetTour.SelectedIndex > 0);
            this.Control_Button_Down.IsEnabled = (this.Control_ListView_PresetTour.SelectedIndex > -1 &&
                this.Control_ListView_PresetTour.SelectedIndex != this.Control_ListView_PresetTour.Items.Count - 1);
            this.Control_Button_Remove.IsEnabled = (this.Control_ListView_PresetTour.Items.Count > 0 && this.Control_ListView_PresetTour.SelectedIndex > -1);
            if (!this.movableAreaInfo.IsFill)
            {
                this.Control_Button_Add.IsEnabled =
                    (this.Control_ListView_PresetTour.Items.Count < MAXIMUM_PRESET_TOUR_ITEMS_COUNT);
            }
            else
            {
                this.Control_Button_Add.IsEnabled = (this.Control_ListView_PresetTour.Items.Count < MAXIMUM_PRESET_TOUR_ITEMS_COUNT
                    && this.IsIntoMovableArea((this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex) ? this.currentPresetInfo : this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]));
            }
            if (this.Control_ListView_PresetTour.SelectedIndex > -1)
            {
                this.Control_Button_Edit.IsEnabled = this.IsIntoMovableArea((this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex) ? this.currentPresetInfo : this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]);
            }
            else
            {
                this.Control_Button_Edit.IsEnabled = false;
            }
            this.SetSaveButtonStatus();
        }

        /// <summary>
        /// Moves the selected stop one row up. The SelectionChanged handler is detached during the
        /// remove, insert and reselect steps, so the transient selections do not reload the editors
        /// or move the preview. Buttons are then updated by hand before reattaching.
        /// </summary>
        private void Control_Button_Up_Click(object sender, RoutedEventArgs e)
        {
            int index = this.Control_ListView_PresetTour.SelectedIndex;
            if (index > 0 && this.Control_ListView_PresetTour.SelectedItem != null)
            {
                PresetTourMember item = (PresetTourMember)this.Control_ListView_PresetTour.SelectedItem;
                this.Control_ListView_PresetTour.SelectionChanged -= this.Control_ListView_PresetTour_SelectionChanged;
                this.Control_ListView_PresetTour.Items.RemoveAt(index);
                this.Control_ListView_PresetTour.Items.Insert(index - 1, item);
                this.Control_ListView_PresetTour.SelectedIndex = index - 1;
                this.Control_ListView_PresetTour.ScrollIntoView(this.Control_ListView_PresetTour.SelectedItem);
                this.SetPresetTourListButtonsStatus();
                this.Control_ListView_PresetTour.SelectionChanged += this.Control_ListView_PresetTour_SelectionChanged;
            }
        }

        /// <summary>
        /// Mirror of the Up handler: it moves the stop one row down and is refused on the last row.
        /// </summary>
        private void Control_Button_Down_Click(object sender, RoutedEventArgs e)
        {
            int index = this.Control_ListView_PresetTour.SelectedIndex;
            if (index > -1 && index != (this.Control_ListView_PresetTour.Items.Count - 1) && this.Control_ListView_PresetTour.SelectedItem != null)
            {
                PresetTourMember item = (PresetTourMember)this.Control_ListView_PresetTour.SelectedItem;
                this.Control_ListView_PresetTour.SelectionChanged -= this.Control_ListView_PresetTour_SelectionChanged;
                this.Control_ListView_PresetTour.Items.RemoveAt(index);
                this.Control_ListView_PresetTour.Items.Insert(index + 1, item);
                this.Control_ListView_PresetTour.SelectedIndex = index + 1;
                this.Control_ListView_PresetTour.ScrollIntoView(this.Control_ListView_PresetTour.SelectedItem);
                this.SetPresetTourListButtonsStatus();
                this.Control_ListView_PresetTour.SelectionChanged += this.Control_ListView_PresetTour_SelectionChanged;
            }
        }

        /// <summary>
        /// After removal, the same position stays selected, or the new last row if the removed row
        /// was last; an emptied list ends at -1. The handler stays attached, so the editors reload
        /// from the new selection.
        /// </summary>
        private void Control_Button_Remove_Click(object sender, RoutedEventArgs e)
        {
            int index = this.Control_ListView_PresetTour.SelectedIndex;
            if (index > -1)
            {
                this.Control_ListView_PresetTour.Items.RemoveAt(index);
                if (index < Control_ListView_PresetTour.Items.Count)
                {
                    this.Control_ListView_PresetTour.SelectedIndex = index;
                }
                else
                {
                    this.Control_ListView_PresetTour.SelectedIndex = Control_ListView_PresetTour.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Appends the editor values as a new stop and selects it. That selection raises the list
        /// handler, which updates buttons and disables Add at 20 stops.
        /// </summary>
        private void Control_Button_Add_Click(object sender, RoutedEventArgs e)
        {
            PresetTourMember item = this.GetCurrentPresetTourMemberSetting();
            if (item != null)
            {
                this.Control_ListView_PresetTour.Items.Add(item);
                this.Control_ListView_PresetTour.SelectedIndex = this.Control_ListView_PresetTour.Items.Count - 1;
            }
        }

        /// <summary>
        /// Replaces the selected stop in place with the editor values and keeps it selected.
        /// </summary>
        private void Control_Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            int index = this.Control_ListView_PresetTour.SelectedIndex;
            if (index > -1)
            {
                PresetTourMember item = this.GetCurrentPresetTourMemberSetting();
                if (item != null)
                {
                    this.Control_ListView_PresetTour.Items.RemoveAt(index);
                    this.Control_ListView_PresetTour.Items.Insert(index, item);
                    this.Control_ListView_PresetTour.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Builds a stop from the editors. PresetNumber is the combo box index plus 1, mirroring
        /// SetPresetTourInfo. The speed values are the combo box indexes and the display strings
        /// are their texts. Returns null if any combo box has no selection or the pause is
        /// negative.
        /// </summary>
        private PresetTourMember GetCurrentPresetTourMemberSetting()
        {
            if (this.Control_ComboBox_Preset.SelectedIndex > -1
                && this.Control_ComboBox_PanTiltSpeed.SelectedIndex > -1
                && this.Control_ComboBox_ZoomSpeed.SelectedIndex > -1
                && (int)this.Control_Slider_PauseTime.Value > -1)
            {
                return new PresetTourMember()
                {
                    PresetName = this.Control_ComboBox_Preset.Text,
                    PresetNumber = this.Control_ComboBox_Preset.SelectedIndex + 1,
                    PanTiltSpeedString = this.Control_ComboBox_PanTiltSpeed.Text,
                    PanTiltSpeed = this.Control_ComboBox_PanTiltSpeed.SelectedIndex,
                    ZoomSpeedString = this.Control_ComboBox_ZoomSpeed.Text,
                    ZoomSpeed = this.Control_ComboBox_ZoomSpeed.SelectedIndex,
                    PauseTime = (int)this.Control_Slider_PauseTime.Value
                };
            }
            return null;
        }

        private void Control_ComboBox_AutoPresetTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Auto-tour row 0 disables the whole preset editing panel.
            this.Control_StackPanel_PresetSettingMain.IsEnabled = !(this.Control_ComboBox_AutoPresetTour.SelectedIndex == 0);
            this.SetPresetTourListButtonsStatus();
        }

        /// <summary>
        /// Text that does not parse becomes 0, then the value is clamped to the slider's minimum
        /// and maximum and written back. Text above the maximum is replaced by the maximum.
        /// </summary>
        private void Control_Commoncontrol_PauseTimeNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            int sliderValue = 0;
            int.TryParse(this.Control_Commoncontrol_PauseTimeNumericTextBox.Text, out sliderValue);
            sliderValue = Math.Max(sliderValue, (int)this.Control_Slider_PauseTime.Minimum);
            sliderValue = Math.Min(sliderValue, (int)this.Control_Slider_PauseTime.Maximum);
            this.Control_Commoncontrol_PauseTimeNumericTextBox.Text = sliderValue.ToString();
        }

        private void Control_Slider_PauseTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Snaps the pause time down to a multiple of 5: 17.8 truncates to 17, 17/5 = 3, 3*5 =
            // 15. The assignment raises this handler again, but the second pass computes the same
            // value, so it stops there.
            this.Control_Slider_PauseTime.Value = (int)this.Control_Slider_PauseTime.Value / 5 * 5;
        }

        /// <summary>
        /// 編集したプリセットの情報を取得する
        /// </summary>
        /// <returns>目的のプリセット情報</returns>
        public PTZInfo GetCurrentPresetInfo()
        {
            // Returns the other tab's edited preset when it is the one selected, otherwise the
            // stored preset. Returns null with no selection or an index past the stored array.
            if (this.Control_ComboBox_Preset.SelectedIndex > -1)
            {
                if (this.Control_ComboBox_Preset.SelectedIndex == this.currentPresetSettingIndex)
                {
                    return this.currentPresetInfo;
                }
                else if (this.presetInfos != null
                    && this.presetInfos.Length > this.Control_ComboBox_Preset.SelectedIndex)
                {
                    return this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex];
                }
            }
            return null;
        }

        private void SetSaveButtonStatus()
        {
            if (this.SetEnableSaveButton != null)
            {
                // The second argument tells the host whether the tour differs from the loaded
                // baseline.
                this.SetEnableSaveButton(false, this.IsInputEffectiveValueAndModificationSetting());
            }
        }

        /// <summary>
        /// Reports a change when the auto-tour mode differs, when the stop count differs from the
        /// baseline, when any stop's preset, speeds or pause differ, or when a baseline stop has
        /// IsRound set. Null baseline stops are skipped. With no baseline loaded, the result is
        /// false.
        /// </summary>
        private bool IsInputEffectiveValueAndModificationSetting()
        {
            if (this.presetTourInfo != null)
            {
                if (this.presetTourInfo.AutoPresetTour != this.Control_ComboBox_AutoPresetTour.SelectedIndex)
                {
                    return true;
                }
                if (this.presetTourInfo.PresetTourSchedule == null)
                {
                    if (this.Control_ListView_PresetTour.Items.Count > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (this.presetTourInfo.PresetTourSchedule.Length != this.Control_ListView_PresetTour.Items.Count)
                    {
                        return true;
                    }
                    for (int i = 0; i < this.presetTourInfo.PresetTourSchedule.Length; i++)
                    {
                        if (this.presetTourInfo.PresetTourSchedule[i] != null)
                        {
                            PresetTourMember currentInfo = this.presetTourInfo.PresetTourSchedule[i];
                            PresetTourMember item = (PresetTourMember)this.Control_ListView_PresetTour.Items.GetItemAt(i);

                            if (currentInfo.PresetNumber != item.PresetNumber
                                || currentInfo.PanTiltSpeed != item.PanTiltSpeed
                                || currentInfo.ZoomSpeed != item.ZoomSpeed
                                || currentInfo.PauseTime != item.PauseTime
                                || currentInfo.IsRound)
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Returns null when the host has not assigned SetSelectedSettingTab. Otherwise it returns
        /// a new tour holding the list's stops in display order. PresetTourSchedule is left unset
        /// when the list is empty.
        /// </summary>
        public PresetTourInfo GetCurrentPresetTourInfo()
        {
            if (this.SetSelectedSettingTab != null)
            {
                PresetTourInfo info = new PresetTourInfo();
                info.AutoPresetTour = this.Control_ComboBox_AutoPresetTour.SelectedIndex;
                if (this.Control_ListView_PresetTour.Items.Count > 0)
                {
                    info.PresetTourSchedule = new PresetTourMember[Control_ListView_PresetTour.Items.Count];
                    for (int i = 0; i < this.Control_ListView_PresetTour.Items.Count; i++)
                    {
                        info.PresetTourSchedule[i] = (PresetTourMember)this.Control_ListView_PresetTour.Items.GetItemAt(i);
                    }
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Called when this tab is shown. It records the other tab's edit state, then recomputes
        /// the Preview button, item colours, panorama frame and list buttons. From now on, combo
        /// box changes also move the frame.
        /// </summary>
        public void TabChanged(int presetSettingIndex, PTZInfo presetInfo, PTZInfo panoramaPreviewPosition)
        {
            this.isFirstVisibled = true;
            this.currentPresetSettingIndex = presetSettingIndex;
            this.currentPresetInfo = presetInfo;
            this.currentPanoramaPreviewPosition = panoramaPreviewPosition;
            this.SetPreviewStatus();
            this.ChangeTourListCtrlColor();
            this.ChangePanoramaPreview();
            this.SetPresetTourListButtonsStatus();
        }

        /// <summary>
        /// Shows the panorama frame only when the selected preset, or its edited version, is within
        /// the limits. Before the limits arrive, the frame is hidden for ordinary positions. The
        /// visibility flag goes to the host through SetPanoramaPreviewFrameStatus.
        /// </summary>
        private void ChangePanoramaPreview()
        {
            bool isView = false;
            if (this.IsIntoMovableArea(
                (this.currentPresetSettingIndex == this.Control_ComboBox_Preset.SelectedIndex) ? this.currentPresetInfo : this.presetInfos[this.Control_ComboBox_Preset.SelectedIndex]))
            {
                isView = true;
            }
            if (this.SetPanoramaPreviewFrameStatus != null)
            {
                this.SetPanoramaPreviewFrameStatus(isView);
            }
        }
    }
}
