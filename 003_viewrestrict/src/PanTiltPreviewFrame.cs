/*
 * Adapts the resizable rectangle control into a pan and tilt preview frame that can be resized but
 * not moved and whose proportions are not locked. Its property setters ignore the value passed and
 * pin the base values. Its drawing rectangle is moved above the other content. Left clicks outside
 * the resize points, lines and drawing area are ignored.
 */
using System;
using System.Collections.Generic;
using Selnevel.Common.Control;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Selnevel.AdminTool.ViewRestrict
{
    public class PanTiltPreviewFrame : RectControl
    {
        public override bool IsResizeable
        {
            get { return true; }
            set { base.IsResizeable = true; }
        }

        public override bool IsUniform
        {
            get { return false; }
            set { base.IsUniform = false; }
        }

        public override bool IsMovable
        {
            get { return false; }
            set { base.IsMovable = false; }
        }
        
        protected override void UserControl_Initialized(object sender, EventArgs e)
        {
            // After base initialization, drawRect is removed and added back so that it becomes the
            // panel's last child and is drawn over the others.
            base.UserControl_Initialized(sender, e);

            ((Panel)this.Content).Children.Remove(this.drawRect);
            ((Panel)this.Content).Children.Add(this.drawRect);
        }

        protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this setup run only once, even if the control is loaded
            // again.
            this.Loaded -= new RoutedEventHandler(this.UserControl_Loaded);

            base.UserControl_Loaded(sender, e);

            base.BorderThickness = 1.5;
        }

        protected override Cursor GetCursor(AreaType type)
        {
            // Over a move point the control's own cursor is kept instead of the one the base would
            // choose, since moving is disabled.
            if ((type & AreaType.MOVE_POINT) != 0)
            {
                return this.Cursor;
            }

            return base.GetCursor(type);
        }

        // リサイズ点・線・描画領域以外では左ボタン押下を処理しない
        protected override void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((this.overArea & (AreaType.RESIZE_POINT | AreaType.MOVE_LINE | AreaType.DRAW_AREA)) == AreaType.NONE)
            {
                return;
            }
            base.UserControl_MouseLeftButtonDown(sender, e);
        }

    }
}
