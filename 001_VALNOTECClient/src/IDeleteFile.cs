/*
 * Contract for types that clear their files before being deleted.
 */
namespace VALNOTEC.Client
{
    public interface IDeleteFile
    {
        /// <summary>
        /// 删除前清除文件
        /// </summary>
        void ClearFileWhenDelete();
    }
}
