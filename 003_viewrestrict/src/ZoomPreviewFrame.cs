/*
 * A preview frame that stays centered in its owner and can only be resized by its edges. It keeps
 * its aspect ratio and cannot be moved. It narrows the base rectangle control by pinning its
 * resize, uniform and move flags. A drag grows or shrinks it symmetrically around the owner's
 * center and then clips the size to the movable region. Clicks inside the frame are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Selnevel.Common.Control;

namespace Selnevel.AdminTool.ViewRestrict
{
    public class ZoomPreviewFrame : RectControl
    {
        public ZoomPreviewFrame()
        {
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// The setter ignores the value given and always stores true. IsUniform and IsMovable below
        /// are pinned the same way.
        /// </summary>
        public override bool IsResizeable
        {
            get
            {
                return true;
            }
            set
            {
                base.IsResizeable = true;
            }
        }

        public override bool IsUniform
        {
            get
            {
                return true;
            }
            set
            {
                base.IsUniform = true;
            }
        }

        public override bool IsMovable
        {
            get
            {
                return false;
            }
            set
            {
                base.IsMovable = false;
            }
        }

        /// <summary>
        /// The position is always the origin. Only the size counts, because the centered alignment
        /// set in the constructor places the frame.
        /// </summary>
        public override Rect RectValue
        {
            get
            {
                return new Rect(0, 0, Width, Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        protected override void UserControl_Initialized(object sender, EventArgs e)
        {
            base.UserControl_Initialized(sender, e);

            ((Panel)Content).Children.Remove(drawRect);
            ((Panel)Content).Children.Add(drawRect);
        }

        protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the setup here runs only on the first Loaded event.
            Loaded -= new RoutedEventHandler(UserControl_Loaded);

            base.UserControl_Loaded(sender, e);
            BorderThickness = 1.5;
        }

        protected override void ResizeUniformByDrag()
        {
            if (owner == null)
            {
                return;
            }
            // The size is measured from the owner's center, not the frame's corner. For an owner
            // of 400 by 300 and a pointer at (260, 180), cx is 60 and cy is 30, giving 120 by 60
            // before any aspect adjustment.
            Point center = new Point(owner.ActualWidth / 2, owner.ActualHeight / 2);
            double cx = overPoint.X - center.X;
            double cy = overPoint.Y - center.Y;

            KeepAspectRatio(ref cx, ref cy, true);
            // Abs allows a drag on either side of the center to yield the same size.
            Size newSize = new Size(Math.Abs(cx * 2), Math.Abs(cy * 2));
            KeepInMovableRegion(ref newSize);
            RectValue = new Rect(new Point(0, 0), newSize);
        }

        protected void KeepInMovableRegion(ref Size size)
        {
            // Each side is clipped on its own, so the ratio may break; KeepAspectRatio then
            // restores it.
            double w = Math.Min(size.Width, MovableRegion.Width);
            double h = Math.Min(size.Height, MovableRegion.Height);
            KeepAspectRatio(ref w, ref h, false);
            size.Width = w;
            size.Height = h;
        }

        protected override Cursor GetCursor(AreaType type)
        {
            // Inside the frame the control's own cursor is kept, so no move cursor appears.
            if ((type & AreaType.InsideArea) != AreaType.None)
            {
                return this.Cursor;
            }
            return base.GetCursor(type);
        }

        protected override void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses outside an edge return early, so only an edge press can start a drag.
            if ((overArea & AreaType.EdgeArea) == AreaType.None)
            {
                return;
            }
            base.UserControl_MouseLeftButtonDown(sender, e);
        }
    }
}
