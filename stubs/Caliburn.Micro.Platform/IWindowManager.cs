// Stand-in for Caliburn.Micro's WPF platform part (not served): the window manager contract.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows a modal dialog for the view model and returns the window's dialog result.
        /// </summary>
        /// <param name="rootModel">The view model.</param>
        /// <param name="context">The view context.</param>
        /// <param name="settings">Window property values to apply, by property name.</param>
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>
        /// Shows a non-modal window for the view model.
        /// </summary>
        /// <param name="rootModel">The view model.</param>
        /// <param name="context">The view context.</param>
        /// <param name="settings">Window property values to apply, by property name.</param>
        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
