/*
 * A resizable selection rectangle for the pan/tilt preview that cannot be moved. Its property
 * overrides keep resizing on and moving and uniform scaling off whatever is assigned. The
 * move-area cursor is suppressed, and left presses outside the handled area never reach the base
 * drag logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Selnevel.SXGATools.Common.Control;

namespace Selnevel.SXGATools.ViewRestrict
{
	public class PanTiltPreviewFrame : RectControl
	{
		// 矩形変更可能かどうか
		public override bool IsResizeable
		{
			get { return true; }
			set { base.IsResizeable = true; }
		}

		// 矩形自動変形可能かどうか
		public override bool IsUniform
		{
			get { return false; }
			set { base.IsUniform = false; }
		}

		// 矩形移動可能かどうか
		public override bool IsMovable
		{
			get { return false; }
			set { base.IsMovable = false; }
		}

		// ハッチング描画指示             
		protected override void UserControl_Initialized(object sender, System.EventArgs e)
		{
			base.UserControl_Initialized( sender, e );

			// ハッチングはContentの最前面に描かれるため、リモートサービスから呼ばれる際には一度削除し、再度最前面に登録する。
			// 後ろにあると枠線が隠れるため。
			((Panel)Content).Children.Remove( drawRect );
			((Panel)Content).Children.Add( drawRect );
		}

		protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribes itself, so the base load logic and the 1.5 border run only on the first
			// Loaded.
			Loaded -= UserControl_Loaded;
			base.UserControl_Loaded( sender, e );
			BorderThickness = 1.5;
		}

		protected override Cursor GetCursor(AreaType type)
		{
			// 矩形の移動は不可能
			if ( ( type & AreaType.OverMove ) != 0 ) {
				// Returning the control's own cursor keeps the move cursor from appearing.
				return Cursor;
			}

			return base.GetCursor( type );
		}

		protected override void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A press outside any area the base class handles does not start a resize.
			if ( ( overArea & AreaType.OverArea ) == 0 ) {
				return;
			}

			base.UserControl_MouseLeftButtonDown( sender, e );
		}
	}
}
