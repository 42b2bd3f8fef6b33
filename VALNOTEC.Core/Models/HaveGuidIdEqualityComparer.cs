using System;
using System.Collections.Generic;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 按Id比较相等，用于去重
    /// </summary>
    public class HaveGuidIdEqualityComparer<T> : IEqualityComparer<T> where T : IHaveGuidId
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Id == y.Id;
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : obj.Id.GetHashCode();
        }
    }
}
