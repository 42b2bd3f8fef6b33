using System;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 以Guid为标识的对象
    /// </summary>
    public interface IHaveGuidId
    {
        Guid Id { get; }
    }
}
