namespace VALNOTEC.Client
{
    /// <summary>
    /// 程序运行期间共用的状态
    /// </summary>
    public class AppData
    {
        /// <summary>
        /// 为true时打包的病例也保持可编辑，离开场景时不关闭
        /// </summary>
        public bool EbsxKeepEdit { get; set; }
    }
}
