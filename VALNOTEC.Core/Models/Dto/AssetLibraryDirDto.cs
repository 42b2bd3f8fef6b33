using System;

namespace VALNOTEC.Core.Models.Dto
{
    /// <summary>
    /// 资源库目录：子目录和目录下的资源
    /// </summary>
    public class AssetLibraryDirDto
    {
        public Guid DirectoryId { get; set; }
        public string Name { get; set; }
        public Guid? ParentDirectoryId { get; set; }
        public AssetLibraryDirDto[] SubDirectorys { get; set; }
        public AssetFileInfo[] Resources { get; set; }
    }
}
