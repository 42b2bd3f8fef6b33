namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 素材显示比例；同一比例有几种写法，值相同
    /// </summary>
    public enum MaterialRatio
    {
        /// <summary>
        /// 自由尺寸
        /// </summary>
        None = 0,
        其他 = None,
        FreeSize = None,
        /// <summary>
        /// 1:1
        /// </summary>
        Ratio1To1 = 1,
        _1to1 = Ratio1To1,
        OneOfOne = Ratio1To1,
        /// <summary>
        /// 4:3
        /// </summary>
        Ratio4To3 = 2,
        _4to3 = Ratio4To3,
        Ratio4_3 = Ratio4To3,
        FourOfThree = Ratio4To3,
        /// <summary>
        /// 16:9
        /// </summary>
        Ratio16To9 = 3,
        _16to9 = Ratio16To9,
        Ratio16_9 = Ratio16To9,
        Ratio16x9 = Ratio16To9,
        SixteenOfNine = Ratio16To9,
        /// <summary>
        /// 16:10
        /// </summary>
        Ratio16_10 = 4,
        /// <summary>
        /// 全景
        /// </summary>
        Panoramic = 5,
    }
}
