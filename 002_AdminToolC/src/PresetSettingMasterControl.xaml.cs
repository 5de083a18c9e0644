/*
 * Coordinates the preset tab, the preset tour tab and a shared panorama view inside one tab
 * control. The constructor connects the children through delegates, so position and frame updates
 * reach the panorama only from the selected tab, and panorama frame changes reach only the preset
 * tab. The page drives the control from outside with lists, tour info, camera information and the
 * save result, and receives reload and save requests through events. Per-tab modification flags
 * decide whether Save is enabled for the selected tab and whether App sees every setting as saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Preset
{
    /// <summary>
    /// プリセット設定のまとめ役: パノラマ、プリセットのタブ、プリセットツアーのタブ、保存と再読み込みのボタン
    /// 子コントロールどうしをつなぎ、保存・再読み込みをページに依頼する。
    /// </summary>
    public partial class PresetSettingMasterControl : UserControl
    {
        #region デリゲート

        /// <summary>設定の再読み込み(presetIndex が -1 ならホームポジション)</summary>
        public delegate void ReloadPresetSettingDelegate(int presetIndex);

        /// <summary>プリセットの保存(presetIndex が -1 ならホームポジション)</summary>
        public delegate void SavePresetSettingDelegate(PTZInfo info, int presetIndex);

        /// <summary>プリセットツアーの保存</summary>
        public delegate void SavePresetTourSettingDelegate(PresetTourInfo presetTourInfo);

        /// <summary>カメラ情報の値の取得</summary>
        public delegate object[] GetLastCameraInformationArrayDelegate(CameraInformation cameraInfo, string[] items, Type[] types, out CameraInformation.CameraOperator[] operators);

        /// <summary>見え方確認(プレビュー)</summary>
        public delegate void PreviewCameraDelegate();

        /// <summary>保存ボタンの状態(isPresetSetting: プリセットのタブからか、isEnabled: 有効で変更があるか)</summary>
        public delegate void SetEnableSaveButtonDelegate(bool isPresetSetting, bool isEnabled);

        /// <summary>パノラマのプレビュー枠の位置</summary>
        public delegate void SetPanoramaPreviewFramePositionDelegate(PTZInfo info);

        /// <summary>タブの選択(真ならプリセットのタブ)</summary>
        public delegate void SetSelectedSettingTabDelegate(bool isPresetSetting);

        /// <summary>パノラマのプレビュー枠の表示</summary>
        public delegate void SetPanoramaPreviewFrameStatus(bool isView);

        #endregion

        #region イベント・メンバ

        /// <summary>設定の再読み込みの依頼</summary>
        public event ReloadPresetSettingDelegate ReloadPresetSetting;

        /// <summary>プリセットの保存の依頼</summary>
        public event SavePresetSettingDelegate SavePresetSetting;

        /// <summary>プリセットツアーの保存の依頼</summary>
        public event SavePresetTourSettingDelegate SavePresetTourSetting;

        /// <summary>プレビューのための制御権の要求</summary>
        public CameraControl.ClaimControlRightDelegate ClaimControlRight;

        /// <summary>プレビューのカメラ制御</summary>
        public CameraControl.ControlCameraDelegate ControlCamera;

        /// <summary>プリセットのタブに保存していない変更があるか</summary>
        private bool isPresetModified;

        /// <summary>プリセットツアーのタブに保存していない変更があるか</summary>
        private bool isPresetTourModified;

        #endregion

        /// <summary>
        /// コンストラクタ: 子コントロールどうしをつなぐ
        /// </summary>
        public PresetSettingMasterControl()
        {
            this.InitializeComponent();

            PresetSettingControl preset = this.Control_UserControl_PresetSetting;
            PresetTourSettingControl tour = this.Control_UserControl_PresetTourSetting;
            PresetSettingPanoramaControl panorama = this.Control_UserControl_PresetSettingPanorama;

            preset.SavePresetSetting = this.RegistPresetSetting;
            preset.DoPreview = this.Preview;
            preset.SetEnableSaveButton = this.SetEnableSaveButton;
            preset.SetSelectedSettingTab = this.SetSelectedSettingTab;
            // Preset positions move the panorama frame only while the preset tab is selected; the
            // tour wiring below mirrors this for the tour tab.
            preset.SetPanoramaPreviewFramePosition += info => { if (this.IsPresetSetting) panorama.SetPreviewFrame(info); };
            tour.DoPreview = this.Preview;
            tour.SetEnableSaveButton = this.SetEnableSaveButton;
            tour.SetSelectedSettingTab = this.SetSelectedSettingTab;
            tour.SetPanoramaPreviewFramePosition += info => { if (!this.IsPresetSetting) panorama.SetPreviewFrame(info); };
            // Frame visibility requests are honoured only from the tour tab; when the preset tab
            // is selected, SelectionChanged shows the frame instead.
            tour.SetPanoramaPreviewFrameStatus = isView => { if (!this.IsPresetSetting) panorama.SetPreviewStatus(isView); };
            // The panorama reads the active tab through this callback.
            panorama.IsPresetMode = () => this.IsPresetSetting;
            // Frame changes in the panorama update the preset tab's PTZ values only while that tab
            // is selected; the tour tab never receives them.
            panorama.ChangePreviewFrameCompleted += info => { if (this.IsPresetSetting) preset.SetPTZValue(info); };
            this.Control_TabControl_Setting.SelectionChanged += this.Control_TabControl_Setting_SelectionChanged;
        }

        #region プロパティ

        /// <summary>プリセットのタブを選択しているか</summary>
        private bool IsPresetSetting
        {
            // Any selection other than the tour item, including none, counts as the preset tab.
            get { return this.Control_TabControl_Setting.SelectedItem != this.Control_TabItem_PresetTourSetting; }
        }

        /// <summary>カメラ情報の値の取得(両方のタブに渡す)</summary>
        public GetLastCameraInformationArrayDelegate GetLastCameraInformationArray
        {
            // The getter returns the preset tab's delegate, while the setter gives both tabs the
            // same one.
            get { return this.Control_UserControl_PresetSetting.GetLastCameraInformationArray; }
            set
            {
                this.Control_UserControl_PresetSetting.GetLastCameraInformationArray = value;
                this.Control_UserControl_PresetTourSetting.GetLastCameraInformationArray = value;
            }
        }

        #endregion

        #region ページからの呼び出し

        /// <summary>
        /// プリセット、ホームポジション、見える範囲制限を表示する(見える範囲制限を先に表示し、両方のタブの枠がその後に描かれる)
        /// </summary>
        public void SetPresetList(PresetInfo[] presetInfos, HomeInfo homeInfo, VisibleAreaInfo visibleAreaInfo)
        {
            // The visible area goes to the panorama before the tabs receive the lists, so the
            // frames the tabs draw find it already set.
            this.Control_UserControl_PresetSettingPanorama.SetVisibleAreaInfo(visibleAreaInfo);
            this.Control_UserControl_PresetSetting.SetPresetList(presetInfos, homeInfo, visibleAreaInfo);
            this.Control_UserControl_PresetTourSetting.SetPresetList(presetInfos);
        }

        /// <summary>
        /// プリセットツアーを表示する
        /// </summary>
        public void SetPresetTourInfo(PresetTourInfo presetTourInfo)
        {
            this.Control_UserControl_PresetTourSetting.SetPresetTourInfo(presetTourInfo);
        }

        /// <summary>
        /// 保存を終えたときに、保存ボタンと保存済みの状態を更新する
        /// </summary>
        public void SaveSettings()
        {
            this.UpdateSaveButton();
        }

        /// <summary>
        /// カメラ情報をパノラマ、プリセットのタブ、プリセットツアーのタブの順に渡す
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Each child receives the same object, the panorama first.
            this.Control_UserControl_PresetSettingPanorama.CameraInformationCompleted(cameraInfo);
            this.Control_UserControl_PresetSetting.CameraInformationCompleted(cameraInfo);
            this.Control_UserControl_PresetTourSetting.CameraInformationCompleted(cameraInfo);
        }

        #endregion

        #region 子コントロールからの呼び出し

        /// <summary>
        /// タブの変更の有無を受け取り、保存ボタンを更新する
        /// </summary>
        private void SetEnableSaveButton(bool isPresetSetting, bool isEnabled)
        {
            if (isPresetSetting)
            {
                // Flags are kept per tab, so switching tabs does not lose a pending change on the
                // other one.
                this.isPresetModified = isEnabled;
            }
            else
            {
                this.isPresetTourModified = isEnabled;
            }
            this.UpdateSaveButton();
        }

        /// <summary>
        /// 選択中のタブの変更の有無で保存ボタンを有効にし、保存済みの状態をアプリケーションに伝える
        /// </summary>
        private void UpdateSaveButton()
        {
            // Save follows only the selected tab, while IsSavedSetting covers both. With changes
            // on the preset tab and none on the tour tab, selecting the tour tab disables Save,
            // but IsSavedSetting stays false.
            this.Control_Button_Save.IsEnabled = this.IsPresetSetting ? this.isPresetModified : this.isPresetTourModified;
            ((App)Application.Current).IsSavedSetting = !(this.isPresetModified || this.isPresetTourModified);
        }

        /// <summary>
        /// プリセットのタブまたはプリセットツアーのタブを選択する
        /// </summary>
        private void SetSelectedSettingTab(bool isPresetSetting)
        {
            // A change of SelectedItem raises SelectionChanged, so the handler below runs just as
            // it does for a user's switch.
            this.Control_TabControl_Setting.SelectedItem = isPresetSetting ? this.Control_TabItem_PresetSetting : this.Control_TabItem_PresetTourSetting;
        }

        /// <summary>
        /// 登録ボタン: 選択中のプリセット(またはホームポジション)の保存を依頼する
        /// </summary>
        private void RegistPresetSetting(bool? saveType)
        {
            // Nothing is sent when the preset tab has no info to save or no page has subscribed;
            // the index follows the delegate's convention of -1 for the home position.
            PTZInfo info = this.Control_UserControl_PresetSetting.GetCurrentPresetInfoForSave();
            if (info != null && this.SavePresetSetting != null)
            {
                this.SavePresetSetting(info, this.Control_UserControl_PresetSetting.CurrentSelectedPresetIndex);
            }
        }

        /// <summary>
        /// 見え方確認: 制御権を要求し、選択中の位置にカメラを動かす
        /// </summary>
        private void Preview()
        {
            // Preview follows the selected tab: the preset tab gives its preview info, and the
            // tour tab gives its current entry.
            PTZInfo info = this.IsPresetSetting ? this.Control_UserControl_PresetSetting.GetCurrentPresetInfoForPreview() : this.Control_UserControl_PresetTourSetting.GetCurrentPresetInfo();
            if (info == null || this.ControlCamera == null)
            {
                return;
            }
            // A missing claim delegate is treated like a refused claim: only the warning is shown
            // and the camera is not moved.
            if (this.ClaimControlRight == null || !this.ClaimControlRight())
            {
                PresetMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetMessageBox.MessageCode.Warning_CanNotGetCameraControlRight);
                return;
            }
            // int.MinValue marks an axis with no value, which is sent as null rather than a number
            // string. For example, Pan 1500 with Tilt int.MinValue sends Pan "1500" and Tilt null.
            this.ControlCamera(new ControlCameraParameter
            {
                Pan = info.Pan == int.MinValue ? null : info.Pan.ToString(),
                Tilt = info.Tilt == int.MinValue ? null : info.Tilt.ToString(),
                Zoom = info.Zoom == int.MinValue ? null : info.Zoom.ToString()
            });
        }

        #endregion

        #region イベント処理

        /// <summary>
        /// タブの切り替え: 選択したタブに切り替えを伝え、保存ボタンを更新する
        /// </summary>
        private void Control_TabControl_Setting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from selectors inside the
            // tabs, so only changes raised by this tab control are handled.
            if (e.Source != this.Control_TabControl_Setting)
            {
                return;
            }
            if (this.IsPresetSetting)
            {
                this.Control_UserControl_PresetSetting.TabChanged();
                // Returning to the preset tab shows the panorama frame again, since the tour tab
                // can hide it through SetPanoramaPreviewFrameStatus.
                this.Control_UserControl_PresetSettingPanorama.SetPreviewStatus(true);
            }
            else
            {
                // The tour tab starts from the preset tab's selected index, its preview info and
                // the panorama's current frame.
                this.Control_UserControl_PresetTourSetting.TabChanged(this.Control_UserControl_PresetSetting.CurrentSelectedPresetIndex,
                    this.Control_UserControl_PresetSetting.GetCurrentPresetInfoForPreview(), this.Control_UserControl_PresetSettingPanorama.PreviewFrameInfo);
            }
            // Save is refreshed after the switch because its state depends on which tab is
            // selected.
            this.UpdateSaveButton();
        }

        /// <summary>
        /// 再読み込みボタン: 設定の再読み込みを依頼する
        /// </summary>
        private void Control_Button_Reload_Click(object sender, RoutedEventArgs e)
        {
            if (this.ReloadPresetSetting != null)
            {
                // The request carries the preset tab's selected index, with -1 meaning the home
                // position.
                this.ReloadPresetSetting(this.Control_UserControl_PresetSetting.CurrentSelectedPresetIndex);
            }
        }

        /// <summary>
        /// 保存ボタン: 選択中のタブの設定の保存を依頼する
        /// </summary>
        private void Control_Button_Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsPresetSetting)
            {
                // On the preset tab, Save goes through the same path as the preset tab's own
                // register request.
                this.RegistPresetSetting(true);
                return;
            }
            PresetTourInfo presetTourInfo = this.Control_UserControl_PresetTourSetting.GetCurrentPresetTourInfo();
            // Tour settings are sent only when the tour tab returns info and a page has
            // subscribed.
            if (presetTourInfo != null && this.SavePresetTourSetting != null)
            {
                this.SavePresetTourSetting(presetTourInfo);
            }
        }

        #endregion
    }
}
