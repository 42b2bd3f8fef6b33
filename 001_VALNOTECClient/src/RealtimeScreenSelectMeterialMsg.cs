/*
 * Reports the selected material and, optionally, the set of checked materials.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace VALNOTEC.Client
{
    public class RealtimeScreenSelectMeterialMsg : IMessenger
    {
        public RealtimeScreenSelectMeterialMsg(MaterialViewModel selectedMaterial, IEnumerable<MaterialViewModel> checkedMaterials)
        {
            SelectedMaterial = selectedMaterial;
            CheckedMaterials = checkedMaterials;
        }

        /// <summary>
        /// This overload leaves CheckedMaterials null, so consumers must handle a missing list.
        /// </summary>
        public RealtimeScreenSelectMeterialMsg(MaterialViewModel selectedMaterial) : this(selectedMaterial, null)
        {
        }

        public MaterialViewModel SelectedMaterial { get; set; }
        public IEnumerable<MaterialViewModel> CheckedMaterials { get; }

        /// <summary>
        /// Conditional("DEV") removes every call to this method from builds where DEV is not
        /// defined. Its body only reads CheckedMaterials.
        /// </summary>
        [Conditional("DEV")]
        public void DebugWriteToString()
        {
            _ = CheckedMaterials;
        }
    }
}
