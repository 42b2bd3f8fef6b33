using System;

namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 病例评论
    /// </summary>
    public class CommentItem
    {
        public Guid Id { get; set; }
        public Guid PatientcaseId { get; set; }
        /// <summary>
        /// 评论所属图钉
        /// </summary>
        public Guid? ThunmbtackId { get; set; }
        public string ContentText { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
