/*
 * Keeps a set of material view models all active at once on the realtime screen and drives them as
 * a group: it adds or reuses them when a MaterialResourceMsg arrives, plays, seeks, pauses, stops,
 * hides, deletes and clones them, and refreshes Office items when a file sync finishes. It also
 * hosts an annotation layer where mouse-down, mouse-move and mouse-up handlers, called in that
 * order, draw pen strokes and arrows into MarkCollection. During a drag, startPoint, the points
 * list, the current Path and one shared StreamGeometry carry state from one handler to the next.
 * Message handlers run on the UI thread, so they can change Items and bound properties directly.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using VALNOTEC.Models;
using VALNOTEC.Widgets.Controls;
using VALNOTEC.Widgets.Interactivity;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VALNOTEC.Client
{
    /// <summary>
    /// The AllActive conductor keeps every activated item active at once, and closing an item
    /// removes it from Items; the two IHandle interfaces receive the materials to add and the
    /// file-sync notices.
    /// </summary>
    public class RealtimeViewModel : Conductor<MaterialViewModel>.Collection.AllActive,
        IHandle<MaterialResourceMsg>
        , IHandle<SyncPushFileComplateMsg>
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly ILifetimeScope lifetimeScope;
        private readonly IEventAggregator eventAggregator;
        private readonly WindowAccessor windowAccessor;
        private readonly DataAccessor dataAccessor;
        private readonly MaterialSyncAccessor materialSyncAccessor;
        private readonly MaterialFactory materialFactory;

        private MaterialViewModel selectedMaterial;
        private ImageSource realtimeViewBackground;
        private bool isEdit;
        private ItemsControl markPanel;

        #region 涂鸦参数

        /// <summary>
        /// Set on left-button down in MarkPanel coordinates; it is the first point of a pen stroke,
        /// the tail of an arrow and the position of inserted text.
        /// </summary>
        private Point startPoint;
        private SolidColorBrush selectedBrush = Brushes.Red;
        private double selectedLineThickness = 5;

        private int selectedFontSize = 32;
        private TextMaterialViewModel TextMaterial;
        /// <summary>
        /// One geometry is reopened on every mouse move; each Path gets a clone, so rebuilding it
        /// for the next move or the next shape leaves shapes already drawn unchanged.
        /// </summary>
        private readonly StreamGeometry geometry = new StreamGeometry();
        /// <summary>
        /// The shape being drawn in the current drag; null means the next move starts a new Path,
        /// and mouse-up resets it to null.
        /// </summary>
        private Path MarkPath, ArrowPath;
        private BindableCollection<UIElement> markCollection = new BindableCollection<UIElement>();
        /// <summary>
        /// For the pen it gathers every point of the current stroke; for the arrow it is replaced
        /// on each move by the computed outline.
        /// </summary>
        private List<Point> points;
        private ToolType toolType = ToolType.None;
        /// <summary>
        /// Recomputed in CreateArrow from the line thickness each time an arrow is drawn.
        /// </summary>
        private double ArrowLength; //箭头长度
        /// <summary>
        /// In radians, because it is added to and subtracted from the Atan result to give the two
        /// sides of the head.
        /// </summary>
        private double ArrowAngle = 0.45;//箭头角度
        #endregion
        /// <summary>
        /// Blocks a second paste from starting while an earlier one is still awaiting its clone.
        /// </summary>
        private bool _isPastMaterialCommandBusy;
        public RealtimeViewModel(ILifetimeScope lifetimeScope, IEventAggregator eventAggregator, WindowAccessor windowAccessor, DataAccessor dataAccessor, MaterialSyncAccessor materialSyncAccessor)
        {
            this.lifetimeScope = lifetimeScope;
            this.eventAggregator = eventAggregator;
            this.windowAccessor = windowAccessor;
            this.dataAccessor = dataAccessor;
            this.materialSyncAccessor = materialSyncAccessor;
            // Resolved from the scope rather than injected, and used only when cloning pasted
            // materials.
            this.materialFactory = lifetimeScope.Resolve<MaterialFactory>();
            // Messages are delivered on the UI thread, which the handlers need because they change
            // Items and bound properties.
            this.eventAggregator.SubscribeOnUIThread(this);
        }

        /// <summary>
        /// 选中的素材
        /// </summary>
        public MaterialViewModel SelectedMaterial
        {
            get => this.selectedMaterial;
            set
            {
                // The equality check skips the change notification when the same material is set
                // again.
                if (object.Equals(this.selectedMaterial, value))
                    return;

                this.selectedMaterial = value;
                this.OnPropertyChanged(() => this.SelectedMaterial);
            }
        }

        /// <summary>
        /// Cleared while ResetAllPlaybackAsync seeks, and set back to true in the finally blocks of
        /// both playback methods.
        /// </summary>
        private bool isTimeBarEnabled = true;
        public bool IsTimeBarEnabled
        {
            get => isTimeBarEnabled;
            set
            {
                if (this.isTimeBarEnabled == value)
                    return;
                this.isTimeBarEnabled = value;
                this.OnPropertyChanged(() => IsTimeBarEnabled);
            }
        }


        /// <summary>
        /// 实时训练画面的背景图
        /// </summary>
        public ImageSource RealtimeViewBackground
        {
            get => this.realtimeViewBackground;
            set
            {
                if (object.Equals(this.realtimeViewBackground, value))
                    return;

                this.realtimeViewBackground = value;
                this.OnPropertyChanged(() => this.RealtimeViewBackground);
            }
        }

        /// <summary>
        /// 是否编辑中
        /// </summary>
        public bool IsEdit
        {
            get => this.isEdit;
            set
            {
                if (this.isEdit == value)
                    return;

                this.isEdit = value;
                this.OnPropertyChanged(() => this.IsEdit);
            }
        }

        /// <summary>
        /// 涂鸦层
        /// </summary>
        public ItemsControl MarkPanel
        {
            // Must be set before the mouse handlers run, since they take positions relative to it
            // and capture the mouse on it.
            get => markPanel;
            set
            {
                if (object.Equals(this.markPanel, value)) return;
                markPanel = value;
                this.OnPropertyChanged(() => MarkPanel);
            }
        }

        /// <summary>
        /// 画笔颜色
        /// </summary>
        public SolidColorBrush SelectedBrush
        {
            get => this.selectedBrush;
            set
            {
                if (object.Equals(this.selectedBrush, value))
                    return;

                this.selectedBrush = value;
                this.OnPropertyChanged(() => this.SelectedBrush);
            }
        }

        /// <summary>
        /// 画笔粗细
        /// </summary>
        public double SelectedLineThickness
        {
            get => this.selectedLineThickness;
            set
            {
                if (this.selectedLineThickness == value)
                    return;

                this.selectedLineThickness = value;
                this.OnPropertyChanged(() => this.SelectedLineThickness);
            }
        }

        /// <summary>
        /// 字号
        /// </summary>
        public int SelectedFontSize
        {
            get => this.selectedFontSize;
            set
            {
                if (this.selectedFontSize == value)
                    return;

                this.selectedFontSize = value;
                this.OnPropertyChanged(() => this.SelectedFontSize);
            }
        }

        /// <summary>
        /// 选中工具一样
        /// </summary>
        public ToolType ToolType
        {
            // Chooses what a left-button drag draws; only Pen and Arrow draw anything in the move
            // handler.
            get => this.toolType;
            set
            {
                if (this.toolType == value)
                    return;

                this.toolType = value;
                this.OnPropertyChanged(() => this.ToolType);
            }
        }

        /// <summary>
        /// 涂鸦集
        /// </summary>
        public BindableCollection<UIElement> MarkCollection
        {
            // Each drawn Path is appended here, so the last element is always the most recent
            // shape.
            get => this.markCollection;
            set
            {
                if (Equals(this.MarkCollection, value))
                    return;

                this.markCollection = value;
                this.OnPropertyChanged(() => this.MarkCollection);
            }
        }

        /// <summary>
        /// MarkPanel_PreviewMouseLeftButtonDown
        /// </summary>
        /// <param name="args"></param>
        public void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            // Capturing the mouse keeps move and up events coming to the panel even if the pointer
            // leaves it during a drag.
            startPoint = args.GetPosition(MarkPanel);
            MarkPanel.CaptureMouse();
        }

        /// <summary>
        ///   MarkPanel_PreviewMouseMove
        /// </summary>
        /// <param name="e"></param>
        public void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Moves without the left button pressed are ignored, so only drags draw.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                switch (ToolType)
                {
                    case ToolType.None:
                    case ToolType.Erase:
                    case ToolType.Eraser:
                        break;
                    case ToolType.Pen:
                        DrawMark();
                        break;
                    case ToolType.Arrow:
                        DrawArrow();
                        break;
                    case ToolType.Text:
                    case ToolType.Line:
                    case ToolType.Rectangle:
                    case ToolType.Ellipse:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        ///  MarkPanel_PreviewMouseLeftButtonUp
        /// </summary>
        /// <param name="args"></param>
        public void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            // Clearing the in-progress Path ends that shape; it stays in MarkCollection, and the
            // next drag creates a new Path.
            switch (ToolType)
            {
                case ToolType.Pen:
                    if (MarkPath != null)
                    {
                        MarkPath = null;
                    }
                    break;
                case ToolType.Arrow:
                    if (ArrowPath != null)
                    {
                        ArrowPath = null;
                    }
                    break;
                case ToolType.Erase:
                    break;
                case ToolType.Eraser:
                    break;
                case ToolType.None:
                    break;
                case ToolType.Text:
                    break;
                case ToolType.Line:
                    break;
                case ToolType.Rectangle:
                    break;
                case ToolType.Ellipse:
                    break;
                default:
                    break;
            }
            // Capture is released for every tool, including those that drew nothing.
            MarkPanel.ReleaseMouseCapture();
        }

        /// <summary>
        /// 涂鸦撤销
        /// </summary>
        public void Revoke()
        {
            // Removes the most recently added stroke or arrow; on an empty collection it does
            // nothing.
            if (MarkCollection.Count > 0)
            {
                MarkCollection.RemoveAt(MarkCollection.Count - 1);
            }
        }

        /// <summary>
        /// 涂鸦清空
        /// </summary>
        public void ClearMark()
        {
            MarkCollection.Clear();
        }

        /// <summary>
        /// 涂鸦
        /// </summary>
        private void DrawMark()
        {
            // The first move of a drag creates the Path with the brush and thickness in effect at
            // that moment, so changing them mid-stroke does not affect the stroke in progress.
            if (MarkPath == null)
            {
                MarkPath = new Path
                {
                    Stroke = SelectedBrush,
                    StrokeThickness = SelectedLineThickness,
                };
                points = new List<Point> { startPoint };
                MarkCollection.Add(MarkPath);
            }
            // Position is read from the mouse relative to MarkPanel, the same space as startPoint.
            Point endPoint = Mouse.GetPosition(MarkPanel);
            points.Add(endPoint);
            // The whole polyline is rebuilt from all points on every move; after three moves
            // points holds four entries, giving one BeginFigure at the start and three LineTo
            // segments. The figure is open and the pen Path has no Fill, so only the stroke shows.
            using (StreamGeometryContext context = geometry.Open())
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (i == 0)
                    {
                        // begin figure  
                        context.BeginFigure(points[0], true, false);
                    }
                    else
                    {
                        context.LineTo(points[i], true, true);
                    }
                }
            }
            MarkPath.Data = geometry.Clone();


        }

        /// <summary>
        /// 箭头
        /// </summary>
        private void DrawArrow()
        {
            // The arrow is a filled outline in the selected brush; the thickness changes its size
            // through ArrowLength in CreateArrow.
            if (ArrowPath == null)
            {
                ArrowPath = new Path
                {
                    Fill = SelectedBrush,
                    StrokeThickness = SelectedLineThickness,
                };
                MarkCollection.Add(ArrowPath);
            }
            Point endPoint = Mouse.GetPosition(MarkPanel);
            // The outline always runs from the fixed start to the current pointer, so the arrow
            // stretches as the drag goes on rather than growing a trail.
            points = CreateArrow(startPoint, endPoint);
            using (StreamGeometryContext context = geometry.Open())
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (i == 0)
                    {
                        // begin figure  
                        context.BeginFigure(points[0], true, false);
                    }
                    else
                    {
                        context.LineTo(points[i], true, true);
                    }
                }
            }
            ArrowPath.Data = geometry.Clone();
        }
        /// <summary>
        /// 生成箭头的点集合
        /// </summary>
        /// <param name="start">箭头起点</param>
        /// <param name="end">箭头终点</param> 
        /// <returns>生成箭头的点集合</returns>
        public List<Point> CreateArrow(Point start, Point end)
        {
            // With the default thickness 5 the head sides are 5 * 2 + 7 = 17 long.
            ArrowLength = SelectedLineThickness * 2 + 7;
            // The slope is computed as dy/dx, so a vertical drag (equal X) divides by zero and
            // Atan yields plus or minus pi/2 in the drag's direction; a zero-length drag gives NaN
            // and the head points are NaN.
            double angle = Math.Atan((end.Y - start.Y) / (end.X - start.X));
            double angleUp = angle - ArrowAngle;
            double angleDown = angle + ArrowAngle;

            // Atan only returns angles in (-pi/2, pi/2), so it cannot tell a rightward drag from a
            // leftward one; this sign flips the head back toward the start when the drag goes
            // right or straight up or down, and forward when it goes left.
            int direction = end.X >= start.X ? -1 : 1;
            // Example: start (0,0), end (100,0), length 17: angle 0, direction -1, so A = (100 -
            // 17·cos 0.45, 17·sin 0.45) ≈ (84.69, 7.40) and B ≈ (84.69, -7.40), the two corners
            // behind the tip.
            double aX = end.X + direction * ArrowLength * Math.Cos(angleUp);
            double aY = end.Y + direction * ArrowLength * Math.Sin(angleUp);

            double bX = end.X + direction * ArrowLength * Math.Cos(angleDown);
            double bY = end.Y + direction * ArrowLength * Math.Sin(angleDown);

            // Seven points outline a tapered shaft and a head: from start to the point a quarter
            // of the way from A to B, out to A, to the tip at end, to B, back in to the
            // three-quarter point, and back to start. In the example the inner points are (84.69,
            // 3.70) and (84.69, -3.70), so the shaft's base is half the head's width and narrows
            // to a point at start.
            return new List<Point> { start, new Point(aX + 0.25 * (bX - aX), aY + 0.25 * (bY - aY)), new Point(aX, aY), end, new Point(bX, bY), new Point(aX + 0.75 * (bX - aX), aY + 0.75 * (bY - aY)), start };
        }


        /// <summary>
        /// 插入文字素材
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void DrawText(double width = 200, double height = 50)
        {
            // Creates the text material only once, while TextMaterial is null, at startPoint with
            // the current font size and brush and a default 200 by 50 size.
            if (TextMaterial == null)
            {
                //插入文本素材
                TextMaterial = lifetimeScope.Resolve<TextMaterialViewModel>();
                TextMaterial.FontSize = SelectedFontSize;
                TextMaterial.Foreground = SelectedBrush;
                TextMaterial.Position = startPoint;
                TextMaterial.Size = new Size(width, height);
                TextMaterial.Material.Ratio = MaterialRatio.其他;
                //通知MainWindow添加 文本素材 
                eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(TextMaterial));
            }
        }

        internal async Task EnsureAllRealplayingAsync()
        {
            try
            {
                // Only visible Hik realplay items that are not already playing are started, all at
                // once; errors are logged rather than thrown.
                var hikVideos = Items.OfType<HikRealplayMaterialViewModel>().ToArray();
                if (hikVideos.HaveItems())
                    await Task.WhenAll(hikVideos.Where(dd => !dd.IsHidden && !dd.GetPlayState()).Select(async dd => { await dd.PlayAsync(); return dd; }));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                IsTimeBarEnabled = true;
            }
        }

        internal async Task ResetAllPlaybackAsync(DateTime time)
        {
            try
            {
                // The time bar stays disabled while every playable item that reports CanPlay seeks
                // to the given time at once; if any fails, WhenAll throws and the error is logged.
                IsTimeBarEnabled = false;
                var playbacks = Items.OfType<IPlayByTimeAsync>().ToArray();
                if (playbacks.HaveItems())
                    await Task.WhenAll(playbacks.Where(dd => dd.CanPlay).Select(async dd => { await dd.PlayAsync(time); return dd; }));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                IsTimeBarEnabled = true;
            }
        }

        internal async Task UpdateMaterialsThumbtackAsync(ThumbtackRack rack)
        {
            // All items update their thumbtacks at once; exceptions are not caught here and reach
            // the caller.
            await Task.WhenAll(Items.Select(async item => await item.UpdateThumbtackAsync(rack)));
        }
        internal async Task UpdateMaterialsThumbtackAndPlayAsync(ThumbtackRack rack)
        {
            await Task.WhenAll(Items.Select(async item =>
            {
                //记录旧值
                var oldIsHiddenValue = item.IsHidden;
                // Hidden state is compared before and after the update: an item that the rack
                // makes visible is started at the rack's time, while items that were already
                // visible are not restarted.
                await item.UpdateThumbtackAsync(rack);
                if (rack.ThumbtackTime == null)
                {
                    // With no thumbtack time the rack only updates visibility and nothing is
                    // played.
                    return;
                }
                var time = rack.ThumbtackTime.Value;
                if (oldIsHiddenValue && !item.IsHidden && item is IPlayByTimeAsync playable)
                {
                    await playable.PlayAsync(time);
                }
            }));
        }

        internal async Task DeleteAllMaterialsAsync()
        {
            try
            {
                // Items are closed before Items is cleared and files are deleted; a failure at any
                // step is logged and the later steps are skipped.
                await this.DeactivateAllAsync(close: true);
                Items.Clear();
                dataAccessor.DeleteAllMaterialFile();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "删除所有素材操作发生异常");
            }
        }
        internal async Task DeleteMaterialAsync(MaterialViewModel material)
        {
            if (material == null) return;

            // Deletion runs only after the user confirms a dialog naming the material and its
            // type.
            if (await windowAccessor.ConfirmAsync(material.DisplayName, $"删除{material.Material.Type.GetEnumDescription()}素材"))
            {
                await DeleteMaterialAndFileAsync(material);
            }
        }

        public async Task HideMaterial(MaterialViewModel material)
        {
            if (material == null) return;
            // A material whose name is blank gets an empty name in the dialog.
            string name = string.IsNullOrWhiteSpace(material?.Material?.Name) ? "" : material.DisplayName;
            if (await windowAccessor.ConfirmAsync(name, $"移除素材"))
            {
                // Hiding keeps the material in Items and only stops its playback; HandleAsync can
                // later show a hidden Hik playback item again by reusing it.
                material.IsHidden = true;
                if (material is IStopAsync stoppable)
                    await stoppable.StopAsync();
            }
        }

        public async Task DeleteMaterial(IEnumerable<MaterialViewModel> materials)
        {
            // Returns without asking when there are no materials or every entry is null; null
            // entries are skipped later by DeleteMaterialAndFileAsync.
            if (materials == null || materials.Where(t => t != null).Count() == 0) return;

            var names = materials.Select(dd => dd?.DisplayName).ToArray();
            if (await windowAccessor.ConfirmAsync(string.Join(", ", names), $"删除 {names.Length} 个素材"))
            {
                // A snapshot is taken because closing each material removes it from Items, which
                // the passed sequence may be based on; materials are deleted one after another.
                foreach (var material in materials.ToArray())
                {
                    await DeleteMaterialAndFileAsync(material);
                }
            }
        }

        /// <summary>
        /// The material is stopped first, then closed, which removes it from Items, then its files
        /// are cleared, and finally the selection is reset.
        /// </summary>
        private async Task DeleteMaterialAndFileAsync(MaterialViewModel material)
        {
            if (material == null) return;

            if (material is IStopAsync stoppable)
                await stoppable.StopAsync();

            await DeactivateItemAsync(material, close: true);
            material.ClearFileWhenDelete();
            this.SelectedMaterial = null;
        }

        internal void SetBackground(string fileName)
        {
            try
            {
                // A missing file or a failure to load the image clears the background instead of
                // throwing.
                string filePath = dataAccessor.GetMaterialFile(fileName);
                if (System.IO.File.Exists(filePath))
                    RealtimeViewBackground = ImageHelper.FromPath(filePath);
                else
                    RealtimeViewBackground = null;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "加载场景背景图失败。file = {0}", fileName);
                RealtimeViewBackground = null;
            }
        }

        internal async Task RecordToFile(string filePath, TimeSpan duration, CancellationToken cancellation = default)
        {
            await Task.CompletedTask;
            // An empty path throws before any recording starts.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // Needs the RealtimeView to be attached; the four values of the record area are passed
            // to the recorder in order, and output goes to the configured video directory.
            var recordArea = this.GetView<RealtimeView>().GetRecordArea();

            FFmpegHelper.ScreenAreaRecord_NoMic_Execute(
                recordArea.Item1
                , recordArea.Item2
                , recordArea.Item3
                , recordArea.Item4
                , Setting.Config.VideoSaveDir
                , filePath);
        }

        public async Task PauseMaterialsAsync()
        {
            // Pauses every IPauseAsync item at once.
            await Task.WhenAll(Items.OfType<IPauseAsync>().Select(dd => dd.PauseAsync()));
        }
        public async Task ResumeMaterialsAsync()
        {
            // Resume targets IPauseResumeAsync items, which is a different interface from the one
            // PauseMaterialsAsync uses.
            await Task.WhenAll(this.Items.OfType<IPauseResumeAsync>().Select(dd => dd.ResumeAsync()));
        }



        public async Task ResumeMaterialsByReLoginAsync(DateTime time)
        {
            // After a re-login only Hik playback items are restarted at the given time.
            await Task.WhenAll(
                Items.OfType<HikPlaybackMaterialViewModel>().Select(dd => dd.PlayAsync(time, true))
                );
        }

        public async Task StopAllAsync()
        {
            // Stops every IStopAsync item at once.
            await Task.WhenAll(Items.OfType<IStopAsync>().Select(dd => dd.StopAsync()));
        }

        #region 快捷菜单

        /// <summary>
        /// 快捷复制
        /// </summary>
        public void CopyMaterialCommand()
        {
            if (this.SelectedMaterial == null) return;

            try
            {
                // Only the material's Id goes on the clipboard; pasting looks the Id up in the
                // current Items, so a paste does nothing once the source has been removed.
                var dataObject = new MaterialDataObject() { Id = this.SelectedMaterial.Id };
                // COMException from clipboard access is ignored.
                Clipboard.SetData(DataFormats.Serializable, dataObject);
            }
            catch (COMException)
            {

            }
        }

        /// <summary>
        /// 复制素材
        /// </summary>
        /// <returns></returns>
        public async void PastMaterialCommand()
        {
            // As an async void method it cannot be awaited by its caller, so this flag is what
            // stops overlapping pastes; finally clears it even on failure.
            if (_isPastMaterialCommandBusy)
                return;

            try
            {
                _isPastMaterialCommandBusy = true;

                if (Clipboard.ContainsData(DataFormats.Serializable))
                {
                    // Clipboard data that is not a MaterialDataObject casts to null and is
                    // ignored.
                    var dataObject = Clipboard.GetData(DataFormats.Serializable) as MaterialDataObject;
                    if (dataObject != null)
                    {
                        await this.CloneMaterialAsync(dataObject.Id);
                    }
                }
            }

            catch (COMException)
            {

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                _isPastMaterialCommandBusy = false;
            }
        }

        /// <summary>
        /// 克隆素材
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task CloneMaterialAsync(Guid id)
        {
            // If no item has that Id, nothing is cloned.
            var source = Items.FirstOrDefault(dd => dd.Id == id);
            if (source != null)
            {
                // The copy is a deep copy of the DTO with a new Id, so it shares no state with the
                // source and can itself be copied; it is added through this class's own
                // HandleAsync.
                var dto = CloneHelper.DeepCopy<MaterialDto>(source.Material);
                dto.Id = Guid.NewGuid();
                dto.Name += "_副本";
                dto.CreateTime = DateTime.Now;
                var copy = materialFactory.CreateMaterialViewModel(dto, null);
                await eventAggregator.PublishOnUIThreadAsync(new MaterialResourceMsg(copy));
            }
        }

        #endregion

        [System.ComponentModel.Bindable(true)]
        /// <summary>
        /// 按delete键删除素材
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task ConfirmDeleteMaterial(KeyEventArgs key)
        {
            // The Delete key only hides the selected material after confirmation; its files are
            // not deleted.
            if (key.Key != Key.Delete) return;
            var material = SelectedMaterial;
            if (material == null) return;

            await HideMaterial(material);
        }

        public void ToggleMax()
        {
        }

        public async Task OnSubTimeBarChangeEvent(FunctionEventArgs<DateTime> args)
        {
            // Forwards the new time bar value as a message for other handlers.
            await this.eventAggregator.PublishOnUIThreadAsync(new TimebarTimeChangedMsg(args.Info));
        }

        public void ClickThumbtack(object thumbtack)
        {

        }


        public async Task MaterialSelectionChanged()
        {
            // Announces the current selection to other subscribers after it changes.
            await this.eventAggregator.PublishOnUIThreadAsync(new RealtimeScreenSelectMeterialMsg(this.SelectedMaterial));
        }
        public async Task HandleAsync(MaterialResourceMsg message, CancellationToken cancellationToken)
        {
            var isReusing = false;
            var material = message.ActiveItem;
            //复用海康回放监视器
            if (material is HikPlaybackMaterialViewModel hikvm)
            {
                // A Hik playback material whose signal matches one already in Items is not added;
                // the first matching existing item is reused and the new one is dropped.
                var comparer = new HikPlaybackMaterialSignalEqualityComparer();
                this.Items.OfType<HikPlaybackMaterialViewModel>().Where(dd => comparer.Equals(dd, hikvm))
                    .ForFirst(dd => { isReusing = true; material = dd; });
            }
            if (!isReusing)
            {
                // New materials are repositioned among the current Items unless their display
                // ratio is MaterialRatio.其他, and activating them adds them to Items.
                if (material.DisplayRatio != MaterialRatio.其他)
                {
                    //重定位
                    MaterialHelper.RepositioningMaterial(this.Items, material);
                }
                await ActivateItemAsync(material);
            }
            else
            {
                //重新显示素材
                material.IsHidden = false;
            }
            this.SelectedMaterial = material;

            // When the scene has a checked thumbtack rack, the material gets a location in it,
            // which is made visible, and the material's thumbtack state is updated from the rack.
            var rack = this.lifetimeScope.Resolve<SceneViewModel>()?.CheckedThumbtackRack;
            if (rack != null)
            {
                //显示素材打点
                var location = rack.EnsureMaterialLocationExist(material);
                location.IsHidden = false;
                await material.UpdateThumbtackAsync(rack);
            }
            // 如果是黑板或文件云素材就保存 课件
            if (!isReusing && material.Material is FileMaterial)
                await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg(true));
            // If the dashboard is playing and has a time bar value, a playback material starts at
            // that time so it matches the others.
            if (material is HikPlaybackMaterialViewModel playback
                && this.lifetimeScope.TryResolve<DashboardViewModel>(out var dashboard)
                && dashboard.IsPlaying
                && dashboard.TryGetTimeBarValue(out var time))
            {
                await playback.PlayAsync(time);
            }
        }

        public async Task HandleAsync(SyncPushFileComplateMsg message, CancellationToken cancellationToken)
        {
            try
            {
                // A message without a file name is ignored.
                if (string.IsNullOrEmpty(message?.FileObjectKey?.FileName))
                    return;
                // Every Office material whose file name equals the synced file reloads its
                // browser; errors are logged.
                this.Items
                    .OfType<OfficeMaterialViewModel>()
                    .Where(dd => dd.GetFileName() == message.FileObjectKey.FileName)
                    .Apply(dd => dd.RefreshBrowser());
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
