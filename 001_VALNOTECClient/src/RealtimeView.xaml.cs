/*
 * Code-behind for the realtime work view that passes user actions to the RealtimeViewModel in
 * DataContext: copy and paste call it, the loaded drawing layer is handed to it, stop clears the
 * Items selection, and GetRecordArea reports the recording rectangle in screen pixels.
 */
using VALNOTEC.Widgets;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VALNOTEC.Widgets;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 工作界面
    /// </summary>
    public partial class RealtimeView : UserControl
    {

        private readonly Caliburn.Micro.IEventAggregator eventAggregator = Caliburn.Micro.IoC.Get<Caliburn.Micro.IEventAggregator>();
        public RealtimeView()
        {
            this.InitializeComponent();
        }


        private void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.Items != null)
            {
                // An index of -1 leaves no item selected.
                this.Items.SelectedIndex = -1;
            }
        }


        /// <summary>
        /// 获取录像区域
        /// </summary>
        /// <returns></returns>
        internal Tuple<int, int, int, int> GetRecordArea()
        {
            var origin = this.top_grid.PointToScreen(new Point(0, 0));

            // The width and height are scaled by the NativeMethods rates, while PointToScreen
            // already gives screen coordinates.
            Point size = new Point(this.top_grid.ActualWidth * NativeMethods.DpiXRate, this.top_grid.ActualHeight * NativeMethods.DpiYRate);

            // Each value is cut down to an even number; for example an origin of 101 becomes 100
            // and a width of 1367 becomes 1366.
            return Tuple.Create((int)origin.X % 2 == 0 ? (int)origin.X : (int)origin.X - 1, (int)origin.Y % 2 == 0 ? (int)origin.Y : (int)origin.Y - 1,
                        (int)size.X % 2 == 0 ? (int)size.X : (int)size.X - 1, (int)size.Y % 2 == 0 ? (int)size.Y : (int)size.Y - 1);
        }


        /// <summary>
        /// 涂鸦层交给舞台，画笔和箭头在它上面画
        /// </summary>
        private void MarkPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // When DataContext is not a RealtimeViewModel, the layer is not handed over.
            if (this.DataContext is RealtimeViewModel viewModel)
            {
                viewModel.MarkPanel = this.mark_panel;
            }
        }


        /// <summary>
        /// Ctrl+C 复制选中的素材
        /// </summary>
        private void CopyMaterialItem_Execute(object sender, ExecutedRoutedEventArgs e) => (this.DataContext as RealtimeViewModel)?.CopyMaterialCommand();


        private void PastMaterialItem_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.DataContext is RealtimeViewModel viewModel)
            {
                viewModel.PastMaterialCommand();
            }
        }
    }
}
