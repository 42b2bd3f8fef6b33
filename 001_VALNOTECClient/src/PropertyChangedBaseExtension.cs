/*
 * Adds helpers to Caliburn.Micro view models that raise change notifications by name or by
 * expression, each forwarding to NotifyOfPropertyChange.
 */
using Caliburn.Micro;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Caliburn的PropertyChangedBase只有OnPropertyChanged(PropertyChangedEventArgs)；
    /// 这里补上按属性名、按调用成员名和按属性表达式的写法，都交给NotifyOfPropertyChange。
    /// 扩展方法只对写了this.的调用生效。
    /// </summary>
    public static class PropertyChangedBaseExtension
    {
        /// <summary>
        /// 通知属性变更，不写属性名时取调用它的成员名
        /// </summary>
        public static void OnPropertyChanged(this PropertyChangedBase source, [CallerMemberName] string propertyName = null)
        {
            // When called with no argument inside a property setter, the compiler fills in the
            // property name; from the Title setter, for example, this raises a change for "Title".
            source.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// 通知属性变更，属性由表达式给出
        /// </summary>
        public static void OnPropertyChanged<TProperty>(this PropertyChangedBase source, Expression<Func<TProperty>> property)
        {
            // Caliburn reads the member name from the lambda, so this.OnPropertyChanged(() =>
            // Title) still works after a rename that a string literal would miss.
            source.NotifyOfPropertyChange(property);
        }
    }
}
