using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 保存病例详情的请求
    /// </summary>
    public class PatientcaseDetailPutRequest
    {
        public Guid Id { get; set; }
        public string CaseName { get; set; }
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int ShareStatus { get; set; }
        public int MakeStatus { get; set; }
        public string Background { get; set; }
        public MaterialDto[] Materials { get; set; }
        public ThumbtackDetailDto[] ThumbTacks { get; set; }
    }
}
