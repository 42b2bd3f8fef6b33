/*
 * Holds the client's configuration: service addresses, upload and video size limits, application
 * identity and authorization values, and the MP4 export switch. Values come from the configuration
 * file and fall back to the DefaultSettingValue strings, which the settings base converts to each
 * property's type. Every property reads through the base indexer by a key that matches the
 * property name, so renaming a property without renaming its key breaks the lookup. Only MP4Enable
 * is user-scoped and writable; every other property has only a getter.
 */
namespace VALNOTEC.Client.Properties
{
    /// <summary>
    /// 客户端设置，默认值写在各属性上；用户范围的设置可以修改并保存
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once and wrapped by Synchronized, so reads and writes through Default from
        /// several threads are serialized on one instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// All callers share this instance, so a change to MP4Enable made through it is seen
        /// everywhere in the process.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// 是否启用MP4导出
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MP4Enable
        {
            get
            {
                return ((bool)(this["MP4Enable"]));
            }
            set
            {
                // Assigning changes only the in-memory value; it is written to the user's
                // configuration when Save is called on the settings object.
                this["MP4Enable"] = value;
            }
        }

        /// <summary>
        /// 数据采集文件超过这个大小（字节）时退出程序前上传
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1048576")]
        public long Upload_AppDataCaputure_FileSize
        {
            get
            {
                // The default of 1048576 bytes is 1 MiB. The value is a long, so thresholds above
                // the int range can be configured.
                return ((long)(this["Upload_AppDataCaputure_FileSize"]));
            }
        }

        /// <summary>
        /// 病例分享页地址，后接 ?patientcaseId=
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5999/share")]
        public string ShareVALNOTEC_Address
        {
            get
            {
                // Returned exactly as stored; the default has no trailing slash, so a query string
                // can be appended directly.
                return ((string)(this["ShareVALNOTEC_Address"]));
            }
        }

        /// <summary>
        /// 上传到素材库的视频文件大小上限（字节）
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        public long Assets_VideoFile_SizeLimit
        {
            get
            {
                // The default of 104857600 bytes is 100 MiB, one hundred times the default capture
                // upload threshold above.
                return ((long)(this["Assets_VideoFile_SizeLimit"]));
            }
        }

        /// <summary>
        /// 完整保存时允许的图钉时间跨度
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01:00:00")]
        public global::System.TimeSpan Valnotec_Pack_Range
        {
            get
            {
                // The default string "01:00:00" parses as a TimeSpan of one hour, written as
                // hours:minutes:seconds.
                return ((global::System.TimeSpan)(this["Valnotec_Pack_Range"]));
            }
        }

        /// <summary>
        /// 客户端版本
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0.0")]
        public string AppVersion
        {
            get
            {
                // Read from configuration, not from the assembly, so the reported version changes
                // only when the configured value does.
                return ((string)(this["AppVersion"]));
            }
        }

        /// <summary>
        /// 应用授权查询使用的厂商标识
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthAppKey
        {
            get
            {
                return ((string)(this["AuthAppKey"]));
            }
        }

        /// <summary>
        /// 应用标识
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppKey
        {
            get
            {
                return ((string)(this["AppKey"]));
            }
        }

        /// <summary>
        /// 应用代码
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppCode
        {
            get
            {
                return ((string)(this["AppCode"]));
            }
        }

        /// <summary>
        /// 需要授权时使用的租户Id
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthTenantId
        {
            get
            {
                return ((string)(this["AuthTenantId"]));
            }
        }

        /// <summary>
        /// 租户Id
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TenantId
        {
            get
            {
                return ((string)(this["TenantId"]));
            }
        }

        /// <summary>
        /// 是否需要应用授权
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NeedAuth
        {
            get
            {
                // Defaults to false when the configuration file gives no value.
                return ((bool)(this["NeedAuth"]));
            }
        }

        /// <summary>
        /// 服务端接口地址
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5999/")]
        public string ValnotecApi_Address
        {
            get
            {
                // Base address for server API calls; like CosBaseAddress, its default ends with a
                // slash.
                return ((string)(this["ValnotecApi_Address"]));
            }
        }

        /// <summary>
        /// 云存储对象地址，对象key接在后面
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5999/cos/")]
        public string CosBaseAddress
        {
            get
            {
                // Keep the trailing slash so that appending an object key gives a full object
                // address. A configured value without it would run the key into the last path
                // segment.
                return ((string)(this["CosBaseAddress"]));
            }
        }

        /// <summary>
        /// office素材预览url模板：{0}为云存储中的对象键
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5999/cos/{0}")]
        public string OfficeMaterialUrlTemplate
        {
            get
            {
                // If this is filled with string.Format, the text must keep the {0} placeholder,
                // and any other literal braces in a configured value would need doubling.
                return ((string)(this["OfficeMaterialUrlTemplate"]));
            }
        }

        /// <summary>
        /// 社区页地址（服务端配置没有给出时用）
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5999/community")]
        public string SquareUrl
        {
            get
            {
                // A plain address with no placeholders, unlike the office template above.
                return ((string)(this["SquareUrl"]));
            }
        }

        /// <summary>
        /// MP4生成程序的SignalR中心地址
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5998/hubs/casemaker")]
        public string CaseMakerHub_Address
        {
            get
            {
                // Kept separate from ValnotecApi_Address, so the hub can be moved without changing
                // the API base.
                return ((string)(this["CaseMakerHub_Address"]));
            }
        }
    }
}
