/*
 * Edits one edge or zoom limit of a view restriction as a number in a text box, which shows the
 * stored integer divided by 100. Camera replies arrive through AdminGetSetCompleted, which carries
 * the saved limit, and CameraInformationCompleted, which carries the current position, zoom and
 * their limits. Each one passes its result to the UI thread by raising private events wired in the
 * constructor. The handlers treat int.MinValue as "not received" or "empty", compute the allowed
 * range shown in a label, and later parse that label back to clamp entered values. IsDirty
 * compares the text box with the saved camera limit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Selnevel.SXGATools.Common ;
using Selnevel.SXGATools.Common.Tools ;
using Selnevel.SXGATools.Common.NetWork ;
using Selnevel.SXGATools.Common.NetWork.AdminSet ;
using Selnevel.SXGATools.Common.NetWork.WVHttp ;

namespace Selnevel.SXGATools.ViewRestrict
{
    /// <summary>
    /// EdgeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EdgeControl : UserControl
    {
        /// <summary>
        /// AdminGetSetCompleted indexes ADMIN_PARAMETERS by this numeric value, so the two must
        /// stay in the same order.
        /// </summary>
        public enum EdgeTypeEnum : int
        {
            Top = 0, Bottom, Left, Right, Tele, Wide
        }

        public EdgeTypeEnum EdgeType { get; set; }

        /// <summary>
        /// Uses the Other_LabelFormat resource and falls back to "{0} :" when the lookup throws.
        /// The getter strips the suffix made by formatting an empty string. With the fallback, a
        /// label set to "Top" shows "Top :" and reads back as "Top".
        /// </summary>
        public string Label
        {
            get {
                if ( !( this.Control_Label_Name.Content is string ) ) {
                    return string.Empty ;
                }

                string formatString = " :" ;
                try {
                    formatString = string.Format( (string)FindResource( "Other_LabelFormat" ), string.Empty ) ;
                } catch { }

                string label = (string)Control_Label_Name.Content ;
                if ( label.EndsWith( formatString ) ) {
                    label = label.Substring( 0, label.Length - formatString.Length ) ;
                }
                return label ;
            }
            set {
                string formatString = "{0} :" ;
                try {
                    formatString = (string)FindResource( "Other_LabelFormat" ) ;
                } catch { }
                Control_Label_Name.Content = string.Format( formatString, value ) ;
            }
        }

        public delegate void EdgeControlEventHandler( EdgeControl sender ) ;
        public event EdgeControlEventHandler IsDirtyChanged ;

        /// <summary>
        /// int.MinValue here means no reply yet. The setters below skip an incoming int.MinValue,
        /// so a partial reply does not erase values already stored.
        /// </summary>
        private int cameraValue                   = int.MinValue ;
        private int cameraValueLimitMin           = int.MinValue ;
        private int cameraValueLimitMax           = int.MinValue ;
        private int cameraZoom                    = int.MinValue ;
        private int cameraZoomLimitMin            = int.MinValue ;
        private int cameraZoomLimitMax            = int.MinValue ;
        private int cameraViewRestrict            = int.MinValue ;

        public int Value
        {
            // Empty or unparseable text yields int.MinValue, which is returned without clamping.
            get {
                int intValue = int.MinValue ;

                GetIntValueFromTextBox( out intValue ) ;

                if ( intValue != int.MinValue ) {
                    intValue = GetNearlyValueInRenge( intValue ) ;
                }

                return intValue ;
            }
            // Clamps into the displayed range, then writes value / 100.0. For example, 1234 is
            // passed on as 12.34 for formatting.
            set {
                int intValue = value ;
                if ( intValue != int.MinValue ) {
                    intValue = GetNearlyValueInRenge( intValue ) ;
                }

                SetIntValueToTextBox( intValue ) ;
            }
        }

        public bool IsRegularFormat
        {
            get {
                double doubleValue = 0.0 ;
                return GetDoubleValueFromTextBox( out doubleValue ) ;
            }
        }

        /// <summary>
        /// Compares the entered value with its clamped form. When no range can be read from the
        /// label, clamping changes nothing and this is true.
        /// </summary>
        public bool IsInsideRenge
        {
            get {
                int intValue ;
                GetIntValueFromTextBox( out intValue ) ;

                return ( intValue == GetNearlyValueInRenge( intValue ) ) ;
            }
        }

        public bool IsDirty
        {
            get {
                int intValue = int.MinValue ;
                // Unparseable text always counts as dirty. Empty text becomes int.MinValue and is
                // dirty only once a saved limit has been received.
                if ( !GetIntValueFromTextBox( out intValue ) ) {
                    return true ;
                }

                return ( cameraViewRestrict != intValue ) ;
            }
        }

        public EdgeControl()
        {
            InitializeComponent() ;

            CurrentValueUpdated += new UpdateCurrentValueCompleted( SetCameraValue ) ;

            // Handlers run in the order they are attached. SetCameraMinMaxValue must come first,
            // because SetRengeToLabel ignores its arguments and computes from the fields this
            // handler stores.
            CurrentMinMaxValueUpdated += new UpdateCurrentMinMaxValueCompleted( SetCameraMinMaxValue ) ;
            CurrentMinMaxValueUpdated += new UpdateCurrentMinMaxValueCompleted( SetRengeToLabel ) ;

            CurrentViewRestrictUpdated += new UpdateCurrentViewRestrictCompleted( SetCameraViewRestrict ) ;
            // The saved limit is stored before the text box is written. The IsDirtyChanged raised
            // by TextChanged is therefore judged against the new baseline, and a fresh reply
            // leaves the control clean.
            CurrentViewRestrictUpdated += new UpdateCurrentViewRestrictCompleted( SetIntValueToTextBox ) ;
        }


        public delegate void UpdateCurrentViewRestrictCompleted( int value ) ;

        private event UpdateCurrentViewRestrictCompleted CurrentViewRestrictUpdated ;

        public delegate void UpdateCurrentValueCompleted(
            int value,
            int zoom
        ) ;

        private event UpdateCurrentValueCompleted CurrentValueUpdated ;

        public delegate void UpdateCurrentMinMaxValueCompleted(
            int limitMin,
            int limitMax,
            int zoomMin,
            int zoomMax
        ) ;

        private event UpdateCurrentMinMaxValueCompleted CurrentMinMaxValueUpdated ;

        // admin_get/setコマンドのパラメータとタグ名
        private static readonly string[] ADMIN_PARAMETERS = new string[] {
            "db21-0",	// 上エッジ
            "db22-0",	// 下エッジ
            "db23-0",	// 左エッジ
            "db24-0",	// 右エッジ
            "db25-0",	// テレ制限
            "db26-0"	// ワイド制限
        } ;

        private void SetCameraValue(
            int currentValue,
            int currentZoom
        )
        {
            if ( currentValue != int.MinValue ) {
                cameraValue = currentValue ;
            }
            if ( currentZoom != int.MinValue ) {
                cameraZoom = currentZoom ;
            }
        }

        private void SetCameraMinMaxValue(
            int valueMin,
            int valueMax,
            int zoomMin,
            int zoomMax
        )
        {
            if ( valueMin != int.MinValue ) {
                cameraValueLimitMin = valueMin ;
            }
            if ( valueMax != int.MinValue ) {
                cameraValueLimitMax = valueMax ;
            }

            if ( zoomMin != int.MinValue ) {
                cameraZoomLimitMin = zoomMin ;
            }
            if ( zoomMax != int.MinValue ) {
                cameraZoomLimitMax = zoomMax ;
            }
        }

        /// <summary>
        /// IsDirtyChanged fires only when replacing the saved limit flips IsDirty.
        /// </summary>
        private void SetCameraViewRestrict( int edgeValue )
        {
            if ( cameraViewRestrict != edgeValue ) {
                bool before = IsDirty ;
                cameraViewRestrict = edgeValue ;

                if ( before != IsDirty ) {
                    if ( IsDirtyChanged != null ) {
                        IsDirtyChanged( this ) ;
                    }
                }
            }
        }


        /// <summary>
        /// Restores the saved limit, clamped to the displayed range; int.MinValue empties the text
        /// box.
        /// </summary>
        public void Reset()
        {
            this.Value = cameraViewRestrict ;
        }

        /// <summary>
        /// Sends the entered text through the integer conversion and writes it back in the form
        /// SetIntValueToTextBox produces. Unparseable text gives int.MinValue and clears the box.
        /// </summary>
        public void DropFraction()
        {
            int intValue ;
            GetIntValueFromTextBox( out intValue ) ;

            SetIntValueToTextBox( intValue ) ;
        }

        /// <summary>
        /// Parses the text as a double, formats it with ConvertString and deletes the decimal point
        /// to get the integer form. If parsing threw, the double stays NaN and the result stays
        /// int.MinValue. Empty text returns true with int.MinValue.
        /// </summary>
        private bool GetIntValueFromTextBox( out int value ) // int.MinValue if null
        {
            value = int.MinValue ;
            double doubleValue ;

            bool isSucceeded = GetDoubleValueFromTextBox( out doubleValue ) ;
            if( !Double.IsNaN( doubleValue ) ) {
                value = int.Parse( DoubleForVBAdminTools.ConvertString( doubleValue, true ).Replace( ".", string.Empty ) ) ;
            }

            return isSucceeded ;
        }

        /// <summary>
        /// Empty text counts as success with NaN; only an exception from
        /// DoubleForVBAdminTools.Parse makes this false.
        /// </summary>
        private bool GetDoubleValueFromTextBox( out double value ) // Double.NaN if null
        {
            value = Double.NaN ;

            try {
                if ( !string.IsNullOrEmpty( Control_TextBox_Value.Text ) ) {
                    value = DoubleForVBAdminTools.Parse( Control_TextBox_Value.Text ) ;
                }
            } catch {
                return false ;
            }

            return true ;
        }

        /// <summary>
        /// int.MinValue clears the box. Formatting errors are swallowed, which leaves the previous
        /// text in place.
        /// </summary>
        private void SetIntValueToTextBox( int value ) // short string if int.MinValue
        {
            if ( value == int.MinValue ) {
                this.Control_TextBox_Value.Text = string.Empty ;
                return ;
            }

            try {
                this.Control_TextBox_Value.Text = DoubleForVBAdminTools.ConvertString( value / 100.0, true ) ;
            }
            catch {
            }
        }

        /// <summary>
        /// Clamps to the range parsed from the label. For a range of 0 to 9000, 9500 becomes 9000
        /// and -10 becomes 0. int.MinValue, or a missing range, passes the value through unchanged.
        /// </summary>
        private int GetNearlyValueInRenge( int value )
        {
            int renge_min ;
            int renge_max ;
            int nearlyValue = value ;

            if ( value != int.MinValue && GetRengeFromLabel( out renge_min, out renge_max ) ) {
                if ( renge_max != int.MinValue && nearlyValue > renge_max ) {
                    nearlyValue = renge_max ;
                }
                if ( renge_min != int.MinValue && nearlyValue < renge_min ) {
                    nearlyValue = renge_min ;
                }
            }
            return nearlyValue ;
        }

        private void SetRengeToLabel(
            int valueMin,
            int valueMax,
            int zoomMin,
            int zoomMax
        )
        {
            int min ;
            int max ;
            switch ( EdgeType ) {
            case EdgeTypeEnum.Top:
                // The zoom term (z * 3 + 7) / 8 rounds 3z/8 up for non-negative z; for z = 100 it
                // gives 307 / 8 = 38. Top adds the smallest zoom term to the minimum and the
                // largest to the maximum, and caps the maximum at 18000. Bottom mirrors this by
                // subtracting.
                min = cameraValueLimitMin + ( ( cameraZoomLimitMin * 3 + 7 ) / 8 ) ;
                max = Math.Min( cameraValueLimitMax + ( ( cameraZoomLimitMax * 3 + 7 ) / 8 ), 18000 ) ;
                break;
            case EdgeTypeEnum.Bottom:
                min = Math.Max( cameraValueLimitMin - ( ( cameraZoomLimitMax * 3 + 7 ) / 8 ), -17999 ) ;
                max = cameraValueLimitMax - ( ( cameraZoomLimitMin * 3 + 7 ) / 8 ) ;
                break;
            case EdgeTypeEnum.Left:
                // (z + 1) / 2 rounds half of z up; for z = 100 it gives 50. Left subtracts it,
                // Right adds it, with the same bounds as Bottom and Top. Wide and any other type
                // use the raw camera limits.
                min = Math.Max( cameraValueLimitMin - ( ( cameraZoomLimitMax + 1 ) / 2 ), -17999 ) ;
                max = cameraValueLimitMax - ( ( cameraZoomLimitMin + 1 ) / 2 ) ;
                break;
            case EdgeTypeEnum.Right:
                min = cameraValueLimitMin + ( ( cameraZoomLimitMin + 1 ) / 2 ) ;
                max = Math.Min( cameraValueLimitMax + ( ( cameraZoomLimitMax + 1 ) / 2 ), 18000 ) ;
                break;
            case EdgeTypeEnum.Wide:
            default:
                min = cameraValueLimitMin ;
                max = cameraValueLimitMax ;
                break ;
            }

            // 値域の表示
            try {
                string formatString = (string)FindResource( "Other_RengeLabelFormat" ) ;
                string minString = DoubleForVBAdminTools.ConvertString( min / 100.0, true ) ;
                string maxString = DoubleForVBAdminTools.ConvertString( max / 100.0, true ) ;
                Control_Label_Renge.Content = string.Format( formatString, minString, maxString ) ;

                // The text box accepts no more characters than the longer of the two formatted
                // bounds.
                Control_TextBox_Value.MaxLength = Math.Max( minString.Length, maxString.Length ) ;
            } catch {
            }
        }

        /// <summary>
        /// Reads the range from the label text, not from the fields. It strips parentheses, splits
        /// on the separator made by formatting Other_RengeLabelFormat with empty arguments, and
        /// deletes decimal points to recover integers. It returns false until all four camera
        /// limits have arrived, on any parse error, or when the split does not give exactly two
        /// parts.
        /// </summary>
        private bool GetRengeFromLabel( out int min, out int max ) // int.MinValue if null
        {
            min = int.MinValue ;
            max = int.MinValue ;

            if ( cameraValueLimitMin == int.MinValue || cameraValueLimitMax == int.MinValue ||
                cameraZoomLimitMin == int.MinValue || cameraZoomLimitMax == int.MinValue ) {
                return false ;
            }

            try {
                string label = Control_Label_Renge.Content.ToString().Trim( new char[] { '(', ')' } ) ;

                string formatString = ( (string)FindResource( "Other_RengeLabelFormat" ) ).Trim( new char[] { '(', ')' } );
                string[] seps = new string[] { string.Format( formatString, "", "" ) } ;
                string[] minmax = label.Split( seps, StringSplitOptions.RemoveEmptyEntries ) ;

                if ( minmax.Length == 2 ){
                    min = int.Parse( minmax[ 0 ].Replace( ".", string.Empty ) ) ;
                    max = int.Parse( minmax[ 1 ].Replace( ".", string.Empty ) ) ;
                    return true ;
                }
            } catch {
            }

            return false ;
        }


        /// <summary>
        /// Uses the current camera position as the edge. With cameraValue 1000 and zoom 100, Top
        /// gives 1000 + 38 = 1038 and Left gives 1000 - 50 = 950, each bounded at 18000 or -17999.
        /// The result goes through Value, so it is clamped again to the displayed range.
        /// </summary>
        private void Control_Button_TakeIn_Click( object sender, RoutedEventArgs e )
        {
            // カメラの値をまだ受け取っていない
            if ( cameraValue == int.MinValue || cameraZoom == int.MinValue ) {
                return ;
            }

            int edgeValue ;
            switch ( EdgeType ) {
            case EdgeTypeEnum.Top:
                edgeValue = cameraValue + ( ( cameraZoom * 3 + 7 ) / 8 ) ;
                edgeValue = Math.Min( edgeValue, 18000 );
                break;
            case EdgeTypeEnum.Bottom:
                edgeValue = cameraValue - ( ( cameraZoom * 3 + 7 ) / 8 ) ;
                edgeValue = Math.Max( edgeValue, -17999 ) ;
                break;
            case EdgeTypeEnum.Left:
                edgeValue = cameraValue - ( ( cameraZoom + 1 ) / 2 ) ;
                edgeValue = Math.Max( edgeValue, -17999 ) ;
                break;
            case EdgeTypeEnum.Right:
                edgeValue = cameraValue + ( ( cameraZoom + 1 ) / 2 ) ;
                edgeValue = Math.Min( edgeValue, 18000 ) ;
                break;
            case EdgeTypeEnum.Wide:
            default:
                edgeValue = cameraValue ;
                break ;
            }

            Value = edgeValue ;
        }

        /// <summary>
        /// Every text change raises IsDirtyChanged, including writes made by SetIntValueToTextBox.
        /// </summary>
        private void Control_TextBox_Value_TextChanged( object sender, TextChangedEventArgs e )
        {
            if ( IsDirtyChanged != null ) {
                IsDirtyChanged( this ) ;
            }
        }

        //admin_get/setコマンド完了時に呼ばれるハンドラ
        public void AdminGetSetCompleted( AdminSetManager.Code code, string[] items, string[] values )
        {
            if ( code != AdminSetManager.Code.SUCCESS )
                return ;

            string parameter = ADMIN_PARAMETERS[ (int)EdgeType ] ;

            // Finds the reply entry that matches this edge's parameter. values is read at the same
            // index, so items and values must be parallel.
            int index = Array.FindIndex<string>( items, delegate( string s ) { return 0 == s.CompareTo( parameter ) ; } ) ;
            if ( index != -1 ) {
                int edgeValue = int.MinValue ;
                // An empty value stays int.MinValue, which clears the text box and marks the saved
                // limit as not received.
                if ( !string.IsNullOrEmpty( values[ index ] ) ) {
                    double doubleValue = Double.NaN ;
                    DoubleForVBAdminTools.TryParse( values[ index ], ref doubleValue ) ;
                    edgeValue = int.Parse( DoubleForVBAdminTools.ConvertString( doubleValue, true ).Replace( ".", string.Empty ) ) ;
                }

                if ( CurrentViewRestrictUpdated != null ) {
                    // Dispatcher.Invoke runs the handlers synchronously on the control's thread,
                    // because they touch WPF elements.
                    this.Dispatcher.Invoke(
                        CurrentViewRestrictUpdated,
                        new object[] { edgeValue }
                        );
                }
            }
        }

        // camera_informationコマンド完了時に呼ばれるハンドラ
        static readonly private string INFO_PARAMETERS = "c.1.{0},c.1.{0}.limit.min,c.1.{0}.limit.max" ;

        /// <summary>
        /// For Left and Right it requests pan and its two limits, for Top and Bottom tilt and its
        /// limits, each followed by the same three zoom items; otherwise it requests only the zoom
        /// three. The last three entries are always the zoom triple, so with a three-item list,
        /// value and zoom read the same entries. Missing entries become int.MinValue.
        /// </summary>
        public void CameraInformationCompleted( CameraInformation cameraInfo )
        {
            string[] parameters ;
            switch ( EdgeType ) {
            case EdgeTypeEnum.Left:
            case EdgeTypeEnum.Right:
                parameters = ( string.Format( INFO_PARAMETERS, "pan" ) + "," +
                    string.Format( INFO_PARAMETERS, "zoom" ) ).Split( ',' ) ;
                break;
            case EdgeTypeEnum.Top:
            case EdgeTypeEnum.Bottom:
                parameters = ( string.Format( INFO_PARAMETERS, "tilt" ) + "," +
                    string.Format( INFO_PARAMETERS, "zoom" ) ).Split( ',' ) ;
                break;
            case EdgeTypeEnum.Tele:
            case EdgeTypeEnum.Wide:
            default:
                parameters = string.Format( INFO_PARAMETERS, "zoom" ).Split( ',' ) ;
                break;
            }

            Type[] types = new Type[ parameters.Length ] ;
            for ( int i = 0 ; i < types.Length ; i++ ) {
                types[ i ] = typeof( int ) ;
            }

            CameraInformation.CameraOperator[] operators ;
            object[] informationArray = cameraInfo.GetLastCameraInformationArray( 
                parameters,
                types,
                out operators ) ;

            int value     = ( informationArray[ 0 ] == null ) ? int.MinValue : (int)informationArray[ 0 ] ;
            int valueMin  = ( informationArray[ 1 ] == null ) ? int.MinValue : (int)informationArray[ 1 ] ;
            int valueMax  = ( informationArray[ 2 ] == null ) ? int.MinValue : (int)informationArray[ 2 ] ;
            int zoom      = ( informationArray[ parameters.Length - 3 ] == null ) ? int.MinValue : (int)informationArray[ parameters.Length - 3 ] ;
            int zoomMin   = ( informationArray[ parameters.Length - 2 ] == null ) ? int.MinValue : (int)informationArray[ parameters.Length - 2 ] ;
            int zoomMax   = ( informationArray[ parameters.Length - 1 ] == null ) ? int.MinValue : (int)informationArray[ parameters.Length - 1 ] ;

            // Position and zoom are delivered before the limits, and each group is stored on the
            // UI thread.
            if ( CurrentValueUpdated != null ) {
                this.Dispatcher.Invoke(
                    CurrentValueUpdated,
                    new object[] { value, zoom }
                    );
            }

            if ( CurrentMinMaxValueUpdated != null ) {
                this.Dispatcher.Invoke(
                    CurrentMinMaxValueUpdated,
                    new object[] { valueMin, valueMax, zoomMin, zoomMax }
                );
            }
        }
    }
}
