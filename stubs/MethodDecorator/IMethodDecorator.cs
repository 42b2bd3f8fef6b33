// Stand-in for MethodDecorator.Fody's IMethodDecorator (the package is not served). Only the
// interface is here: MethodDecorator.Fody's weaving, which calls these members around every method
// that carries an attribute implementing it, is not part of this stand-in.
using System;
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces
{
    /// <summary>
    /// An attribute implementing this is told when a decorated method starts, ends or throws.
    /// </summary>
    public interface IMethodDecorator
    {
        /// <summary>
        /// Called first, with the instance (null for static methods), the method and its arguments.
        /// </summary>
        void Init(object instance, MethodBase method, object[] args);

        /// <summary>
        /// Called before the method body runs.
        /// </summary>
        void OnEntry();

        /// <summary>
        /// Called after the method body has returned.
        /// </summary>
        void OnExit();

        /// <summary>
        /// Called when the method body throws.
        /// </summary>
        void OnException(Exception exception);
    }
}
