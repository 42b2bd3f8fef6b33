using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;

namespace VALNOTEC.Tests.Cases
{
    /// <summary>
    /// The window accessor as the program registers it, with the user's part scripted: a dialog is
    /// answered by <see cref="Dialog"/>, and a window gets a view (no WPF here) and is activated,
    /// which runs its view-loaded work.
    /// </summary>
    internal sealed class ScriptedWindowAccessor : WindowAccessor
    {
        public ScriptedWindowAccessor(ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
        }

        public Func<object, Task<bool?>> Dialog { get; set; }

        public override Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return Dialog(rootModel);
        }

        public override async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            ((IViewAware)rootModel).AttachView(new object());
            await ((IActivate)rootModel).ActivateAsync();
        }

        public static ContainerBuilder Register(ContainerBuilder builder)
        {
            builder.RegisterType<ScriptedWindowAccessor>().AsSelf().As<WindowAccessor>().As<IWindowManager>().SingleInstance();
            return builder;
        }
    }

    /// <summary>
    /// UI-thread work run in place; work that needs WPF (toasts, message windows) cannot run here and
    /// is skipped.
    /// </summary>
    internal sealed class HeadlessPlatformProvider : IPlatformProvider
    {
        private readonly DefaultPlatformProvider inner = new();

        public static void Install() => PlatformProvider.Current = new HeadlessPlatformProvider();

        public bool InDesignMode => inner.InDesignMode;
        public bool PropertyChangeNotificationsOnUIThread => inner.PropertyChangeNotificationsOnUIThread;
        public void BeginOnUIThread(System.Action action) => inner.BeginOnUIThread(action);
        public Task OnUIThreadAsync(Func<Task> action) => inner.OnUIThreadAsync(action);

        public void OnUIThread(System.Action action)
        {
            try
            {
                action();
            }
            catch (FileNotFoundException e) when (e.FileName != null && (e.FileName.StartsWith("Presentation", StringComparison.Ordinal) || e.FileName.StartsWith("WindowsBase", StringComparison.Ordinal)))
            {
            }
        }

        public object GetFirstNonGeneratedView(object view) => inner.GetFirstNonGeneratedView(view);
        public void ExecuteOnFirstLoad(object view, Action<object> handler) => inner.ExecuteOnFirstLoad(view, handler);
        public void ExecuteOnLayoutUpdated(object view, Action<object> handler) => inner.ExecuteOnLayoutUpdated(view, handler);
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) => inner.GetViewCloseAction(viewModel, views, dialogResult);
    }
}
