/*
 * Decorates operation methods so that each call is logged and recorded through
 * App.AppDataCaptureWriter. The woven aspect calls Init, then OnEntry, and OnException on failure,
 * which logs the operation type together with the method name.
 */
using System.Reflection;
using MethodDecorator.Fody.Interfaces;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 标在操作方法上，方法执行时记录一次操作采集
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [AspectInjector.Broker.Injection(typeof(AppDataCaptureAspect))]
    public class AppDataCaptureAttribute : Attribute, IMethodDecorator
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by Init before OnEntry. The method name is both logged and written as the record's
        /// extra data.
        /// </summary>
        private MethodBase method;

        public AppDataCaptureAttribute(AppDataCaptureOperationType operationType)
        {
            this.OperationType = operationType;
        }

        /// <summary>
        /// 操作类型
        /// </summary>
        public AppDataCaptureOperationType OperationType { get; }

        public void Init(object instance, MethodBase method, object[] args)
        {
            this.method = method;
        }

        public void OnEntry()
        {
            logger.Info($"{this.OperationType} {this.method?.Name}");
            try
            {
                this.Record();
            }
            catch (Exception ex)
            {
                // 没有WPF的地方App不能加载，采集不影响操作本身
                logger.Error(ex);
            }
        }

        /// <summary>
        /// NoInlining keeps the reference to App inside this separate method. If App cannot load,
        /// the failure is raised when Record is called and is caught in OnEntry, instead of
        /// breaking OnEntry itself.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Record()
        {
            App.AppDataCaptureWriter.Write(this.OperationType, this.method?.Name);
        }

        public void OnExit()
        {
        }

        public void OnException(Exception exception)
        {
            logger.Error(exception, $"{this.OperationType} {this.method?.Name}");
        }
    }
}
