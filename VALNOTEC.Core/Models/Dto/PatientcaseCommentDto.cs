namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 病例评论分页
    /// </summary>
    public class PatientcaseCommentDto
    {
        public CommentItem[] Items { get; set; }
        public int TotalCount { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
