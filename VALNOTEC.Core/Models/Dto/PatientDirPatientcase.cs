using System;

namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 目录下的病例
    /// </summary>
    public class PatientDirPatientcase
    {
        public Guid CaseId { get; set; }
        public string CaseName { get; set; }
    }
}
