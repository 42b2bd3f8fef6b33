using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NLog;

namespace VALNOTEC.Widgets.Controls
{
    /// <summary>
    /// 截图窗口：盖住所有屏幕，拖动鼠标框选区域后保存为 PNG。
    /// “保存”（或双击选区、回车）存到 <see cref="baseSaveImageDir"/> 并调用 <see cref="CompleteAction"/>；
    /// “另存为”让用户选文件并调用 <see cref="SaveAsAction"/>；“取消”、Esc 或右键关闭且不回调。
    /// </summary>
    public class ScreenShotWin : Window
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly BitmapSource screen;
        private readonly Canvas canvas = new Canvas();
        private readonly Rectangle selection = new Rectangle
        {
            Stroke = Brushes.DeepSkyBlue,
            StrokeThickness = 2,
            Fill = Brushes.Transparent,
            Visibility = Visibility.Collapsed,
        };
        private readonly StackPanel toolbar = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
        private Point start;
        private bool selecting;
        private Rect area = Rect.Empty;

        public ScreenShotWin()
        {
            this.screen = NativeMethods.CaptureVirtualScreen();
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.Topmost = true;
            this.Cursor = Cursors.Cross;
            this.Left = SystemParameters.VirtualScreenLeft;
            this.Top = SystemParameters.VirtualScreenTop;
            this.Width = SystemParameters.VirtualScreenWidth;
            this.Height = SystemParameters.VirtualScreenHeight;

            var image = new Image { Source = this.screen, Stretch = Stretch.Fill, Width = this.Width, Height = this.Height };
            var shade = new Rectangle { Fill = new SolidColorBrush(Color.FromArgb(0x60, 0, 0, 0)), Width = this.Width, Height = this.Height, IsHitTestVisible = false };
            this.toolbar.Children.Add(this.CreateButton("保存", async () => await this.SaveAsync(false)));
            this.toolbar.Children.Add(this.CreateButton("另存为", async () => await this.SaveAsync(true)));
            this.toolbar.Children.Add(this.CreateButton("取消", this.Close));
            this.canvas.Children.Add(image);
            this.canvas.Children.Add(shade);
            this.canvas.Children.Add(this.selection);
            this.canvas.Children.Add(this.toolbar);
            this.Content = this.canvas;
        }

        /// <summary>
        /// “保存”时图片存放的文件夹
        /// </summary>
        public string baseSaveImageDir { get; set; }

        /// <summary>
        /// 另存为之后的回调：是否成功、提示文字
        /// </summary>
        public Func<bool, string, Task> SaveAsAction { get; set; }

        /// <summary>
        /// 保存之后的回调：是否成功、提示文字
        /// </summary>
        public Func<bool, string, Task> CompleteAction { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2 && !this.area.IsEmpty && this.area.Contains(e.GetPosition(this.canvas)))
            {
                _ = this.SaveAsync(false);
                return;
            }
            this.start = e.GetPosition(this.canvas);
            this.selecting = true;
            this.toolbar.Visibility = Visibility.Collapsed;
            this.CaptureMouse();
            this.UpdateSelection(this.start);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.selecting)
            {
                this.UpdateSelection(e.GetPosition(this.canvas));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this.selecting)
            {
                return;
            }
            this.selecting = false;
            this.ReleaseMouseCapture();
            this.UpdateSelection(e.GetPosition(this.canvas));
            if (this.area.Width < 2 || this.area.Height < 2)
            {
                this.area = Rect.Empty;
                this.selection.Visibility = Visibility.Collapsed;
                return;
            }
            Canvas.SetLeft(this.toolbar, this.area.Left);
            Canvas.SetTop(this.toolbar, this.area.Bottom + 30 < this.Height ? this.area.Bottom + 4 : this.area.Top + 4);
            this.toolbar.Visibility = Visibility.Visible;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            this.Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            else if (e.Key == Key.Enter && !this.area.IsEmpty)
            {
                _ = this.SaveAsync(false);
            }
        }

        private Button CreateButton(string text, Action action)
        {
            var button = new Button { Content = text, Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(0, 0, 4, 0), Cursor = Cursors.Arrow };
            button.Click += (s, e) => action();
            return button;
        }

        private void UpdateSelection(Point current)
        {
            this.area = new Rect(this.start, current);
            Canvas.SetLeft(this.selection, this.area.Left);
            Canvas.SetTop(this.selection, this.area.Top);
            this.selection.Width = this.area.Width;
            this.selection.Height = this.area.Height;
            this.selection.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 把选区裁成像素图，保存后关闭窗口并回调
        /// </summary>
        private async Task SaveAsync(bool saveAs)
        {
            if (this.area.IsEmpty)
            {
                return;
            }
            var callback = saveAs ? this.SaveAsAction : this.CompleteAction;
            string file;
            if (saveAs)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "PNG 图片|*.png",
                    FileName = DefaultFileName(),
                    InitialDirectory = this.baseSaveImageDir ?? "",
                };
                if (dialog.ShowDialog(this) != true)
                {
                    return;
                }
                file = dialog.FileName;
            }
            else
            {
                file = System.IO.Path.Combine(this.baseSaveImageDir ?? "", DefaultFileName());
            }

            bool success;
            string message;
            try
            {
                var pixels = this.ToPixels(this.area);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(new CroppedBitmap(this.screen, pixels)));
                var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file));
                Directory.CreateDirectory(folder);
                using (var stream = File.Create(file))
                {
                    encoder.Save(stream);
                }
                success = true;
                message = $"截图已保存：{file}";
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                success = false;
                message = $"截图保存失败：{ex.Message}";
            }
            this.Close();
            if (callback != null)
            {
                await callback(success, message);
            }
        }

        /// <summary>
        /// 窗口坐标（WPF 单位）转成截屏图上的像素区域
        /// </summary>
        private Int32Rect ToPixels(Rect rect)
        {
            double xRate = this.screen.PixelWidth / this.Width;
            double yRate = this.screen.PixelHeight / this.Height;
            int x = Math.Max(0, (int)Math.Round(rect.X * xRate));
            int y = Math.Max(0, (int)Math.Round(rect.Y * yRate));
            int w = Math.Min(this.screen.PixelWidth - x, (int)Math.Round(rect.Width * xRate));
            int h = Math.Min(this.screen.PixelHeight - y, (int)Math.Round(rect.Height * yRate));
            return new Int32Rect(x, y, Math.Max(1, w), Math.Max(1, h));
        }

        private static string DefaultFileName() => $"截图_{DateTime.Now:yyyyMMddHHmmssfff}.png";
    }
}
