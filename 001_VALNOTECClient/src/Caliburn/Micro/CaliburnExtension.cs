/*
 * Adds two startup conventions through class handlers, which apply to every PasswordBox or Window.
 * PasswordBox contents are kept in step, by name, with a string property of the box's DataContext,
 * and modifier key combinations call parameterless view model methods found by reflection. Each
 * call registers its handlers again.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Caliburn.Micro
{
    /// <summary>
    /// 启动时对 Caliburn 绑定约定的补充。
    /// </summary>
    public static class CaliburnExtension
    {
        private static readonly ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 密码框按名称绑定：x:Name 为视图模型中某个 string 属性名的 PasswordBox，与该属性双向同步。
        /// </summary>
        public static void PasswordBoxBind()
        {
            // From box to view model: the ordinal comparison skips the write when the values
            // already match. This also stops the echo when the Loaded or PropertyChanged handler
            // sets box.Password.
            EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent, new RoutedEventHandler((s, e) =>
            {
                var box = (PasswordBox)s;
                var property = PasswordProperty(box);
                if (property is not null && !string.Equals((string)property.GetValue(box.DataContext), box.Password, StringComparison.Ordinal))
                {
                    property.SetValue(box.DataContext, box.Password);
                }
            }));
            EventManager.RegisterClassHandler(typeof(PasswordBox), FrameworkElement.LoadedEvent, new RoutedEventHandler((s, e) =>
            {
                var box = (PasswordBox)s;
                if (PasswordProperty(box) is not PropertyInfo property)
                {
                    return;
                }
                box.Password = (string)property.GetValue(box.DataContext) ?? string.Empty;
                if (box.DataContext is INotifyPropertyChanged notify)
                {
                    PropertyChangedEventHandler handler = (o, args) =>
                    {
                        // An empty property name means all properties may have changed, so it is
                        // treated as a change to this one.
                        if (args.PropertyName == property.Name || string.IsNullOrEmpty(args.PropertyName))
                        {
                            var value = (string)property.GetValue(o) ?? string.Empty;
                            // Equal values are skipped so the box is not reset, which would raise
                            // PasswordChanged again.
                            if (!string.Equals(box.Password, value, StringComparison.Ordinal))
                            {
                                box.Password = value;
                            }
                        }
                    };
                    notify.PropertyChanged += handler;
                    box.Unloaded += (o, args) => notify.PropertyChanged -= handler;
                }
            }));
        }

        private static PropertyInfo PasswordProperty(PasswordBox box)
        {
            // Returns a property only for a named box with a DataContext whose type has a public,
            // readable and writable string property of that name. Anything else turns the binding
            // off for that box.
            if (string.IsNullOrEmpty(box.Name) || box.DataContext is null)
            {
                return null;
            }
            var property = box.DataContext.GetType().GetProperty(box.Name, BindingFlags.Instance | BindingFlags.Public);
            return property is not null && property.PropertyType == typeof(string) && property.CanRead && property.CanWrite ? property : null;
        }

        /// <summary>
        /// 窗口快捷键：带 Ctrl/Alt/Shift 的按键调用窗口视图模型上按键名以 And 连接命名的无参方法，
        /// 如 Ctrl+Up 调用 CtrlAndUp。
        /// </summary>
        public static void AppendKeyGesture()
        {
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler((s, e) =>
            {
                var modifiers = Keyboard.Modifiers;
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                // Plain keys, and presses of a modifier alone, are ignored.
                if (modifiers == ModifierKeys.None || key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift)
                {
                    return;
                }
                // Names are joined in the fixed order Ctrl, Alt, Shift, then the key. So
                // Ctrl+Shift+S looks for CtrlAndShiftAndS, and Ctrl+1 looks for CtrlAndD1.
                var parts = new[] { (ModifierKeys.Control, "Ctrl"), (ModifierKeys.Alt, "Alt"), (ModifierKeys.Shift, "Shift") }
                    .Where(d => modifiers.HasFlag(d.Item1)).Select(d => d.Item2).Append(key.ToString());
                var model = ((Window)s).DataContext;
                var method = model?.GetType().GetMethod(string.Join("And", parts), BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes);
                if (method is null)
                {
                    return;
                }
                // Marked handled before the method is invoked, so the key does not go on to the
                // focused control.
                e.Handled = true;
                if (method.Invoke(model, null) is Task task)
                {
                    // A fault in an async handler's task is only logged. A synchronous exception
                    // comes out of Invoke wrapped in a TargetInvocationException.
                    task.ContinueWith(t => logger.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
            }));
        }
    }
}
