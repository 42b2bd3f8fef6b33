// Stand-in for Caliburn.Micro's WPF platform part (not served): finds and creates the view for a view
// model by naming (...ViewModel -> ...View), searching the types of the assemblies in AssemblySource.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Locates views for view models by type name.
    /// </summary>
    internal static class ViewLocator
    {
        private static Dictionary<string, Type> viewTypes;

        static ViewLocator()
        {
            AssemblySource.Instance.CollectionChanged += (s, e) => viewTypes = null;
        }

        /// <summary>
        /// Creates the view for <paramref name="model"/>, or returns null when there is none.
        /// A view of the model's name is looked up in the model's own namespace and in the Views namespace
        /// beside it (X.ViewModels.AViewModel and X.AViewModel -> X.Views.AView).
        /// </summary>
        public static UIElement LocateForModel(object model, object context)
        {
            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
            {
                return null;
            }
            var view = viewType.GetConstructor(Type.EmptyTypes) != null
                ? (UIElement)Activator.CreateInstance(viewType)
                : (UIElement)IoC.GetInstance(viewType, null);
            // The view's XAML is loaded here, also for views without a constructor of their own; the
            // generated InitializeComponent ignores a second call.
            viewType.GetMethod("InitializeComponent", Type.EmptyTypes)?.Invoke(view, null);
            return view;
        }

        private static Type LocateTypeForModelType(Type modelType)
        {
            var types = viewTypes ??= BuildViewTypes();
            foreach (var name in CandidateNames(modelType))
            {
                if (types.TryGetValue(name, out var viewType))
                {
                    return viewType;
                }
            }
            return null;
        }

        private static IEnumerable<string> CandidateNames(Type modelType)
        {
            var name = modelType.Name;
            var tick = name.IndexOf('`');
            if (tick > 0)
            {
                name = name.Substring(0, tick);
            }
            if (!name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                yield break;
            }
            var baseName = name.Substring(0, name.Length - "ViewModel".Length);
            var ns = modelType.Namespace ?? string.Empty;
            var namespaces = new List<string> { ns };
            if (ns.EndsWith(".ViewModels", StringComparison.Ordinal))
            {
                namespaces.Add(ns.Substring(0, ns.Length - "ViewModels".Length) + "Views");
            }
            else
            {
                namespaces.Add(ns.Length == 0 ? "Views" : ns + ".Views");
            }
            var candidates = namespaces.Select(n => n.Length == 0 ? baseName : n + "." + baseName).ToList();
            foreach (var candidate in candidates)
            {
                yield return candidate + "View";
            }
        }

        private static Dictionary<string, Type> BuildViewTypes()
        {
            var types = new Dictionary<string, Type>();
            foreach (var assembly in AssemblySource.Instance.ToList())
            {
                Type[] exported;
                try
                {
                    exported = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    exported = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in exported.Where(t => !t.IsAbstract && typeof(UIElement).IsAssignableFrom(t)))
                {
                    types.TryAdd(type.FullName, type);
                }
            }
            return types;
        }
    }
}
