// Stand-in for Caliburn.Micro's WPF platform part (not served): the platform provider that runs
// Execute.OnUIThread / OnUIThreadAsync (and so PublishOnUIThreadAsync) on the WPF dispatcher and
// closes views for Screen.TryCloseAsync.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// WPF implementation of <see cref="IPlatformProvider"/>.
    /// </summary>
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher dispatcher;
        private bool? inDesignMode;

        /// <summary>
        /// Creates the provider for the application's dispatcher, or the current thread's when there is no application.
        /// </summary>
        public XamlPlatformProvider()
        {
            this.dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        /// <inheritdoc />
        public bool InDesignMode => this.inDesignMode ??= DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <inheritdoc />
        public bool PropertyChangeNotificationsOnUIThread => true;

        /// <inheritdoc />
        public void BeginOnUIThread(Action action)
        {
            this.dispatcher.BeginInvoke(action);
        }

        /// <inheritdoc />
        public Task OnUIThreadAsync(Func<Task> action)
        {
            if (this.dispatcher.CheckAccess())
            {
                return action();
            }
            return this.dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        /// <inheritdoc />
        public void OnUIThread(Action action)
        {
            if (this.dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Returns the view itself, or the view inside a window the window manager generated around it.
        /// </summary>
        public object GetFirstNonGeneratedView(object view)
        {
            if (view is ContentControl host && WindowManager.GetIsGenerated(host))
            {
                return host.Content;
            }
            return view;
        }

        /// <inheritdoc />
        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
            {
                return;
            }
            if (element.IsLoaded)
            {
                handler(view);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(view);
            };
            element.Loaded += loaded;
        }

        /// <inheritdoc />
        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
            {
                return;
            }
            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(view);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes the window that shows one of the views (with the dialog result when it is a dialog);
        /// a view model shown in no window of its own is deactivated and closed instead, unless it is no
        /// longer active (Screen.TryCloseAsync has its conductor close a conducted screen first).
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return async cancellationToken =>
            {
                foreach (var view in views)
                {
                    var window = view as Window ?? (view as FrameworkElement)?.Parent as Window;
                    if (window == null)
                    {
                        continue;
                    }
                    if (dialogResult.HasValue && WindowManager.GetIsDialog(window))
                    {
                        window.DialogResult = dialogResult;
                    }
                    else
                    {
                        window.Close();
                    }
                    return;
                }
                if (viewModel is IActivate { IsActive: true })
                {
                    await ScreenExtensions.TryDeactivateAsync(viewModel, true, cancellationToken);
                }
            };
        }
    }
}
