namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 资料文件类
    /// </summary>
    public class MaterialFileInfo {
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 文件目录
        /// </summary>
        public string FileFullName { get; set; }
        /// <summary>
        /// 云端的文件名
        /// </summary>
        public string CosName { get; set; }
    }
}
