/*
 * Message implementing IMessenger that carries a sequence of HikPlaybackMaterialViewModel items to
 * import. The sequence is stored as given, with no copy and no null check.
 */
using VALNOTEC.Client.Views;
using System.Collections.Generic;

namespace VALNOTEC
{
    /// <summary>
    /// 导入择期海康素材到病历
    /// </summary>
    public class ImportMultiHikMaterialMsg : IMessenger
    {
        public ImportMultiHikMaterialMsg(IEnumerable<HikPlaybackMaterialViewModel> hikPlaybackMaterials)
        {
            HikPlaybackMaterials = hikPlaybackMaterials;
        }

        public IEnumerable<HikPlaybackMaterialViewModel> HikPlaybackMaterials { get; }
    }
}
