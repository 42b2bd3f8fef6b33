using System;
using System.Linq;
using System.Reflection;

namespace ObvoDex.HikLibrary.Wpf
{
    internal static class EnumExtension
    {
        /// <summary>
        /// 获取枚举的数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[] ToArray<T>()
            where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }


        /// <summary>
        /// 描 述 :获取枚举的描述信息<para/>
        /// </summary>
        /// <param name="enumSubitem">待获取枚举的描述信息的枚举项 example: EnumModel.ActiveType.EXE  </param>
        /// <param name="isGetFallbackValue">when description is null or empty should return fallback value or not , default value is true</param>
        /// <returns>枚举的描述信息 example: Execution </returns>
        public static string GetEnumDescription(this Enum enumSubitem, bool isGetFallbackValue = true)
        {
            try
            {
                Type type = enumSubitem.GetType();
                string value = enumSubitem.ToString();
                var fallbackValue = isGetFallbackValue ? value : string.Empty;
                // Only defined values are looked up. An undefined value such as (HikError)99 skips
                // the attribute lookup and returns the fallback "99".
                if (Enum.IsDefined(type, enumSubitem))
                {
                    FieldInfo field = type.GetField(value);
                    object[] objs = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    // Without a Description attribute the fallback stays: the member name, or an
                    // empty string when isGetFallbackValue is false.
                    if (objs != null && objs.Length > 0)
                    {
                        fallbackValue = ((System.ComponentModel.DescriptionAttribute)objs[0]).Description;
                    }
                }
                return fallbackValue;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
