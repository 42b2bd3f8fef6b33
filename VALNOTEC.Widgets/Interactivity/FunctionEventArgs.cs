using System.Windows;

namespace VALNOTEC.Widgets.Interactivity
{
    /// <summary>
    /// 携带一个值的路由事件参数
    /// </summary>
    /// <typeparam name="T">值的类型</typeparam>
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        /// <summary>
        /// 事件携带的值
        /// </summary>
        public T Info { get; set; }
    }
}
