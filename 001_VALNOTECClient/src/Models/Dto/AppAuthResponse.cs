namespace VALNOTEC.Client.Models.Dto
{
    /// <summary>
    /// 应用授权结果
    /// </summary>
    public class AppAuthResponse
    {
        /// <summary>
        /// 应用是否已授权
        /// </summary>
        public bool AppAuth { get; set; }
        /// <summary>
        /// 是否授权使用标识
        /// </summary>
        public bool LogoAuth { get; set; }
    }
}
