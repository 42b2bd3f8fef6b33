/*
 * Enum helpers: one lists every value of an enum type, and the other maps a value to the text of
 * its DescriptionAttribute, falling back to the value's name.
 */
using System;
using System.Linq;

namespace ObvoDex.HikLibrary.Sdk
{
    internal static class EnumExtension
    {
        public static T[] ToArray<T>() where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>
        /// If the value is not a declared member, such as a cast from an unknown code, ToString
        /// gives its number as text and no attribute is looked up; that text, or an empty string
        /// when isGetFallbackValue is false, is returned.
        /// </summary>
        public static string GetEnumDescription(this Enum enumSubitem, bool isGetFallbackValue = true)
        {
            try
            {
                var type = enumSubitem.GetType();
                var desc = enumSubitem.ToString();
                var fallbackValue = isGetFallbackValue ? desc : string.Empty;

                //Enum.IsDefined(Type,Object)可以检查对象是否具有设置为常量的特定值
                if (Enum.IsDefined(type, enumSubitem))
                {
                    var descAttributes = type.GetField(desc).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    if (descAttributes != null && descAttributes.Length > 0)
                        fallbackValue = ((System.ComponentModel.DescriptionAttribute)descAttributes[0]).Description;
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
