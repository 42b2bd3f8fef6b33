// Stand-in for Caliburn.Micro's WPF platform part (not served): binds a view to its view model. The view
// gets the model as DataContext and action target, the model gets the view (IViewAware.AttachView), and
// the view's named elements are bound by name: a Button/MenuItem named after a method calls it on
// Click (enabled by Can{Method}); an element named after a property binds its usual property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Binds views to view models by naming.
    /// </summary>
    internal static class ViewModelBinder
    {
        private static readonly DependencyProperty BoundModelProperty =
            DependencyProperty.RegisterAttached("BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        private static DataTemplate defaultItemTemplate;

        /// <summary>
        /// Binds <paramref name="view"/> to <paramref name="viewModel"/>; a view already bound to it is left as it is.
        /// </summary>
        public static void Bind(object viewModel, UIElement view, object context)
        {
            if (view is not FrameworkElement element || element.GetValue(BoundModelProperty) == viewModel)
            {
                return;
            }
            element.SetValue(BoundModelProperty, viewModel);
            element.DataContext = viewModel;
            ActionMessage.SetTarget(element, viewModel);
            ApplyConventions(viewModel, element);
            (viewModel as IViewAware)?.AttachView(view, context);
        }

        private static void ApplyConventions(object viewModel, FrameworkElement view)
        {
            if (NameScope.GetNameScope(view) is not IEnumerable<KeyValuePair<string, object>> names)
            {
                return;
            }
            var modelType = viewModel.GetType();
            foreach (var (name, value) in names.ToList())
            {
                if (value is not FrameworkElement element || element == view)
                {
                    continue;
                }
                if ((element is ButtonBase || element is MenuItem)
                    && modelType.GetMethods(BindingFlags.Instance | BindingFlags.Public).Any(m => m.Name == name && !m.IsSpecialName))
                {
                    if (string.IsNullOrEmpty(Message.GetAttach(element)))
                    {
                        ActionMessage.Attach(element, "Click", name, new string[0]);
                    }
                    continue;
                }
                var property = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.Name == name);
                if (property != null)
                {
                    BindProperty(element, property);
                }
            }
        }

        private static void BindProperty(FrameworkElement element, PropertyInfo property)
        {
            switch (element)
            {
                case TextBox:
                    SetBinding(element, TextBox.TextProperty, property, true, UpdateSourceTrigger.PropertyChanged);
                    break;
                case TextBlock:
                    SetBinding(element, TextBlock.TextProperty, property, false);
                    break;
                case ItemsControl items:
                    if (SetBinding(items, ItemsControl.ItemsSourceProperty, property, false)
                        && items.ItemTemplate == null && items.ItemTemplateSelector == null && string.IsNullOrEmpty(items.DisplayMemberPath))
                    {
                        items.ItemTemplate = defaultItemTemplate ??= CreateDefaultItemTemplate();
                    }
                    break;
                case ContentControl content:
                    if (content.ReadLocalValue(ContentControl.ContentProperty) == DependencyProperty.UnsetValue)
                    {
                        SetBinding(content, View.ModelProperty, property, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Binds the element's property to the view model property of the same name as the element,
        /// unless it is bound already; two-way where the view model property can be set.
        /// </summary>
        private static bool SetBinding(FrameworkElement element, DependencyProperty target, PropertyInfo property, bool twoWay,
            UpdateSourceTrigger trigger = UpdateSourceTrigger.Default)
        {
            if (BindingOperations.IsDataBound(element, target))
            {
                return false;
            }
            var writable = property.CanWrite && property.SetMethod.IsPublic;
            element.SetBinding(target, new Binding(property.Name)
            {
                Mode = twoWay && writable ? BindingMode.TwoWay : BindingMode.OneWay,
                UpdateSourceTrigger = trigger
            });
            return true;
        }

        /// <summary>
        /// Shows each item through View.Model: its own view when it has one, else the item itself.
        /// </summary>
        private static DataTemplate CreateDefaultItemTemplate()
        {
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.SetBinding(View.ModelProperty, new Binding());
            host.SetValue(Control.IsTabStopProperty, false);
            var template = new DataTemplate { VisualTree = host };
            template.Seal();
            return template;
        }
    }
}
