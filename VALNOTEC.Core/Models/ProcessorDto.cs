using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 服务端处理任务（云端打包病例）
    /// </summary>
    public class ProcessorDto
    {
        public Guid ProcessorId { get; set; }
        /// <summary>
        /// 任务所属用户Id
        /// </summary>
        public string UserId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 生成的病例Id
        /// </summary>
        public Guid? CaseId { get; set; }
        public int Status { get; set; }
        public int Progress { get; set; }
        public Guid? JobId { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
