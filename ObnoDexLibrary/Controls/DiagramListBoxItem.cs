/*
 * ListBoxItem container that places itself on a Canvas through Left and Top, moves when dragged
 * with the left mouse button, and resizes through an optional template thumb. At mouse down, a
 * drag records the pointer position and the item position and captures the mouse. Each move then
 * sets Left and Top from the pointer offset, until the button is released or capture is lost.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ObnoDexLibrary.Controls
{
    /// <summary>
    /// 图表项：位置为 Left/Top（画布坐标），拖动即移动；选中时右下角的把手可改变大小。
    /// 默认样式把 Left/Top/Width/Height/IsSelected 与数据项的同名属性双向绑定。
    /// </summary>
    [TemplatePart(Name = ResizeThumbPart, Type = typeof(Thumb))]
    public class DiagramListBoxItem : ListBoxItem
    {
        private const string ResizeThumbPart = "PART_ResizeThumb";
        /// <summary>
        /// Lower bound for width and height during a resize, in device-independent units.
        /// </summary>
        private const double MinSize = 20;

        /// <summary>
        /// The change callback copies the value to Canvas.Left so the hosting Canvas places the
        /// container. The property binds two-way by default, so drags flow back to the bound data.
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.Register(nameof(Left), typeof(double), typeof(DiagramListBoxItem),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => Canvas.SetLeft((UIElement)d, (double)e.NewValue)));

        public static readonly DependencyProperty TopProperty =
            DependencyProperty.Register(nameof(Top), typeof(double), typeof(DiagramListBoxItem),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => Canvas.SetTop((UIElement)d, (double)e.NewValue)));

        /// <summary>
        /// The thumb found in the current template, kept so its handler can be detached when the
        /// template changes.
        /// </summary>
        private Thumb resizeThumb;
        private bool moving;
        private Point moveStart;
        private Point positionAtStart;

        static DiagramListBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagramListBoxItem), new FrameworkPropertyMetadata(typeof(DiagramListBoxItem)));
        }

        /// <summary>
        /// 左边在画布上的位置
        /// </summary>
        public double Left
        {
            get => (double)this.GetValue(LeftProperty);
            set => this.SetValue(LeftProperty, value);
        }

        /// <summary>
        /// 上边在画布上的位置
        /// </summary>
        public double Top
        {
            get => (double)this.GetValue(TopProperty);
            set => this.SetValue(TopProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (this.resizeThumb != null)
            {
                // Detaching first stops a replaced template from leaving this handler on the old
                // thumb.
                this.resizeThumb.DragDelta -= this.ResizeThumb_DragDelta;
            }
            base.OnApplyTemplate();
            this.resizeThumb = this.GetTemplateChild(ResizeThumbPart) as Thumb;
            if (this.resizeThumb != null)
            {
                this.resizeThumb.DragDelta += this.ResizeThumb_DragDelta;
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Grows from the rendered size. For example, ActualWidth 30 with HorizontalChange -15
            // gives 15, which is raised to MinSize 20. SetCurrentValue leaves any binding on Width
            // and Height in place.
            this.SetCurrentValue(WidthProperty, Math.Max(MinSize, this.ActualWidth + e.HorizontalChange));
            this.SetCurrentValue(HeightProperty, Math.Max(MinSize, this.ActualHeight + e.VerticalChange));
            // Marked handled so the drag event does not bubble up to the item's ancestors.
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A move needs a Canvas parent; without one, the base selection behaviour still runs
            // but no drag starts.
            if (VisualParentCanvas(this) is not IInputElement canvas)
            {
                return;
            }
            this.moving = true;
            // The pointer is measured against the canvas, not the item, because the item itself
            // moves under the pointer during the drag.
            this.moveStart = e.GetPosition(canvas);
            this.positionAtStart = new Point(this.Left, this.Top);
            // Capture keeps move and button-up events arriving when the pointer leaves the item.
            this.CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.moving || VisualParentCanvas(this) is not IInputElement canvas)
            {
                return;
            }
            // For example, a press at (100,50) with the item at (10,10), and the pointer now at
            // (130,40), gives offset (30,-10), so Left becomes 40 and Top 0.
            var offset = e.GetPosition(canvas) - this.moveStart;
            this.SetCurrentValue(LeftProperty, this.positionAtStart.X + offset.X);
            this.SetCurrentValue(TopProperty, this.positionAtStart.Y + offset.Y);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.EndMove();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Losing capture in any other way also ends the move, so later mouse moves cannot drag
            // without a new press.
            this.moving = false;
        }

        private void EndMove()
        {
            if (this.moving)
            {
                this.moving = false;
                // ReleaseMouseCapture also raises LostMouseCapture; moving is already false by
                // then.
                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// 放置本项的画布；不在画布上（如直接写在模板里）时为 null
        /// </summary>
        private static Canvas VisualParentCanvas(DependencyObject element)
        {
            return System.Windows.Media.VisualTreeHelper.GetParent(element) as Canvas;
        }
    }
}
