/*
 * Lets the user pick a display ratio for one material from a fixed list of checkable options. On
 * activation, the option matching the material's current ratio is checked; Submit copies the
 * checked option's ratio to the material, refreshes it, closes the window and shows a
 * confirmation.
 */
using Caliburn.Micro;
using VALNOTEC.Client;
using VALNOTEC.Client.Models;
using VALNOTEC.Widgets.Controls.Diagram;
using System.Linq;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public class DisplayRatioViewModel : Screen
    {
        /// <summary>
        /// 宽高比集合
        /// </summary>
        public BindableCollection<DisplayRatioRack> DisplayRatios
        {
            get { return displayRatios; }
            set
            {
                if (Equals(DisplayRatios, value)) return;
                displayRatios = value;
                this.NotifyOfPropertyChange(nameof(DisplayRatios));
            }
        }

        /// <summary>
        /// Each known ratio is wrapped as an unchecked option; the check flags are the only record
        /// of the selection.
        /// </summary>
        private BindableCollection<DisplayRatioRack> displayRatios = new BindableCollection<DisplayRatioRack>(DisplayRatioSource.DisplayRatioCollection
            .Select(x => new DisplayRatioRack { DisplayRatio = x, IsChecked = false }));

        private MaterialViewModel material;
        /// <summary>
        /// 指定调整宽高比的素材
        /// </summary>
        public MaterialViewModel Material
        {
            get { return material; }
            set
            {
                if (Equals(Material, value)) return;
                material = value;
                this.NotifyOfPropertyChange(nameof(Material));
            }
        }

        protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Material must be set before activation, since its ratio is read here; if no option
            // matches, none starts checked.
            var currRatio = this.DisplayRatios.FirstOrDefault(x => x.DisplayRatio.Ratio == this.Material.DisplayRatio);
            if (currRatio != null) { currRatio.IsChecked = true; }
        }

        public async Task Submit()
        {
            if (this.Material is null)
            {
                throw new System.NullReferenceException("未提供素材，无法修改宽高比例。");
            }
            // Nothing changes when no ratio is checked.
            DisplayRatio ratio = this.DisplayRatios.FirstOrDefault(x => x.IsChecked)?.DisplayRatio;
            if (ratio is null) { return; }

            // If several options are checked, the first in list order wins.
            this.Material.DisplayRatio = ratio.Ratio;
            // Refresh raises change notifications for all properties, so views bound to the
            // material pick up the new ratio.
            this.Material.Refresh();

            await TryCloseAsync(true);
            MessageWindow.Show($"调整显示比例为{ratio}");
        }

        /// <summary>
        /// Pairs one ratio with a bindable check flag for the option list.
        /// </summary>
        public class DisplayRatioRack : PropertyChangedBase
        {
            private DisplayRatio displayRatio;
            private bool isChecked;

            public DisplayRatio DisplayRatio
            {
                get { return displayRatio; }
                set
                {
                    if (Equals(displayRatio, value)) return;
                    displayRatio = value;
                    this.NotifyOfPropertyChange(nameof(DisplayRatio));
                }
            }
            public bool IsChecked
            {
                get { return isChecked; }
                set
                {
                    if (isChecked == value) { return; }
                    isChecked = value;
                    NotifyOfPropertyChange(nameof(IsChecked));
                }
            }
        }
    }

}
