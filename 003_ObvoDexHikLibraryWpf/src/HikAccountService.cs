/*
 * Initialises the native network SDK and manages device logins. It keeps a list of logged-in
 * devices so that logging in again with the same endpoint and credentials returns the existing
 * login id. The constructor runs SDK init, applies local config and creates the list only if init
 * succeeded, so every list helper tolerates a null list. Login and logout run on the thread pool
 * under one static lock. CleanUpAsync logs out every listed session and then shuts the SDK down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ObvoDex.HikLibrary.Wpf
{
    using static CHCNetSDK;

    /// <summary>
    /// 海康账户相关
    /// </summary>
    public class HikAccountService : IHikAccountService
    {
        #region 私有成员

        /// <summary>
        /// This stays null when NET_DVR_Init fails. The list itself is not synchronised; the login
        /// and logout methods access it under hikLock.
        /// </summary>
        List<DvrDevice> LoginedList { get; set; }

        #endregion

        #region Servcie
        private bool isInit;
        private readonly IErrorService errorService;
        private readonly IParamsConfigModule paramsConfigModule;
        #endregion

        #region 构造函数

        public HikAccountService(IErrorService errorService,
            IParamsConfigModule paramsConfigModule)
        {
            this.errorService = errorService;
            // Init runs before SetLocalConfig, which also calls into the SDK.
            this.isInit = NET_DVR_Init();
            this.paramsConfigModule = paramsConfigModule;
            SetLocalConfig();
            if (this.isInit)
            {
                LoginedList = new List<DvrDevice>();
                GetSDKVersion();
            }
        }

        #endregion

        /// <summary>
        /// 设置库本地回调时间
        /// </summary>
        private void SetLocalConfig()
        {
            // Only byNotSplitRecordFile is set; every other field of the struct keeps its default
            // zero.
            NET_DVR_LOCAL_GENERAL_CFG generalCfg = new NET_DVR_LOCAL_GENERAL_CFG();
            generalCfg.byNotSplitRecordFile = 1;//设置录像自动生成新文件，满2GB情况下
            paramsConfigModule.SetSDKLocalCfg(NET_SDK_LOCAL_CFG_TYPE.NET_DVR_LOCAL_CFG_TYPE_GENERAL, ref generalCfg);
        }

        /// <summary>
        /// 获取sdk版本
        /// </summary>
        public void GetSDKVersion()
        {
            byte[] btsSdkIpcVersion = BitConverter.GetBytes(NET_DVR_GetSDKBuildVersion());
            Console.WriteLine($"CHCNetSDK:GetSDKVersion:{string.Join(".", btsSdkIpcVersion.Reverse())}");
            btsSdkIpcVersion = BitConverter.GetBytes(PlayCtrl.PlayM4_GetSdkVersion());
            Console.WriteLine($"PlayCtrl:GetSDKVersion:{string.Join(".", btsSdkIpcVersion.Reverse())}");

        }

        #region 设备登录

        /// <summary>
        ///  注册设备
        /// </summary>
        private static object hikLock = new object();
        public async Task<HikDoResult> TryLoginAsync(string ipaddress, int port, string account, string accountPwd)
        {
            var taskResult = await Task.Run(() =>
            {

                lock (hikLock)
                {

                    // The match needs all four values, including the password. A hit returns the
                    // cached LoginId without a new native login.
                    var device = TryGetDvrDevice(ipaddress, port, account, accountPwd);
                    if (device != null)
                    {
                        // The password is masked as asterisks in every log line.
                        Console.WriteLine(string.Format("=============={0}|{1}|{2}|{3}====已经登录==loginId=={4}", ipaddress, port, account, "******", device.LoginId));
                        return new HikDoResult(device.LoginId);
                    }
                    device = new DvrDevice(ipaddress, port, account, accountPwd);
                    Console.WriteLine(string.Format("Login======={0}|{1}|{2}|{3}=======不存存在正在登录============", ipaddress, port, account, "******"));
                    // The SDK fills device.deviceInfo through the ref argument.
                    var loginId = NET_DVR_Login_V30(device.IPAddress, device.DPort, device.UserName, device.UserPwd, ref device.deviceInfo);
                    device.LoginId = loginId;
                    // A negative id means the login failed. The device is not added, and the SDK's
                    // last error is returned.
                    if (device.LoginId < 0)
                    {
                        Console.WriteLine(string.Format("======={0}|{1}|{2}|{3}=======登录失败 ============", ipaddress, port, account, "******"));
                        return errorService.GetError();
                    }

                    // Only successful logins enter the list, which is what the cache lookup above
                    // relies on.
                    TryAddDvrDevice(device);
                    Console.WriteLine(string.Format("Login======={0}|{1}|{2}|{3}=======登录成功===={4}========", ipaddress, port, account, "******", device.LoginId));
                    return new HikDoResult(device.LoginId);
                }

            }).ConfigureAwait(false);

            return taskResult;

        }

        /// <summary>
        /// 用户注销
        /// </summary>
        public async Task<HikDoResult> TryLoginOutAsync(int loginId)
        {
            var taskResult = await Task.Run(() =>
            {
                lock (hikLock)
                {
                    // An id that is not in the list counts as already logged out and returns
                    // success with no native call.
                    var device = TryGetDvrDevice(loginId);
                    if (device == null)
                    {
                        Console.WriteLine(string.Format("==============无需退出,{0}不存在", loginId));
                        return new HikDoResult();
                    }

                    var res = NET_DVR_Logout(device.LoginId);
                    Console.WriteLine(string.Format("Login======={0}|{1}|{2}|{3}=======登出成功{4}====", device.IPAddress, device.DPort, device.UserName, "******", res));
                    // The entry is removed only when the native logout succeeds, so after a
                    // failure the cached id is still reused by TryLoginAsync.
                    if (res)
                    {
                        TryRemoveDvrDevice(device.LoginId);
                        return new HikDoResult();
                    }
                    return errorService.GetError();
                }
            }).ConfigureAwait(false);
            return taskResult;
        }

        /// <summary>
        /// Logs out every listed session one after another, then clears the list and shuts the
        /// native library down. It returns success whatever each logout returned; after a failed
        /// init the list is null and there is nothing to log out.
        /// </summary>
        public async Task<HikDoResult> CleanUpAsync()
        {
            // Each logout is awaited in turn on the thread pool without hikLock. Its result is
            // only traced.
            foreach (var item in LoginedList ?? Enumerable.Empty<DvrDevice>())
            {
                await Task.Run(() =>
                {
                    var res = NET_DVR_Logout(item.LoginId);
                    System.Diagnostics.Trace.TraceInformation($"CleanUpAsync item:{item.LoginId}==res:{res}===ManagedThreadId:{System.Threading.Thread.CurrentThread.ManagedThreadId}");
                    return;
                }).ConfigureAwait(false);
            }
            LoginedList?.Clear();
            // Cleanup comes after all logouts and the list clear, so no listed session outlives
            // the SDK shutdown.
            NET_DVR_Cleanup();
            System.Diagnostics.Trace.TraceInformation($"CleanUpAsync LoginedList:{LoginedList?.Count}===ManagedThreadId:{System.Threading.Thread.CurrentThread.ManagedThreadId}");
            return await Task.FromResult(new HikDoResult());
        }
        #endregion

        /// <summary>
        /// 尝试得到指定的设备
        /// </summary>
        /// <param name="ipaddress"></param>
        /// <param name="port"></param>
        /// <param name="account"></param>
        /// <param name="accountPwd"></param>
        /// <returns></returns>
        public DvrDevice TryGetDvrDevice(string ipaddress, int port, string account, string accountPwd)
        {
            if (LoginedList == null)
            {
                return null;
            }

            // This applies the same four-value match that TryLoginAsync uses to reuse an existing
            // session.
            return LoginedList.FirstOrDefault(t => t.IPAddress == ipaddress && t.DPort == port && t.UserName == account && t.UserPwd == accountPwd);
        }

        /// <summary>
        /// 尝试得到指定的设备
        /// </summary>
        /// <param name="loginId"></param>
        /// <returns></returns>
        public DvrDevice TryGetDvrDevice(int loginId)
        {
            if (LoginedList == null)
            {
                return null;
            }
            return LoginedList.FirstOrDefault(t => t.LoginId == loginId);
        }

        /// <summary>
        /// 尝试删除指定的设备
        /// </summary>
        /// <param name="loginId"></param>
        /// <returns></returns>
        public int? TryRemoveDvrDevice(int loginId)
        {
            // Returns how many entries were removed, or null when the list was never created.
            return LoginedList?.RemoveAll(t => t.LoginId == loginId);
        }

        /// <summary>
        /// 尝试添加设备
        /// </summary>
        /// <param name="dvrDevice"></param>
        public void TryAddDvrDevice(DvrDevice dvrDevice)
        {
            // Does nothing when the list is null. It does not check for duplicates, so it relies
            // on the lookup that TryLoginAsync does under the lock.
            this.LoginedList?.Add(dvrDevice);
        }
    }
}
