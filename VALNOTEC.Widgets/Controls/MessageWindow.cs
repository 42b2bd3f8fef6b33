using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 屏幕下方的提示消息，几秒后自动消失
    /// </summary>
    public class MessageWindow : Window
    {
        /// <summary>
        /// 提示显示的时长
        /// </summary>
        public static TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);

        private static MessageWindow current;

        private readonly TextBlock text;
        private readonly DispatcherTimer timer;

        private MessageWindow()
        {
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = Brushes.Transparent;
            this.Topmost = true;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.ResizeMode = ResizeMode.NoResize;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.text = new TextBlock
            {
                Foreground = Brushes.White,
                FontSize = 16,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 600,
            };
            this.Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x20, 0x20, 0x20)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(20, 10, 20, 10),
                Child = this.text,
            };
            this.timer = new DispatcherTimer { Interval = Duration };
            this.timer.Tick += (s, e) => Shut();
            this.SizeChanged += (s, e) => this.PlaceOnScreen();
        }

        /// <summary>
        /// 显示提示；已有提示时换成新内容并重新计时
        /// </summary>
        public static void Show(string message)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => Show(message));
                return;
            }
            current ??= new MessageWindow();
            current.text.Text = message;
            current.timer.Stop();
            current.timer.Interval = Duration;
            current.timer.Start();
            if (!current.IsVisible)
            {
                current.Show();
            }
            current.PlaceOnScreen();
        }

        /// <summary>
        /// 关闭提示（程序退出时调用）
        /// </summary>
        public static void Shut()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(Shut);
                return;
            }
            if (current != null)
            {
                current.timer.Stop();
                current.Close();
                current = null;
            }
        }

        /// <summary>
        /// 放在主屏工作区水平居中、靠下的位置
        /// </summary>
        private void PlaceOnScreen()
        {
            var area = SystemParameters.WorkArea;
            this.Left = area.Left + (area.Width - this.ActualWidth) / 2;
            this.Top = area.Top + area.Height * 0.8 - this.ActualHeight / 2;
        }
    }
}
