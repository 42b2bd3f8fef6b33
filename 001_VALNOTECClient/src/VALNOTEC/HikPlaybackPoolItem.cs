/*
 * Holds one shared Hik remote-playback session for a device key: a login id, a playback module,
 * and observable streams of the latest video frame and the latest error. PlayAsync first logs in
 * when there is no module or a relogin is requested. Then, under the same async lock, it opens,
 * reopens or retimes playback, and frames arrive through UpdateVideoImageSource. InnerGet and
 * InnerReturn keep a reference count. Destory clears the login id and module and closes the
 * preview.
 */
using Autofac;
using ObvoDex.HikLibrary.Wpf;
using NeoSmart.AsyncLock;
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;


namespace VALNOTEC
{
    public class HikPlaybackPoolItem
    {
        private readonly Autofac.ILifetimeScope lifetimeScope;
        private readonly IHikAccountService hikAccount;
        /// <summary>
        /// Serializes the login and playback steps across concurrent PlayAsync calls. The lock is
        /// released between the login step and the play step.
        /// </summary>
        private readonly AsyncLock playLocker = new AsyncLock();
        /// <summary>
        /// BehaviorSubject replays its latest value to new subscribers, so a view that subscribes
        /// late still gets the current frame and error. Both subjects start as null.
        /// </summary>
        private readonly BehaviorSubject<ImageSource> videoImageBehaviorSubject = new BehaviorSubject<ImageSource>(null);
        private readonly BehaviorSubject<string> lastError = new BehaviorSubject<string>(null);

        private int counter = 0;
        /// <summary>
        /// -1 means not logged in; PlayAsync returns early while the value stays negative.
        /// </summary>
        private int loginId = -1;
        private IRemoteBackPlayModule module;

        public HikPlaybackPoolItem(Autofac.ILifetimeScope lifetimeScope, HikDeviceKey deviceKey)
        {
            this.lifetimeScope = lifetimeScope;
            this.hikAccount = lifetimeScope.Resolve<IHikAccountService>();
            this.DeviceKey = deviceKey ?? throw new ArgumentNullException(nameof(deviceKey));
        }

        public HikDeviceKey DeviceKey { get; }
        public IRemoteBackPlayModule Module { get => module; }

        public IObservable<ImageSource> VideoImage { get => videoImageBehaviorSubject; }

        public IObservable<string> LastError { get => lastError; }

        /// <summary>
        /// Increment and decrement are atomic and return the new count; for example, two Gets and
        /// one Return leave 1.
        /// </summary>
        internal int InnerGet() => Interlocked.Increment(ref counter);

        internal int InnerReturn() => Interlocked.Decrement(ref counter);

        internal void Destory()
        {
            // Copied to a local so the fields are cleared before closing starts. The close task is
            // not awaited.
            var module = this.module;
            this.loginId = -1;
            this.module = null;
            System.Diagnostics.Trace.TraceInformation("HikPlaybackPoolItem.Destory(). address = {0}", this.DeviceKey?.Address);
            module?.ClosePreviewAsync();
        }

        private void UpdateVideoImageSource(ImageSource image)
        {
            this.videoImageBehaviorSubject.OnNext(image);
        }

        private void UpdateLastError(string errorMsg)
        {
            this.lastError.OnNext(errorMsg);
        }

        private async Task MakesureReadyAsync(bool needReLogin)
        {
            using (var play_lock_scope = await this.playLocker.LockAsync())
            {
                this.UpdateLastError(null);
                // Login runs only when there is no module or a relogin is requested; an existing
                // module keeps the earlier login id.
                if (this.module == null || needReLogin)
                {
                    var loginResult = await this.hikAccount.TryLoginAsync(this.DeviceKey.Address, this.DeviceKey.Port,
                        this.DeviceKey.LoginUser, this.DeviceKey.LoginPwd);
                    if (loginResult.Success)
                    {
                        this.loginId = (int)loginResult.Data;
                        this.UpdateLastError(null);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceError("error: hik.Login(). code = {0}, msg = {1}", loginResult.Data, loginResult.Message);
                        this.UpdateLastError(loginResult.Message);
                        // On failure loginId keeps its earlier value. With no earlier login it
                        // stays -1, so PlayAsync returns without playing.
                        return;
                    }
                }
            }
        }

        public async Task PlayAsync(DateTime startTime, bool needReLogin = false)
        {
            await this.MakesureReadyAsync(needReLogin);

            if (this.loginId < 0)
            {
                return;
            }

            using (var play_lock_scope = await this.playLocker.LockAsync())
            {
                // The playback window spans five hours from the start; for example, 08:00 gives
                // 13:00.
                var stopTime = startTime.AddHours(5);

                HikDoResult playResult;

                // First play opens a stream; relogin closes and reopens with the new login id;
                // otherwise only the time range moves. A first play that fails keeps no module, so
                // the next play logs in and opens the stream again.
                if (this.module == null)
                {
                    module = lifetimeScope.Resolve<IRemoteBackPlayModule>();
                    playResult = await module.PlayBackByTime_V40(this.loginId, DeviceKey.Channel, startTime, stopTime, this.UpdateVideoImageSource);
                    if (!playResult.Success)
                    {
                        await module.ClosePreviewAsync();
                        module = null;
                    }
                }
                else if (this.module != null && needReLogin)
                {
                    await module.ClosePreviewAsync();
                    playResult = await module.PlayBackByTime_V40(this.loginId, DeviceKey.Channel, startTime, stopTime, this.UpdateVideoImageSource);
                }
                else
                {
                    // Reuses the open stream and only moves its time range, without logging in
                    // again.
                    playResult = await this.module.ChangePlayAsync(startTime, stopTime);
                }

                if (playResult.Success)
                {
                    this.UpdateLastError(null);
                }
                else
                {
                    System.Diagnostics.Trace.TraceError("error: hik.play(). code = {0}, msg = {1}", playResult.Data, playResult.Message);
                    this.UpdateLastError(playResult.Message);
                }
            }
        }
    }
}
