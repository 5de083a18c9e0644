/*
 * Shows one check box for whether the view restriction is applied, and tracks whether it differs
 * from the value last read from the camera. The AdminSet completion callback finds its parameter
 * among the returned items and turns the matching value into a bool, where only "1" is true. On
 * the dispatcher thread it first stores that bool as the camera value and then puts it in the
 * check box. User clicks and sets of IsApply from code both go through the click handler, which
 * raises IsDirtyChanged and then SelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.ViewRestrict
{
    /// <summary>
    /// コントロール
    /// </summary>
    public partial class ApplyViewRestrictControl : UserControl
    {

        #region プロパティ

        /// <summary>
        /// 適用有無チェックボックスボタンがクリックされたときのイベントハンドラ
        /// </summary>
        public event ApplyButtonEventHandler IsDirtyChanged;
        public event ApplyButtonEventHandler SelectionChanged;

        /// <summary>
        /// 表示制限の適用有無
        /// </summary>
        public bool IsApply
        {
            set
            {
                this.Control_CheckBox_Apply.IsChecked = value;
                // Setting IsChecked from code does not raise Click, so the handler is called
                // directly to let listeners react as if the user had clicked.
                this.Control_CheckBox_Apply_Click(this, null);
            }
            get
            {
                return this.Control_CheckBox_Apply.IsChecked == true;
            }
        }

        /// <summary>
        /// 保存状態の変更有無
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Dirty means the check box differs from the last camera value; before any camera
                // reply both are false, so the control starts clean.
                return (this.IsApply != this.cameraViewRestrict);
            }
        }


        // カメラに登録されている値
        private bool cameraViewRestrict = false;

        #endregion


        #region 初期化関連

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ApplyViewRestrictControl()
        {
             InitializeComponent();
        }

        #endregion


        #region コントロールのイベント

        /// <summary>
        /// 適用有無チェックボックスボタンイベントハンドラ（クリック時）
        /// </summary>
        /// <param name="sender">このメソッドを呼び出すコントロール</param>
        /// <param name="e">イベントデータ</param>
        private void Control_CheckBox_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (IsDirtyChanged != null)
            {
                this.IsDirtyChanged(this);
            }
            if (SelectionChanged != null)
            {
                this.SelectionChanged(this);
            }
        }

        #endregion


        #region delegateメソッド

        public delegate void ReceiveIsApplyCompleted(bool isApply);

        /// <summary>
        /// カメラから取得した値を保存する
        /// </summary>
        /// <param name="isApply">真偽値</param>
        private void SetCameraViewRestrict(bool isApply)
        {
            // A value equal to the stored one is ignored, and IsDirtyChanged fires only when the
            // change flips the dirty state. Example: with the box unchecked, a camera value going
            // from false to true turns dirty from false to true, so the event fires.
            if (this.cameraViewRestrict != isApply)
            {
                bool isDirty = this.IsDirty;
                this.cameraViewRestrict = isApply;

                if (isDirty != this.IsDirty)
                {
                    if (IsDirtyChanged != null)
                    {
                        this.IsDirtyChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// チェックボックスにカメラから取得した値をセットする
        /// </summary>
        /// <param name="isApply">真偽値</param>
        private void SetSelected(bool isApply)
        {
            this.IsApply = isApply;
        }

        #endregion


        #region AdminSetWrapper関連

        private static readonly string ADMIN_PARAMETER = "db20-0";

        /// <summary>
        /// AdminGetSet終了時イベント実行メソッド
        /// </summary>
        /// <param name="code">完了コード</param>
        /// <param name="items">取得に利用したパラメータ</param>
        /// <param name="values">取得した値</param>
        public void AdminGetSetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // On any non-success code nothing changes, so the check box and the camera value keep
            // their earlier state.
            if (code != AdminSetManager.Code.SUCCESS)
            {
                return;
            }

            int index = Array.FindIndex(items, delegate(string s) { return s.CompareTo(ADMIN_PARAMETER) == 0; });
            if (index != -1)
            {
                bool apply = false;
                // A null or empty value counts as not applied, and so does any value other than
                // "1".
                if (!string.IsNullOrEmpty(values[index]))
                {
                    apply = (values[index]  == "1");
                }

                // Both calls run on the control's dispatcher thread, where WPF elements must be
                // touched. The camera value is stored before the check box is set, so the
                // IsDirtyChanged raised through SetSelected reports a clean control.
                this.Dispatcher.Invoke(new ReceiveIsApplyCompleted(this.SetCameraViewRestrict), apply);
                this.Dispatcher.Invoke(new ReceiveIsApplyCompleted(this.SetSelected), apply);
            }
        }

        #endregion


        public delegate void ApplyButtonEventHandler(ApplyViewRestrictControl sender);

    }
}
