/*
 * Models one material on the canvas as an abstract Caliburn.Micro screen. It holds the
 * MaterialDto, the on-screen geometry, the hidden state, mosaic ink strokes, checked tool-button
 * flags and a maximize toggle. Geometry is loaded from Material on activation, or from a
 * thumbtack's location entry by UpdateThumbtackAsync. Each Width, Height, Left or Top change is
 * written back to whichever of those two is current, but only while the view is neither maximized
 * nor read-only. ToggleMax snapshots the geometry before filling a 1920 by 1080 area and restores
 * it on the next call. Strokes convert to and from MosaicMaterial records.
 */
using Autofac;

using Caliburn.Micro;

using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;

using NLog;

using SunTaiLibrary;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace VALNOTEC.Client
{
    [DebuggerDisplay("Name = {DisplayName}")]
    public abstract class MaterialViewModel : Screen, IHaveDisplayName, ICheckable, IMaximize
    {
        /// <summary>
        /// The scope is kept so later calls can resolve new screens, as RenameMaterial does for
        /// EntryViewModel. The aggregator and window manager are resolved only once, in the
        /// constructor.
        /// </summary>
        protected readonly ILifetimeScope lifetimeScope;
        protected readonly IEventAggregator eventAggregator;
        protected readonly IWindowManager windowManager;

        /// <summary>
        /// This is the thumbtack whose layout the view currently reflects. When it is null,
        /// geometry edits go straight into Material instead of a thumbtack location entry.
        /// </summary>
        private ThumbtackRack _CheckedThumbtack;
        private MaterialDto _Material;

        private bool _IsReadonly;
        private bool _IsZoom;
        private bool _CanPixelate;


        /// <summary>
        /// These are the mosaic strokes drawn over the material. They are edited by RevokeMasoic
        /// and ClearMosaic, serialized by GetMosaicMaterial and rebuilt by SetMosicMaterial.
        /// </summary>
        private StrokeCollection _Strokes = new StrokeCollection();
        /// <summary>
        /// Default pen for mosaic strokes. IgnorePressure keeps every stroke a uniform 20 by 20
        /// regardless of stylus pressure. MosaicColor reads and writes this object's Color.
        /// </summary>
        private DrawingAttributes _DrawingAttributes = new DrawingAttributes
        {
            Color = Colors.Gray,
            Width = 20,
            Height = 20,
            FitToCurve = true,
            IsHighlighter = false,
            IgnorePressure = true
        };
        private InkCanvasEditingMode _EditingMode = InkCanvasEditingMode.Ink;

        private static readonly Color mosaic_color = Colors.DarkGray;
        /// <summary>
        /// The base class allows moving, CanMax is true and LayerIndex is 0; derived types may
        /// override any of these.
        /// </summary>
        public virtual bool CanMove { get; } = true;

        public MaterialViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
            eventAggregator = lifetimeScope.Resolve<IEventAggregator>();
            windowManager = lifetimeScope.Resolve<IWindowManager>();
        }
        public ThumbtackRack CheckedThumbtack
        {
            get { return this._CheckedThumbtack; }
            set
            {
                if (Object.Equals(this._CheckedThumbtack, value)) return;
                this._CheckedThumbtack = value;
                this.OnPropertyChanged(nameof(CheckedThumbtack));
            }
        }
        public MaterialDto Material
        {
            get { return this._Material; }
            set
            {
                if (Object.Equals(this._Material, value)) return;
                this._Material = value;
                // Raises DisplayName, Id and DisplayRatio because their getters read Material.
                // Geometry is not reloaded here; OnActivateAsync and UpdateThumbtackAsync do that.
                this.OnPropertyChanged(nameof(DisplayName));
                this.OnPropertyChanged(nameof(Id));
                this.OnPropertyChanged(nameof(DisplayRatio));
                this.OnPropertyChanged(nameof(Material));
            }
        }

        public bool IsReadonly
        {
            get { return this._IsReadonly; }
            set
            {
                if (this._IsReadonly == value) return;
                this._IsReadonly = value;
                this.OnPropertyChanged(nameof(IsReadonly));
            }
        }
        public bool IsZoom
        {
            get { return this._IsZoom; }
            set
            {
                if (this._IsZoom == value) return;
                this._IsZoom = value;
                this.OnPropertyChanged(nameof(IsZoom));
            }
        }
        public bool CanPixelate
        {
            get { return this._CanPixelate; }
            set
            {
                if (this._CanPixelate == value) return;
                this._CanPixelate = value;
                this.OnPropertyChanged(nameof(CanPixelate));
            }
        }

        public StrokeCollection Strokes
        {
            get { return this._Strokes; }
            set
            {
                if (Object.Equals(this._Strokes, value)) return;
                this._Strokes = value;
                this.OnPropertyChanged(nameof(Strokes));
            }
        }

        public DrawingAttributes DrawingAttributes
        {
            get { return this._DrawingAttributes; }
            set
            {
                if (this._DrawingAttributes == value) return;
                this._DrawingAttributes = value;
                // MosaicColor is raised as well because it is derived from
                // DrawingAttributes.Color.
                this.OnPropertyChanged(nameof(MosaicColor)); this.OnPropertyChanged(nameof(DrawingAttributes));
            }
        }
        public Color MosaicColor
        {
            get { return DrawingAttributes.Color; }
            set
            {
                if (Colors.Equals(MosaicColor, value)) return;
                // Mutates the current DrawingAttributes instance in place, so only MosaicColor
                // raises a change, not DrawingAttributes.
                DrawingAttributes.Color = value;
                this.OnPropertyChanged(nameof(MosaicColor));
            }

        }
        public InkCanvasEditingMode EditingMode
        {
            get { return this._EditingMode; }
            set
            {
                if (this._EditingMode == value) return;
                this._EditingMode = value;
                this.OnPropertyChanged(nameof(EditingMode));
            }
        }

        /// <summary>
        /// Acts as an undo step: it removes only the most recent stroke and leaves an empty
        /// collection untouched.
        /// </summary>
        public void RevokeMasoic()
        {

            if (Strokes.IsNullOrEmpty() == false)
            {
                Strokes.Remove(Strokes.LastOrDefault());
            }
        }
        public void ClearMosaic()
        {
            Strokes.Clear();
        }

        private string _ProcessText;
        public string ProcessText
        {
            get { return this._ProcessText; }
            set
            {
                if (string.Equals(this._ProcessText, value, StringComparison.Ordinal)) return;
                this._ProcessText = value;
                this.OnPropertyChanged(nameof(ProcessText));
            }
        }
        private string _ErrorText;
        public string ErrorText
        {
            get { return this._ErrorText; }
            set
            {
                if (string.Equals(this._ErrorText, value, StringComparison.Ordinal)) return;
                this._ErrorText = value;
                this.OnPropertyChanged(nameof(ErrorText));
            }
        }

        public virtual int LayerIndex { get; } = 0;

        public virtual bool CanMax { get; } = true;

        private bool _IsMax = false;
        public bool IsMax
        {
            get { return this._IsMax; }
            set
            {
                if (this._IsMax == value) return;
                this._IsMax = value;
                this.OnPropertyChanged(nameof(IsMax));
            }
        }

        private bool _IsChecked;
        public bool IsChecked
        {
            get { return this._IsChecked; }
            set
            {
                if (this._IsChecked == value) return;
                this._IsChecked = value;
                this.OnPropertyChanged(nameof(IsChecked));
            }
        }


        private bool _IsSelected = false;
        public bool IsSelected
        {
            get { return this._IsSelected; }
            set
            {
                if (this._IsSelected == value) return;
                this._IsSelected = value;
                this.OnPropertyChanged(nameof(IsSelected));
            }
        }
        /// <summary>
        /// Reads through to Material.Name and yields null when there is no material. Setting the
        /// name while Material is null is silently ignored.
        /// </summary>
        public override string DisplayName { get => Material?.Name; set { if (Material is null) return; Material.Name = value; this.OnPropertyChanged(nameof(DisplayName)); } }
        /// <summary>
        /// Dereferences Material directly, so Material must be set before Id or DisplayRatio is
        /// read.
        /// </summary>
        public Guid Id { get => Material.Id; }
        public MaterialRatio DisplayRatio
        {
            get { return Material.Ratio; }
            set
            {
                if (DisplayRatio == value)
                    return;
                Material.Ratio = value;
                this.OnPropertyChanged(nameof(DisplayRatio));
            }
        }
        private bool _IsHidden;
        public bool IsHidden
        {
            get { return this._IsHidden; }
            set
            {
                if (this._IsHidden == value) return;
                // Hiding or showing under a thumbtack creates or updates that thumbtack's location
                // entry, so the thumbtack keeps the material's saved size and position.
                if (this.Set(ref _IsHidden, value))
                {
                    if (IsReadonly == false)
                    {
                        if (CheckedThumbtack is ThumbtackRack thumbtack)
                        {
                            thumbtack.EnsureMaterialLocationExist(this).IsHidden = value;
                        }
                    }
                }
                this.OnPropertyChanged(nameof(IsHidden));
            }
        }
        private double _Width;
        public double Width
        {
            get { return this._Width; }
            set
            {
                if (this._Width == value) return;
                if (this.Set(ref this._Width, value))
                {
                    // The IsMax guard keeps ToggleMax's temporary full-screen geometry from being
                    // saved. The IsReadonly guard blocks persistence entirely. Height, Left and
                    // Top follow the same rule.
                    if (IsMax == false && IsReadonly == false)
                    {
                        if (CheckedThumbtack is ThumbtackRack thumbtack)
                        {
                            thumbtack.EnsureMaterialLocationExist(this).Width = value;
                        }
                        else
                        {
                            Material.Width = value;
                        }
                    }
                }
                // Size is raised because it is computed from Width and Height.
                this.OnPropertyChanged(nameof(Size));
                this.OnPropertyChanged(nameof(Width));
            }
        }
        private double _Height;
        public double Height
        {
            get { return this._Height; }
            set
            {
                if (this._Height == value) return;
                if (this.Set(ref this._Height, value))
                {
                    if (IsMax == false && IsReadonly == false)
                    {
                        if (CheckedThumbtack is ThumbtackRack thumbtack)
                        {
                            thumbtack.EnsureMaterialLocationExist(this).Height = value;
                        }
                        else
                        {
                            Material.Height = value;
                        }
                    }
                }
                this.OnPropertyChanged(nameof(Size));
                this.OnPropertyChanged(nameof(Height));
            }
        }
        private double _Left;
        public double Left
        {
            get { return this._Left; }
            set
            {
                if (this._Left == value) return;
                if (this.Set(ref this._Left, value))
                {
                    if (IsMax == false && IsReadonly == false)
                    {
                        if (CheckedThumbtack is ThumbtackRack thumbtack)
                        {
                            thumbtack.EnsureMaterialLocationExist(this).Left = value;
                        }
                        else
                        {
                            Material.Left = value;
                        }
                    }
                }
                // Position is raised because it is computed from Left and Top.
                this.OnPropertyChanged(nameof(Position));
                this.OnPropertyChanged(nameof(Left));
            }
        }
        private double _Top;
        public double Top
        {
            get { return this._Top; }
            set
            {
                if (this._Top == value) return;
                if (this.Set(ref this._Top, value))
                {
                    if (IsMax == false && IsReadonly == false)
                    {
                        if (CheckedThumbtack is ThumbtackRack thumbtack)
                        {
                            thumbtack.EnsureMaterialLocationExist(this).Top = value;
                        }
                        else
                        {
                            Material.Top = value;
                        }
                    }
                }
                this.OnPropertyChanged(nameof(Position));
                this.OnPropertyChanged(nameof(Top));
            }
        }


        /// <summary>
        /// Size is computed on each read. Its setter goes through the Width and Height setters, so
        /// each side is persisted under their rules.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
            set
            {
                if (Size.Equals(Size, value)) return;
                Width = value.Width;
                Height = value.Height;
                this.OnPropertyChanged(nameof(Size));
            }

        }
        /// <summary>
        /// Position likewise routes through the Left and Top setters, so X and Y are persisted
        /// separately.
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(Left, Top);
            }
            set
            {
                if (Point.Equals(Position, value)) return;
                Left = value.X;
                Top = value.Y;
                this.OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// TempSize holds the size snapshot SetTempLocation takes before maximizing. Its setter is
        /// private, so only the ToggleMax path changes it.
        /// </summary>
        private Size _TempSize;
        public Size TempSize
        {
            get { return this._TempSize; }
            private set
            {
                if (Size.Equals(this._TempSize, value)) return;
                this._TempSize = value;
                this.OnPropertyChanged(nameof(TempSize));
            }
        }

        /// <summary>
        /// TempPosition is the matching position snapshot, restored by SetLocation when
        /// un-maximizing.
        /// </summary>
        private Point _TempPosition;
        public Point TempPosition
        {
            get { return this._TempPosition; }
            private set
            {
                if (Point.Equals(this._TempPosition, value)) return;
                this._TempPosition = value;
                this.OnPropertyChanged(nameof(TempPosition));
            }
        }

        /// <summary>
        /// The base offers no tool buttons; derived types override this to expose theirs.
        /// </summary>
        public virtual ToolButtonType ToolButtonTypes
        {
            get { return default; }
        }

        /// <summary>
        /// This is a bit set of checked buttons, combined with the bitwise operators in the helpers
        /// below.
        /// </summary>
        private ToolButtonType _CheckedToolButtonTypes = default;
        public virtual ToolButtonType CheckedToolButtonTypes
        {
            get { return this._CheckedToolButtonTypes; }
            set
            {
                if (this._CheckedToolButtonTypes == value) return;
                this._CheckedToolButtonTypes = value;
                this.OnPropertyChanged(nameof(CheckedToolButtonTypes));
            }
        }
        /// <summary>
        /// Does nothing without a material. Otherwise it opens an entry dialog titled "重命名：" plus
        /// the type's enum description, prefilled with the current name. On submit, the entered
        /// text is written through DisplayName into Material.Name.
        /// </summary>
        public async Task RenameMaterial()
        {
            if (this.Material is null)
                return;
            var screen = lifetimeScope.Resolve<EntryViewModel>();
            screen.DisplayName = $"重命名：" + this.Material.Type.GetEnumDescription();
            screen.Text = DisplayName;
            screen.SubmitContinue = () =>
            {
                this.DisplayName = screen.Text;
                return Task.FromResult(true);
            };
            await windowManager.ShowDialogAsync(screen);
        }

        internal virtual void SetDisplayName(string name)
        {

            // The assignment is marshalled to the UI thread. A null or empty name falls back to
            // the material type's enum description.
            Execute.OnUIThread(() =>
            {
                if (string.IsNullOrEmpty(name))
                {
                    DisplayName = this.Material.Type.GetEnumDescription();

                }
                else
                    DisplayName = name ?? "";
            });
        }

        [System.ComponentModel.Bindable(true)]
        public void MouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only a double click, ClickCount of 2 or more, toggles maximize. Clicks that start
            // inside any ButtonBase are ignored, so double-clicking a button does not resize the
            // material.
            if (e.ClickCount >= 2 && VisualTreeHelperEx.FindAncestor<System.Windows.Controls.Primitives.ButtonBase>(e.OriginalSource as DependencyObject) is null)
            {
                e.Handled = true;
                this.ToggleMax();
            }
        }


        /// <summary>
        /// Does nothing when CanMax is false. IsMax is flipped before any geometry changes, so the
        /// full-screen values below are not persisted. Height is set first because Width is
        /// computed from it. For 4:3, Width = 1080 × 4/3 = 1440 and Left = (1920 − 1440)/2 = 240.
        /// For 1:1, Width is 1080 and Left is 420. Panoramic fills all 1920 pixels. Any unlisted
        /// ratio is treated as 1.
        /// </summary>
        public virtual void ToggleMax()
        {
            if (CanMax == false)
                return;
            this.IsMax = !IsMax;

            if (this.IsMax)
            {
                // The snapshot must be taken before Height and the other values are overwritten,
                // or the restore would bring back the maximized geometry.
                SetTempLocation();
                this.Height = 1080;
                this.Top = 0;
                if (this.DisplayRatio == MaterialRatio.Panoramic)
                {
                    this.Left = 0;
                    this.Width = 1920;
                }
                else
                {
                    var ratio = this.DisplayRatio switch
                    {
                        MaterialRatio._1to1 => 1,
                        MaterialRatio._4to3 => (double)4 / 3,
                        MaterialRatio._16to9 => (double)16 / 9,
                        _ => 1,
                    };
                    this.Width = Height * ratio;
                    this.Left = (1920 - Width) / 2;
                }
            }
            else
            {
                // IsMax is already false at this point, so restoring the saved geometry also
                // writes it back to the thumbtack location or Material.
                SetLocation();
            }

        }
        void SetLocation()
        {
            Size = this.TempSize;
            Position = this.TempPosition;
        }
        void SetTempLocation()
        {
            this.TempSize = this.Size;
            this.TempPosition = this.Position;

        }
        static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        internal virtual void TryAddOrRemoveCheckedToolButton(ToolButtonType toolButtonType)
        {
            // Toggles: if none of the given bits are checked it adds them, otherwise it removes
            // them.
            if ((CheckedToolButtonTypes & toolButtonType) == default)
            {
                AddCheckedToolButton(toolButtonType);
            }
            else
            {
                RemoveCheckedToolButton(toolButtonType);
            }
        }

        internal virtual void AddCheckedToolButton(ToolButtonType toolButtonType)
        {
            if ((this.CheckedToolButtonTypes & toolButtonType) == default)
            {
                // Only adds when none of the given bits are present, so re-adding a checked flag
                // raises no change.
                this.CheckedToolButtonTypes |= toolButtonType;
            }
        }
        internal virtual void RemoveCheckedToolButton(ToolButtonType toolButtonType)
        {
            if ((CheckedToolButtonTypes & toolButtonType) != default)
            {
                // XOR flips the given bits. The guard ensures at least one is set, so a single
                // flag is cleared here.
                CheckedToolButtonTypes ^= toolButtonType;
            }
        }
        internal virtual void AddOrRemoveToolButton(ToolButtonType addtoolButtonType, ToolButtonType removeToolButtonType)
        { 
            // Adding happens before removing. If both arguments share a flag, it ends up removed.
            AddCheckedToolButton(addtoolButtonType);
            RemoveCheckedToolButton(removeToolButtonType);
        }

        internal virtual void ClearCheckedToolButton()
        {
            CheckedToolButtonTypes = default;

        }

        public virtual void ClearFileWhenDelete()
        {
        }

        internal async Task UpdateThumbtackAsync(ThumbtackRack thumbtack)
        {
            // CheckedThumbtack is assigned first so the geometry setters below target the right
            // store. With null, Material's own geometry is reapplied and the material is shown.
            CheckedThumbtack = thumbtack;
            if (thumbtack is null)
            {
                Width = Material.Width;
                Height = Material.Height;
                Left = Material.Left;
                Top = Material.Top;
                IsHidden = false;
            }
            else
            {
                // Looks up this material's entry by MaterialId == Id. When found, its geometry and
                // hidden state are applied, and the setters write the same values back into that
                // entry. With no entry, the material is hidden, and when editable IsHidden then
                // creates one.
                if (thumbtack.Thumbtack?.MaterialLocations?.FirstOrDefault(dd => dd.MaterialId == Id) is MaterialLocationDto location)
                {
                    Width = location.Width;
                    Height = location.Height;
                    Left = location.Left;
                    Top = location.Top;
                    await UpdateDisplayStateAsync(location.IsHidden);
                }
                else
                {
                    await UpdateDisplayStateAsync(true);
                }
            }
        }


        private async Task UpdateDisplayStateAsync(bool isHidden)
        {
            // Sets the flag and then calls the override hook, which does nothing in the base
            // class. The null-thumbtack path in UpdateThumbtackAsync sets IsHidden directly, so
            // that path skips the hook.
            IsHidden = isHidden;
            await UpdateDisplayStateOverrideAsync(isHidden);
        }

        protected virtual Task UpdateDisplayStateOverrideAsync(bool isHidden)
        {
            return Task.CompletedTask;
        }

        internal MosaicMaterial GetMosaicMaterial()
        {
            // Returns null when there are no strokes. Otherwise each call builds a new record with
            // a fresh Guid and the current local time, tied to this material and its patient case.
            // Material must be set.
            if (Strokes.IsNullOrEmpty())
                return null;
            return new MosaicMaterial
            {
                Id = Guid.NewGuid(),
                CreateTime = DateTime.Now,
                PatientcaseId = Material.PatientcaseId,
                ForeignMaterialId = Id,
                Points = Strokes.ToInkPointCollection(),
            };
        }
        internal void SetMosicMaterial(MosaicMaterial mosaic)
        {
            // A null mosaic is ignored. Otherwise the whole Strokes collection is replaced,
            // rebuilt from the stored points with the current DrawingAttributes.
            if (mosaic == null)
                return;
            Strokes = mosaic.Points.ToStrokeCollection(DrawingAttributes);

        }

        protected Geometry GetGeometry(string resourceKey)
        {
            // Returns null when the key is missing or the resource is not a Geometry.
            return Application.Current.TryFindResource(resourceKey) as Geometry;
        }


        public System.Action<bool, ToolButtonType> MaterialToolButtonTypeCheckedStatusAction;


        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Loads geometry from Material on every activation, before base activation runs. If a
            // thumbtack is checked and the view is editable, these setters write Material's values
            // into that thumbtack's location entry.
            this.Height = Material.Height;
            this.Width = Material.Width;
            this.Left = Material.Left;
            this.Top = Material.Top;
            await base.OnActivateAsync(cancellationToken);
        }
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
