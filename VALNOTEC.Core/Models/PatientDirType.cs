namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 病例库类型
    /// </summary>
    public enum PatientDirType
    {
        编辑中,
        已完成,
        Cloud,
    }
}
