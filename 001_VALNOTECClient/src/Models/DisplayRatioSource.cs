/*
 * Holds one shared, bindable list of display ratios: 4:3, 16:9 and 1:1 paired with their
 * MaterialRatio values, plus one built with the parameterless constructor.
 */
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using VALNOTEC.Widgets;
using VALNOTEC.Widgets.Controls.Diagram;

namespace VALNOTEC.Client.Models {
    public class DisplayRatioSource {
        public static BindableCollection<DisplayRatio> DisplayRatioCollection =
            new BindableCollection<DisplayRatio>()
        {
            new DisplayRatio(4,3) { Ratio=MaterialRatio.Ratio4To3},
            new DisplayRatio(16,9) { Ratio=MaterialRatio.Ratio16To9},
            new DisplayRatio(1,1) { Ratio=MaterialRatio.Ratio1To1},
            new DisplayRatio(),
        };
    }
}
