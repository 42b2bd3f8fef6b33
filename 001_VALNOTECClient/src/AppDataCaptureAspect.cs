/*
 * Wraps every method that carries AppDataCaptureAttribute. The attribute is initialized with the
 * call's instance, method and arguments; OnEntry runs before the body, OnExit after a normal
 * return, and OnException before the exception is rethrown.
 */
using AspectInjector.Broker;
using System.Reflection;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 把AppDataCaptureAttribute织入标注的方法：调用前Init、OnEntry，返回后OnExit，异常时OnException
    /// （编译时由AspectInjector织入）
    /// </summary>
    [Aspect(Scope.Global)]
    public class AppDataCaptureAspect
    {
        [Advice(Kind.Around, Targets = Target.Method)]
        public object Around(
            [Argument(Source.Triggers)] Attribute[] triggers,
            [Argument(Source.Instance)] object instance,
            [Argument(Source.Metadata)] MethodBase method,
            [Argument(Source.Arguments)] object[] args,
            [Argument(Source.Target)] Func<object[], object> target)
        {
            // The trigger list holds the attribute that caused the injection, so First finds it.
            var decorator = triggers.OfType<AppDataCaptureAttribute>().First();
            decorator.Init(instance, method, args);
            decorator.OnEntry();
            try
            {
                var result = target(args);
                decorator.OnExit();
                return result;
            }
            catch (Exception ex)
            {
                decorator.OnException(ex);
                // throw; keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
