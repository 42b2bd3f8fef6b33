/*
 * Maps enum values to and from the text of their Description attribute by reflection, falling back
 * to the member name, and lists every value of an enum type.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace SunTaiLibrary
{
    /// <summary>
    /// 枚举扩展方法
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 取枚举值的Description特性文字，没有特性时返回枚举名
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var name = value.ToString();
            // GetField returns null when the value names no single member, such as combined flags
            // ("A, B") or an undefined number, so the ToString text is returned instead.
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        /// <summary>
        /// 按Description特性文字（没有特性时按枚举名）取枚举值，找不到时为默认值
        /// </summary>
        public static T GetEnumByDescription<T>(string description) where T : struct, Enum
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // The comparison is exact and case-sensitive, and the first matching field wins.
                if ((field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name) == description)
                {
                    return (T)field.GetValue(null);
                }
            }
            // This default is the zero value, which may also be a real member, so a miss and a
            // match on that member look the same.
            return default;
        }

        /// <summary>
        /// 枚举的全部值
        /// </summary>
        public static T[] ToArray<T>() where T : struct, Enum
        {
            return (T[])Enum.GetValues(typeof(T));
        }
    }
}
