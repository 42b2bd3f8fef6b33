// Stand-in for Caliburn.Micro's WPF platform part (not served): the attached properties View.Model and
// View.Context; a ContentControl with View.Model shows the model's located view, bound to the model.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary>
    /// Attached properties that host a view model's view.
    /// </summary>
    public static class View
    {
        /// <summary>
        /// The view model whose view a ContentControl shows.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelOrContextChanged));

        /// <summary>
        /// The context in which the model's view is looked up: for X.AViewModel a view named X.A.{context}
        /// (or X.Views.A.{context}) is taken before X.AView when one exists.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached("Context", typeof(object), typeof(View), new PropertyMetadata(null, OnModelOrContextChanged));

        /// <summary>Gets the model.</summary>
        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        /// <summary>Sets the model.</summary>
        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        /// <summary>Gets the context.</summary>
        public static object GetContext(DependencyObject d) => d.GetValue(ContextProperty);

        /// <summary>Sets the context.</summary>
        public static void SetContext(DependencyObject d, object value) => d.SetValue(ContextProperty, value);

        private static void OnModelOrContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var model = GetModel(d);
            if (d is not ContentControl host || (e.Property == ContextProperty && model == null))
            {
                return;
            }
            if (model == null || model is UIElement)
            {
                host.Content = model;
                return;
            }
            var context = GetContext(d);
            var view = GetReusableView(model, context) ?? ViewLocator.LocateForModel(model, context);
            if (view == null)
            {
                // No view by naming: the model is shown as plain content.
                host.Content = model;
                return;
            }
            ViewModelBinder.Bind(model, view, context);
            host.Content = view;
        }

        /// <summary>
        /// The view the model already has for the context, when it is not shown anywhere else.
        /// </summary>
        private static UIElement GetReusableView(object model, object context)
        {
            if (model is IViewAware viewAware
                && viewAware.GetView(context) is FrameworkElement view
                && view is not Window
                && view.Parent == null
                && VisualTreeHelper.GetParent(view) == null)
            {
                return view;
            }
            return null;
        }
    }
}
