using Caliburn.Micro;
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 轮播资料挂载器
    /// </summary>
    public class MosaicRack : PropertyChangedBase {
    }
}
