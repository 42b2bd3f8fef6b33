using Newtonsoft.Json;
using System;
using System.IO;
using VALNOTEC.Models;

namespace EMC.Widgets
{
    /// <summary>
    /// 保存的登录信息，登录框填写和自动登录用
    /// </summary>
    public class LoginStorageData
    {
        /// <summary>
        /// 登录手机号
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 记住的密码，不记住密码时为空
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool RememberPwd { get; set; }

        /// <summary>
        /// 是否自动登录
        /// </summary>
        public bool IsRememberAutoLogin { get; set; }

        /// <summary>
        /// 上次登录时间
        /// </summary>
        public DateTime LastLoginTime { get; set; }
    }

    /// <summary>
    /// 登录信息的存取，保存在数据目录下的一个文件里
    /// </summary>
    public class LoginStorage
    {
        /// <summary>
        /// 保存登录信息的文件
        /// </summary>
        public static string StorageFile { get; set; } = Path.Combine(Setting.DataDirectory.FullName, "login.json");

        /// <summary>
        /// 读出保存的登录信息，没有时为null
        /// </summary>
        public LoginStorageData Get()
        {
            var file = StorageFile;
            return File.Exists(file) ? JsonConvert.DeserializeObject<LoginStorageData>(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// 保存登录信息
        /// </summary>
        public void Put(LoginStorageData data)
        {
            File.WriteAllText(StorageFile, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }
}
