/*
 * Exposes one application-scoped recording setting through a single shared settings instance. Its
 * value comes from the application's configuration file and cannot be changed at runtime.
 */
namespace VALNOTEC.Client.Properties
{
    /// <summary>
    /// 录制相关的程序设置
    /// </summary>
    internal sealed partial class App : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static App defaultInstance = ((App)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new App())));

        public static App Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// 录屏窗口标题
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Record_WinTitle
        {
            get
            {
                return ((string)(this["Record_WinTitle"]));
            }
        }
    }
}
