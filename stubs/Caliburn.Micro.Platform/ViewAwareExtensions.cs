// Stand-in for Caliburn.Micro's WPF platform part (not served): typed access to an attached view.
namespace Caliburn.Micro
{
    /// <summary>
    /// Extensions for <see cref="IViewAware"/>.
    /// </summary>
    public static class ViewAwareExtensions
    {
        /// <summary>
        /// Gets the view attached in the given context as <typeparamref name="T"/>, or null.
        /// </summary>
        public static T GetView<T>(this IViewAware viewAware, object context = null) where T : class
        {
            return viewAware.GetView(context) as T;
        }
    }
}
