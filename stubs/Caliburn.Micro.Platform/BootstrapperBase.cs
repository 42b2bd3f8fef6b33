// Stand-in for Caliburn.Micro's WPF platform part (not served): the application's bootstrapper base.
// Initialize installs the WPF platform provider, fills AssemblySource from SelectAssemblies, points IoC
// at GetInstance/GetAllInstances/BuildUp, calls Configure and hooks the application's Startup, Exit and
// the exceptions its dispatcher does not handle.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Base class of the application's bootstrapper.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private bool isInitialized;

        /// <summary>
        /// Creates the bootstrapper; the derived class calls <see cref="Initialize"/>.
        /// </summary>
        protected BootstrapperBase()
        {
        }

        /// <summary>
        /// Starts the framework once: platform provider, assemblies, IoC, Configure, application events.
        /// </summary>
        public void Initialize()
        {
            if (this.isInitialized)
            {
                return;
            }
            this.isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            if (Execute.InDesignMode)
            {
                return;
            }
            AssemblySource.Instance.AddRange(this.SelectAssemblies());
            IoC.GetInstance = this.GetInstance;
            IoC.GetAllInstances = this.GetAllInstances;
            IoC.BuildUp = this.BuildUp;
            this.Configure();

            var application = Application.Current;
            if (application != null)
            {
                application.Startup += this.OnStartup;
                application.Exit += this.OnExit;
                application.DispatcherUnhandledException += this.OnUnhandledException;
            }
        }

        /// <summary>
        /// Configures the container.
        /// </summary>
        protected virtual void Configure()
        {
        }

        /// <summary>
        /// The assemblies searched for views; by default the bootstrapper's own.
        /// </summary>
        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { this.GetType().Assembly };
        }

        /// <summary>
        /// Resolves a service; by default creates the type.
        /// </summary>
        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        /// <summary>
        /// Resolves all instances of a service; by default one created instance.
        /// </summary>
        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        /// <summary>
        /// Injects dependencies into an existing instance; by default nothing.
        /// </summary>
        protected virtual void BuildUp(object instance)
        {
        }

        /// <summary>
        /// Called on the application's Startup.
        /// </summary>
        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// Called on the application's Exit.
        /// </summary>
        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called for an exception the application's dispatcher does not handle; setting Handled keeps the application running.
        /// </summary>
        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Resolves <typeparamref name="TViewModel"/> through IoC and shows it as the application's main window.
        /// </summary>
        protected async Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null)
        {
            var rootModel = IoC.GetInstance(typeof(TViewModel), null);
            var windowManager = IoC.Get<IWindowManager>();
            await windowManager.ShowWindowAsync(rootModel, null, settings);
            if (Application.Current != null && (rootModel as IViewAware)?.GetView(null) is DependencyObject view)
            {
                Application.Current.MainWindow = view as Window ?? Window.GetWindow(view);
            }
        }
    }
}
