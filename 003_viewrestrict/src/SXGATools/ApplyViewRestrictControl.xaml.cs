/*
 * Keeps a check box for whether view restriction is applied and compares it with the state last
 * read from the camera. When the choice changes, or its difference from the camera changes,
 * listeners are told. AdminGetSetCompleted takes an admin_get/set reply and picks out its one
 * parameter. Through the dispatcher it first records the camera state and then copies that state
 * into the check box, which leaves the control clean. IsDirty is worked out on every read and
 * never stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Selnevel.SXGATools.Common ;
using Selnevel.SXGATools.Common.NetWork.AdminSet;

namespace Selnevel.SXGATools.ViewRestrict
{
    /// <summary>
    /// ApplyViewRestrictControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ApplyViewRestrictControl : UserControl
    {
        public delegate void ApplyButtonEventHandler( ApplyViewRestrictControl sender ) ;
        public event ApplyButtonEventHandler IsDirtyChanged ;
        public event ApplyButtonEventHandler SelectionChanged ;

        /// <summary>
        /// The setter goes through the click handler, so a change made in code raises
        /// IsDirtyChanged and SelectionChanged just as a user click does.
        /// </summary>
        public bool IsApply {
            get {
                return Control_CheckBox_Apply.IsChecked.GetValueOrDefault() ;
            }
            set {
                Control_CheckBox_Apply.IsChecked = value ;

                Control_CheckBox_Apply_Click( this, null ) ;
            }
        }

        // 電源0N時のビューレストリクトの適用状態
        private bool cameraViewRestrict = false ;

        public bool IsDirty {
            get {
                // The camera state stays false until a successful reply arrives, so a box checked
                // before then reads as dirty.
                return (IsApply != cameraViewRestrict) ;
            }
        }

        public ApplyViewRestrictControl()
        {
            this.InitializeComponent();
        }
        
        private void Control_CheckBox_Apply_Click( object sender, RoutedEventArgs e )
        {
            if ( IsDirtyChanged != null ) {
                IsDirtyChanged( this ) ;
            }

            if ( SelectionChanged != null ) {
                SelectionChanged( this ) ;
            }
        }

        public delegate void ReceiveIsApplyCompleted( bool isApply ) ;

        /// <summary>
        /// IsDirtyChanged fires only when storing the new state flips IsDirty. For example, with
        /// the box checked and the stored state false, receiving true clears the dirty state and
        /// fires the event once.
        /// </summary>
        private void SetCameraViewRestrict( bool isApply )
        {
            if ( cameraViewRestrict != isApply ) {
                bool before = IsDirty ;
                cameraViewRestrict = isApply ;

                if ( before != IsDirty ) {
                    if ( IsDirtyChanged != null ) {
                        IsDirtyChanged( this ) ;
                    }
                }
            }
        }
        
        private void SetSelected( bool isApply )
        {
            this.IsApply = isApply ;
        }

        // admin_get/setコマンドのパラメータとタグ名
        private static readonly string ADMIN_PARAMETER = "db20-0" ;	// 緑側ビューレストリクト有効/無効

        //admin_get/setコマンド完了時に呼ばれるハンドラ
        public void AdminGetSetCompleted( AdminSetManager.Code code, string[] items, string[] values )
        {
            if ( code != AdminSetManager.Code.SUCCESS )
                return ;

            int index1 = Array.FindIndex<string>( items, delegate( string s ) { return 0 == s.CompareTo( ADMIN_PARAMETER ) ; } ) ;
            if ( index1 != -1 ) {
                bool isApply = false ; // 「しない」を設定しておく
                if ( !string.IsNullOrEmpty( values[ index1 ] ) ) {
                    // Only the exact string "1" means applied; any other non-empty value counts as
                    // not applied.
                    isApply = ( "1" == values[ index1 ] ) ;
                }

                // 電源0N時の適用状態を設定
                this.Dispatcher.Invoke(
                    new ReceiveIsApplyCompleted( SetCameraViewRestrict ),
                    new object[] { isApply }
                ) ;

                // This runs after the camera state is stored, so setting the box to the same value
                // leaves IsDirty false, yet both events are still raised.
                this.Dispatcher.Invoke(
                    new ReceiveIsApplyCompleted( SetSelected ),
                    new object[] { isApply }
                ) ;
            }
        }
    }
}
