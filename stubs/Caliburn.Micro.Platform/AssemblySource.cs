// Stand-in for Caliburn.Micro's WPF platform part (not served): the assemblies searched for views.
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>
    /// The assemblies in which views are looked up; filled by <see cref="BootstrapperBase.Initialize"/>.
    /// </summary>
    public static class AssemblySource
    {
        /// <summary>
        /// The assemblies to search.
        /// </summary>
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }
}
