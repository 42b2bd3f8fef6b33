using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例信息（概要）
    /// </summary>
    public class PatientcaseDto
    {
        /// <summary>
        /// 病例Id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// 病例名称
        /// </summary>
        public string CaseName { get; set; }
        /// <summary>
        /// 作者（手机号），离线病例为空
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 作者Id
        /// </summary>
        public string AuthorId { get; set; }
        /// <summary>
        /// 背景图片（文件对象key）
        /// </summary>
        public string Background { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 最后编辑时间
        /// </summary>
        public DateTime? LastEditTime { get; set; }
        /// <summary>
        /// 病例开始时间
        /// </summary>
        public DateTime? BeginTime { get; set; }
        /// <summary>
        /// 病例结束时间
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 分享状态
        /// </summary>
        public int ShareStatus { get; set; }
        /// <summary>
        /// 制作状态
        /// </summary>
        public int MakeStatus { get; set; }
    }
}
