// Stand-in for Caliburn.Micro's WPF platform part (not served): an action attached to an element's
// event. The target is the nearest view model bound to a view above the element, or shown by a
// View.Model host above or at it (through a context menu to the element it opened on), that has the
// method; a bool Can{Method} property there, when present, enables the element and is followed
// through INotifyPropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Caliburn.Micro
{
    /// <summary>
    /// Calls a view model method when an element's event fires.
    /// </summary>
    internal sealed class ActionMessage
    {
        /// <summary>
        /// Set on a bound view: the view model that actions inside it go to.
        /// </summary>
        private static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(object), typeof(ActionMessage), new PropertyMetadata(null));

        private static readonly DependencyProperty MessagesProperty =
            DependencyProperty.RegisterAttached("Messages", typeof(List<ActionMessage>), typeof(ActionMessage), new PropertyMetadata(null));

        private static readonly MethodInfo onEventMethod = typeof(ActionMessage).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly FrameworkElement source;
        private readonly EventInfo eventInfo;
        private readonly Delegate handler;
        private readonly string methodName;
        private readonly string[] arguments;
        private INotifyPropertyChanged guardOwner;

        private ActionMessage(FrameworkElement source, string eventName, string methodName, string[] arguments)
        {
            this.source = source;
            this.methodName = methodName;
            this.arguments = arguments;
            this.eventInfo = source.GetType().GetEvent(eventName)
                ?? throw new InvalidOperationException($"{source.GetType().Name} has no event {eventName}.");
            this.handler = Delegate.CreateDelegate(this.eventInfo.EventHandlerType, this, onEventMethod);
            this.eventInfo.AddEventHandler(source, this.handler);
            source.Loaded += this.OnLoaded;
            source.Unloaded += this.OnUnloaded;
            if (source.IsLoaded)
            {
                this.UpdateGuard();
            }
        }

        /// <summary>
        /// Makes <paramref name="target"/> the view model for the actions inside <paramref name="view"/>.
        /// </summary>
        public static void SetTarget(DependencyObject view, object target) => view.SetValue(TargetProperty, target);

        /// <summary>
        /// Attaches a call of <paramref name="methodName"/> to the element's event.
        /// </summary>
        public static void Attach(FrameworkElement source, string eventName, string methodName, string[] arguments)
        {
            var messages = (List<ActionMessage>)source.GetValue(MessagesProperty);
            if (messages == null)
            {
                messages = new List<ActionMessage>();
                source.SetValue(MessagesProperty, messages);
            }
            messages.Add(new ActionMessage(source, eventName, methodName, arguments));
        }

        /// <summary>
        /// Removes the actions attached to the element.
        /// </summary>
        public static void DetachAll(DependencyObject d)
        {
            if (d.GetValue(MessagesProperty) is not List<ActionMessage> messages)
            {
                return;
            }
            foreach (var message in messages)
            {
                message.eventInfo.RemoveEventHandler(message.source, message.handler);
                message.source.Loaded -= message.OnLoaded;
                message.source.Unloaded -= message.OnUnloaded;
                message.StopWatchingGuard();
            }
            d.ClearValue(MessagesProperty);
        }

        private async void OnEvent(object sender, EventArgs eventArgs)
        {
            var target = this.FindTarget(out var method)
                ?? throw new InvalidOperationException($"No target found for method {this.methodName}.");
            if (GetGuard(target, this.methodName) is PropertyInfo guard && !(bool)guard.GetValue(target))
            {
                return;
            }
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var value = i < this.arguments.Length
                    ? this.Evaluate(this.arguments[i], eventArgs)
                    : this.EvaluateByName(parameters[i].Name, eventArgs);
                values[i] = ConvertTo(value, parameters[i].ParameterType);
            }
            object result;
            try
            {
                result = method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is Task task)
            {
                await task;
            }
        }

        private object Evaluate(string argument, EventArgs eventArgs)
        {
            if (argument.StartsWith("$", StringComparison.Ordinal))
            {
                return argument.Substring(1).ToLowerInvariant() switch
                {
                    "datacontext" => this.source.DataContext,
                    "source" => this.source,
                    "eventargs" => eventArgs,
                    _ => throw new InvalidOperationException($"Unknown special value {argument}.")
                };
            }
            if (argument.Length >= 2 && argument[0] == '\'' && argument[argument.Length - 1] == '\'')
            {
                return argument.Substring(1, argument.Length - 2);
            }
            return argument;
        }

        /// <summary>
        /// A parameter without an argument gets the special value of its name, else its default.
        /// </summary>
        private object EvaluateByName(string name, EventArgs eventArgs)
        {
            return name.ToLowerInvariant() switch
            {
                "datacontext" or "source" or "eventargs" => this.Evaluate("$" + name, eventArgs),
                _ => null
            };
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private object FindTarget(out MethodInfo method)
        {
            for (var d = (DependencyObject)this.source; d != null; d = GetParent(d))
            {
                var target = d.GetValue(TargetProperty) ?? View.GetModel(d);
                if (target == null)
                {
                    continue;
                }
                method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == this.methodName)
                    .OrderBy(m => Math.Abs(m.GetParameters().Length - this.arguments.Length))
                    .FirstOrDefault();
                if (method != null)
                {
                    return target;
                }
            }
            method = null;
            return null;
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            if (d is ContextMenu menu)
            {
                return menu.PlacementTarget;
            }
            if (d is Visual || d is Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(d);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(d);
        }

        private static PropertyInfo GetGuard(object target, string methodName)
        {
            return target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(p => p.Name == "Can" + methodName && p.PropertyType == typeof(bool) && p.CanRead);
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => this.UpdateGuard();

        private void OnUnloaded(object sender, RoutedEventArgs e) => this.StopWatchingGuard();

        private void UpdateGuard()
        {
            this.StopWatchingGuard();
            var target = this.FindTarget(out _);
            if (target == null || GetGuard(target, this.methodName) is not PropertyInfo guard)
            {
                return;
            }
            this.source.IsEnabled = (bool)guard.GetValue(target);
            if (target is INotifyPropertyChanged notifier)
            {
                this.guardOwner = notifier;
                notifier.PropertyChanged += this.OnTargetPropertyChanged;
            }
        }

        private void StopWatchingGuard()
        {
            if (this.guardOwner != null)
            {
                this.guardOwner.PropertyChanged -= this.OnTargetPropertyChanged;
                this.guardOwner = null;
            }
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Can" + this.methodName)
            {
                Execute.OnUIThread(() =>
                {
                    if (GetGuard(sender, this.methodName) is PropertyInfo guard)
                    {
                        this.source.IsEnabled = (bool)guard.GetValue(sender);
                    }
                });
            }
        }
    }
}
