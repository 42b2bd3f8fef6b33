using System;

namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 病例目录：子目录和目录下的病例
    /// </summary>
    public class PatientDirDto
    {
        public Guid DirectoryId { get; set; }
        public string Name { get; set; }
        public Guid? ParentDirectoryId { get; set; }
        public PatientDirDto[] SubDirectorys { get; set; }
        public PatientDirPatientcase[] Patientcases { get; set; }
    }
}
