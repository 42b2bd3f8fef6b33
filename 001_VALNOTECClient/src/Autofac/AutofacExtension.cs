/*
 * Registers every type in the given assemblies that can be assigned to T, and returns the Autofac
 * registration builder so the caller can configure it further.
 */
using Autofac.Builder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autofac
{
    public static class AutofacExtension
    {
        public static IRegistrationBuilder<object, Autofac.Features.Scanning.ScanningActivatorData, DynamicRegistrationStyle> RegisterAssignableAssemblyTypes<T>(
            this ContainerBuilder builder,
          IEnumerable<Assembly> assemblies)
        {
            // A null sequence is rejected; an empty one registers nothing.
            if (assemblies == null)
            {
                throw new ArgumentNullException("assemblies");
            }
            return builder.RegisterAssemblyTypes(assemblies.ToArray()).AssignableTo<T>();
        }
    }
}
