using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VALNOTEC.Widgets.Interactivity;

namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 时间轨迹条：中线处为当前显示时间，两侧为带刻度的时间轴，图钉标在各自的时间上。
    /// 拖动时间轴、点击某处或点击图钉都会改到新的时间并引发 <see cref="TimeChanged"/>；
    /// 滚轮缩放可见的时间范围。
    /// </summary>
    public class TimeBar : Control
    {
        /// <summary>
        /// 刻度间隔的候选值，从密到疏
        /// </summary>
        private static readonly TimeSpan[] TickSteps =
        {
            TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30),
            TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30),
            TimeSpan.FromHours(1), TimeSpan.FromHours(3), TimeSpan.FromHours(6), TimeSpan.FromHours(12), TimeSpan.FromDays(1),
        };

        private static readonly TimeSpan MinSpan = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan MaxSpan = TimeSpan.FromDays(7);
        private const double DragThreshold = 3;
        private const double ThumbtackHitWidth = 6;

        public static readonly DependencyProperty SnapToTickProperty =
            DependencyProperty.Register(nameof(SnapToTick), typeof(bool), typeof(TimeBar), new PropertyMetadata(false));

        public static readonly RoutedEvent TimeChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(TimeChanged), RoutingStrategy.Bubble, typeof(EventHandler<FunctionEventArgs<DateTime>>), typeof(TimeBar));

        private readonly Dictionary<Guid, (string Text, DateTime Time)> thumbtacks = new Dictionary<Guid, (string Text, DateTime Time)>();
        private DateTime showTime = DateTime.Now;
        private TimeSpan span = TimeSpan.FromHours(1);
        private bool pressed;
        private bool dragging;
        private Point pressPoint;
        private DateTime pressTime;
        private Guid? pressedThumbtack;

        static TimeBar()
        {
            BackgroundProperty.OverrideMetadata(typeof(TimeBar), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
            ForegroundProperty.OverrideMetadata(typeof(TimeBar), new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
            MinHeightProperty.OverrideMetadata(typeof(TimeBar), new FrameworkPropertyMetadata(30.0));
            ClipToBoundsProperty.OverrideMetadata(typeof(TimeBar), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// 用户改动时间（拖动、点击、点图钉）后引发，Info 为新时间
        /// </summary>
        public event EventHandler<FunctionEventArgs<DateTime>> TimeChanged
        {
            add => this.AddHandler(TimeChangedEvent, value);
            remove => this.RemoveHandler(TimeChangedEvent, value);
        }

        /// <summary>
        /// 用户改动的时间是否对齐到最近的刻度
        /// </summary>
        public bool SnapToTick
        {
            get => (bool)this.GetValue(SnapToTickProperty);
            set => this.SetValue(SnapToTickProperty, value);
        }

        /// <summary>
        /// 设置显示时间（走时）；用户拖动时间轴期间不改
        /// </summary>
        public void SetShowTime(DateTime time)
        {
            if (this.dragging)
            {
                return;
            }
            this.showTime = time;
            this.InvalidateVisual();
        }

        /// <summary>
        /// 当前显示时间
        /// </summary>
        public DateTime GetShowTime()
        {
            return this.showTime;
        }

        /// <summary>
        /// 添加图钉；同一 id 已有时替换
        /// </summary>
        public void AddThumbtack(Guid id, string text, DateTime time)
        {
            this.thumbtacks[id] = (text, time);
            this.InvalidateVisual();
        }

        public void RemoveThumbtack(Guid id)
        {
            if (this.thumbtacks.Remove(id))
            {
                this.InvalidateVisual();
            }
        }

        public void RemoveAllThumbtack()
        {
            this.thumbtacks.Clear();
            this.InvalidateVisual();
        }

        private double SecondsPerPixel => this.span.TotalSeconds / Math.Max(1, this.ActualWidth);

        private double XOf(DateTime time) => this.ActualWidth / 2 + (time - this.showTime).TotalSeconds / this.SecondsPerPixel;

        private DateTime TimeAt(double x) => this.showTime.AddSeconds((x - this.ActualWidth / 2) * this.SecondsPerPixel);

        /// <summary>
        /// 刻度间隔：相邻刻度至少相隔 <paramref name="minPixels"/>
        /// </summary>
        private TimeSpan TickStep(double minPixels)
        {
            return TickSteps.FirstOrDefault(s => s.TotalSeconds / this.SecondsPerPixel >= minPixels, TickSteps[^1]);
        }

        private static DateTime Snap(DateTime time, TimeSpan step)
        {
            long ticks = (time.Ticks + step.Ticks / 2) / step.Ticks * step.Ticks;
            return new DateTime(ticks, time.Kind);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.pressed = true;
            this.dragging = false;
            this.pressPoint = e.GetPosition(this);
            this.pressTime = this.showTime;
            this.pressedThumbtack = this.thumbtacks
                .Where(t => Math.Abs(this.XOf(t.Value.Time) - this.pressPoint.X) <= ThumbtackHitWidth && this.pressPoint.Y <= this.ActualHeight / 2)
                .Select(t => (Guid?)t.Key)
                .FirstOrDefault();
            this.CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.pressed)
            {
                return;
            }
            double dx = e.GetPosition(this).X - this.pressPoint.X;
            if (!this.dragging && Math.Abs(dx) < DragThreshold)
            {
                return;
            }
            this.dragging = true;
            this.showTime = this.pressTime.AddSeconds(-dx * this.SecondsPerPixel);
            this.InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this.pressed)
            {
                return;
            }
            this.pressed = false;
            this.ReleaseMouseCapture();
            DateTime time;
            if (this.dragging)
            {
                time = this.showTime;
            }
            else if (this.pressedThumbtack is Guid id && this.thumbtacks.TryGetValue(id, out var thumbtack))
            {
                time = thumbtack.Time;
            }
            else
            {
                time = this.TimeAt(e.GetPosition(this).X);
            }
            this.dragging = false;
            if (this.SnapToTick && this.pressedThumbtack is null)
            {
                time = Snap(time, this.TickStep(8));
            }
            this.showTime = time;
            this.InvalidateVisual();
            this.RaiseEvent(new FunctionEventArgs<DateTime>(TimeChangedEvent, this) { Info = time });
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (this.pressed)
            {
                // 拖动被打断（如弹出窗口）时回到按下前的时间
                this.pressed = false;
                this.dragging = false;
                this.showTime = this.pressTime;
                this.InvalidateVisual();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var newSpan = e.Delta > 0 ? this.span / 2 : this.span * 2;
            this.span = newSpan < MinSpan ? MinSpan : newSpan > MaxSpan ? MaxSpan : newSpan;
            this.InvalidateVisual();
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            double width = this.ActualWidth;
            double height = this.ActualHeight;
            dc.DrawRectangle(this.Background, null, new Rect(0, 0, width, height));
            if (width <= 0 || height <= 0)
            {
                return;
            }

            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            var tickPen = new Pen(this.Foreground, 1);
            var minor = this.TickStep(8);
            var major = TickSteps.FirstOrDefault(s => s.Ticks % minor.Ticks == 0 && s.TotalSeconds / this.SecondsPerPixel >= 80, TickSteps[^1]);
            string format = major >= TimeSpan.FromDays(1) ? "MM-dd" : major >= TimeSpan.FromMinutes(1) ? "HH:mm" : "HH:mm:ss";

            // 刻度与刻度时间
            for (var t = Snap(this.TimeAt(0), minor).AddTicks(-minor.Ticks); t <= this.TimeAt(width); t = t.AddTicks(minor.Ticks))
            {
                double x = this.XOf(t);
                bool isMajor = t.Ticks % major.Ticks == 0;
                dc.DrawLine(tickPen, new Point(x, 0), new Point(x, height * (isMajor ? 0.35 : 0.2)));
                if (isMajor)
                {
                    var label = this.Text(t.ToString(format, CultureInfo.CurrentCulture), typeface, this.Foreground, pixelsPerDip);
                    dc.DrawText(label, new Point(x - label.Width / 2, height * 0.35));
                }
            }

            // 图钉
            foreach (var thumbtack in this.thumbtacks.Values)
            {
                double x = this.XOf(thumbtack.Time);
                if (x < -ThumbtackHitWidth || x > width + ThumbtackHitWidth)
                {
                    continue;
                }
                var pin = new StreamGeometry();
                using (var ctx = pin.Open())
                {
                    ctx.BeginFigure(new Point(x - 5, 0), true, true);
                    ctx.LineTo(new Point(x + 5, 0), true, false);
                    ctx.LineTo(new Point(x, 10), true, false);
                }
                dc.DrawGeometry(Brushes.Orange, null, pin);
                if (!string.IsNullOrEmpty(thumbtack.Text))
                {
                    var label = this.Text(thumbtack.Text, typeface, Brushes.Orange, pixelsPerDip);
                    label.MaxTextWidth = 120;
                    label.MaxLineCount = 1;
                    label.Trimming = TextTrimming.CharacterEllipsis;
                    dc.DrawText(label, new Point(x + 6, 0));
                }
            }

            // 中线与当前时间
            var centerPen = new Pen(Brushes.Red, 2);
            dc.DrawLine(centerPen, new Point(width / 2, 0), new Point(width / 2, height));
            var now = this.Text(this.showTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture), typeface, Brushes.Red, pixelsPerDip);
            dc.DrawText(now, new Point(width / 2 + 4, height - now.Height));
        }

        private FormattedText Text(string text, Typeface typeface, Brush brush, double pixelsPerDip)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, this.FontSize, brush, pixelsPerDip);
        }
    }
}
