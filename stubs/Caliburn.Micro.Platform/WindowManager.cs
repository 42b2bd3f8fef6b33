// Stand-in for Caliburn.Micro's WPF platform part (not served): shows view models in windows. The view
// is located by name, bound to the view model, wrapped in a window when it is not one, titled from
// DisplayName; the view model is activated on show, asked CanCloseAsync on Closing and deactivated
// (closed) when the window has closed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows and dialogs.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        private static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(WindowManager), new PropertyMetadata(false));

        private static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(WindowManager), new PropertyMetadata(false));

        internal static bool GetIsGenerated(DependencyObject d) => (bool)d.GetValue(IsGeneratedProperty);

        internal static bool GetIsDialog(DependencyObject d) => (bool)d.GetValue(IsDialogProperty);

        /// <inheritdoc />
        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await this.CreateWindowAsync(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        /// <inheritdoc />
        public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await this.CreateWindowAsync(rootModel, false, context, settings);
            window.Show();
        }

        /// <summary>
        /// Creates the window for the view model, binds it and activates the view model.
        /// </summary>
        protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context)
                ?? throw new InvalidOperationException($"Cannot find a view for {rootModel.GetType().FullName}.");
            var window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight
                };
                window.SetValue(IsGeneratedProperty, true);
            }
            ViewModelBinder.Bind(rootModel, view, context);
            if (window != view)
            {
                window.DataContext = rootModel;
            }

            if (rootModel is IHaveDisplayName
                && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue
                && !BindingOperations.IsDataBound(window, Window.TitleProperty))
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });
            }

            if (isDialog)
            {
                window.SetValue(IsDialogProperty, true);
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
                if (owner != null)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            new WindowConductor(rootModel, window);
            await ScreenExtensions.TryActivateAsync(rootModel);
            return window;
        }

        /// <summary>
        /// Ties a view model's close guard and deactivation to its window.
        /// </summary>
        private sealed class WindowConductor
        {
            private readonly object model;
            private readonly Window window;
            private bool closeConfirmed;

            public WindowConductor(object model, Window window)
            {
                this.model = model;
                this.window = window;
                window.Closing += this.OnClosing;
                window.Closed += this.OnClosed;
            }

            private void OnClosing(object sender, CancelEventArgs e)
            {
                if (e.Cancel || this.closeConfirmed || this.model is not IGuardClose guard)
                {
                    return;
                }
                var canClose = guard.CanCloseAsync(CancellationToken.None);
                if (canClose.IsCompleted)
                {
                    e.Cancel = !canClose.Result;
                    return;
                }
                // The guard is still running: keep the window open and close it again once it has agreed.
                e.Cancel = true;
                var pendingResult = GetIsDialog(this.window) ? this.window.DialogResult : null;
                this.CloseWhenAllowedAsync(canClose, pendingResult);
            }

            private async void CloseWhenAllowedAsync(Task<bool> canClose, bool? pendingResult)
            {
                if (!await canClose)
                {
                    return;
                }
                this.closeConfirmed = true;
                if (pendingResult.HasValue)
                {
                    this.window.DialogResult = pendingResult;
                }
                else
                {
                    this.window.Close();
                }
            }

            private async void OnClosed(object sender, EventArgs e)
            {
                this.window.Closing -= this.OnClosing;
                this.window.Closed -= this.OnClosed;
                await ScreenExtensions.TryDeactivateAsync(this.model, true);
            }
        }
    }
}
