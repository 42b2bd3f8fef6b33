// Stand-in for Caliburn.Micro's WPF platform part (not served): the attached property View.Model; a
// ContentControl with View.Model shows the model's located view, bound to the model.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary>
    /// The attached property that hosts a view model's view.
    /// </summary>
    public static class View
    {
        /// <summary>
        /// The view model whose view a ContentControl shows.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        /// <summary>Gets the model.</summary>
        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        /// <summary>Sets the model.</summary>
        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var model = GetModel(d);
            if (d is not ContentControl host)
            {
                return;
            }
            if (model == null || model is UIElement)
            {
                host.Content = model;
                return;
            }
            var view = GetReusableView(model) ?? ViewLocator.LocateForModel(model, null);
            if (view == null)
            {
                // No view by naming: the model is shown as plain content.
                host.Content = model;
                return;
            }
            ViewModelBinder.Bind(model, view, null);
            host.Content = view;
        }

        /// <summary>
        /// The view the model already has, when it is not shown anywhere else.
        /// </summary>
        private static UIElement GetReusableView(object model)
        {
            if (model is IViewAware viewAware
                && viewAware.GetView(null) is FrameworkElement view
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
