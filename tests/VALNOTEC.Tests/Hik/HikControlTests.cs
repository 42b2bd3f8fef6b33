/*
 * Tests PTZ control, two-way voice talk and device parameter settings on a Hik device, each test
 * logging in through IHikAccountService and passing the integer login id from the result's Data to
 * the module under test. The voice tests rely on call order: a channel held by one
 * G711VoiceMRModule stays refused to another instance until CloseVoice or Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using ObvoDex.HikLibrary;
using ObvoDex.HikLibrary.Sdk;
using ObvoDex.HikLibrary.Wpf;
using Xunit;

namespace VALNOTEC.Tests.Hik
{
    [Collection("Hik")]
    public class HikControlTests
    {
        /// <summary>
        /// PTZ needs a live view handle; 003's live view renders to WPF, so the handle comes from
        /// 002's raw live view on the same SDK session.
        /// </summary>
        [Fact]
        public async Task Ptz_moves_on_a_live_view_and_checks_its_speed()
        {
            using var container = HikDevice.Container();
            var login = await container.Resolve<IHikAccountService>().TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password);
            // Built by hand rather than resolved, and started on channel 1 of the same login; its
            // PlayHandle is what every PTZ call below receives.
            var live = new ObvoDex.HikLibrary.Sdk.RealPlayModule(new ObvoDex.HikLibrary.Sdk.ErrorService());
            Assert.True((await live.Start_RealPlay_V40((int)login.Data, 1)).Success);
            var ptz = container.Resolve<IPTZControlModule>();

            // Speed 4 succeeds with the third argument at 0 and then at 1, while speed 9 with the
            // rest unchanged is refused with the SDK's parameter-error text.
            Assert.True(ptz.PTZControlWithSpeed(live.PlayHandle, 21, 0, 4).Success);
            Assert.True(ptz.PTZControlWithSpeed(live.PlayHandle, 21, 1, 4).Success);
            Assert.Equal("参数错误", ptz.PTZControlWithSpeed(live.PlayHandle, 21, 0, 9).Message);

            await live.ClosePreviewAsync();
            // PlayHandle is read after the preview closed, and the module must answer with the
            // call-order error text.
            Assert.Equal("调用次序错误", ptz.PTZControlWithSpeed(live.PlayHandle, 21, 0, 4).Message);
        }

        [Fact]
        public async Task Voice_talk_receives_and_sends_and_holds_its_channel()
        {
            using var container = HikDevice.Container();
            var login = (int)(await container.Resolve<IHikAccountService>().TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password)).Data;
            var voice = container.Resolve<G711VoiceMRModule>();
            var heard = new TaskCompletionSource<byte[]>();
            // TrySetResult keeps only the first buffer, so repeated callbacks do no harm.
            voice.ReceivedVoiceDataAction = (data, size) => heard.TrySetResult(data);

            Assert.True((await voice.OpenVoice(login, 1)).Success);
            // WaitAsync throws if no audio arrives within five seconds; the first buffer must be
            // 320 bytes and not all zero, and is then sent straight back to the device.
            var pcm = await heard.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(320, pcm.Length);
            Assert.Contains(pcm, b => b != 0);
            voice.SendDataToDvr(pcm);

            var other = container.Resolve<G711VoiceMRModule>();
            // While the first instance holds channel 1, a second resolved instance is refused with
            // the channel-occupied text; after CloseVoice the second one opens.
            Assert.Equal("语音通道被占用", (await other.OpenVoice(login, 1)).Message);

            Assert.True((await voice.CloseVoice()).Success);
            Assert.True((await other.OpenVoice(login, 1)).Success);
            await other.CloseVoice();
        }

        [Fact]
        public async Task Voice_talk_close_clears_the_handle_and_dispose_ends_an_open_session()
        {
            using var container = HikDevice.Container();
            var login = (int)(await container.Resolve<IHikAccountService>().TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password)).Data;
            var voice = container.Resolve<G711VoiceMRModule>();

            Assert.True((await voice.OpenVoice(login, 1)).Success);
            Assert.True((await voice.CloseVoice()).Success);
            // Once closed, GetVoiceHandle reports failure, and closing again still succeeds.
            Assert.False(voice.GetVoiceHandle().Success);
            Assert.True((await voice.CloseVoice()).Success);

            Assert.True((await voice.OpenVoice(login, 1)).Success);
            // Dispose without CloseVoice must release the channel, shown by a fresh instance
            // opening it.
            voice.Dispose();
            var other = container.Resolve<G711VoiceMRModule>();
            Assert.True((await other.OpenVoice(login, 1)).Success);
            await other.CloseVoice();
        }

        [Fact]
        public async Task Device_config_set_then_get_returns_the_values()
        {
            using var container = HikDevice.Container();
            var login = (int)(await container.Resolve<IHikAccountService>().TryLoginAsync(HikDevice.Address, HikDevice.Port, HikDevice.User, HikDevice.Password)).Data;
            ObvoDex.HikLibrary.Sdk.IParamsConfigModule config = new ObvoDex.HikLibrary.Sdk.ParamsConfigModule(new ObvoDex.HikLibrary.Sdk.ErrorService());

            // Settings written on channel 1 must read back; channel 2's zero bitrate shows the
            // write touched only that channel.
            var set = await config.SetCompressCfg_V30(login, 1, new CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30 { byResolution = 19, dwVideoBitrate = 2048, dwVideoFrameRate = 25 });
            Assert.True(set.Success, set.Message);
            var got = (CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30)(await config.GetCompressCfg_V30(login, 1)).Data;
            Assert.Equal((byte)19, got.byResolution);
            Assert.Equal(2048u, got.dwVideoBitrate);
            var other = (CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30)(await config.GetCompressCfg_V30(login, 2)).Data;
            Assert.Equal(0u, other.dwVideoBitrate);

            var time = new CHCNetSDK.NET_DVR_TIME();
            time.SetDateTime(new DateTime(2026, 3, 1, 8, 0, 0));
            Assert.True((await config.SetTimeCfg(login, time)).Success);
            var clock = (CHCNetSDK.NET_DVR_TIME)(await config.GetTimeCfg(login)).Data;
            Assert.Equal((2026u, 3u, 1u, 8u), (clock.dwYear, clock.dwMonth, clock.dwDay, clock.dwHour));

            var net = (CHCNetSDK.NET_DVR_NETCFG_V30)(await config.GetDeviceNetParams(login)).Data;
            // The network block must report the address and port used to log in; after changing
            // only the HTTP port and writing the whole block back, a new read must show 8080.
            Assert.Equal((HikDevice.Address, (ushort)HikDevice.Port), (net.sIpV4, net.wDVRPort));
            net.wHttpPortNo = 8080;
            Assert.True((await config.SetDeviceNetParams(login, net)).Success);
            Assert.Equal((ushort)8080, ((CHCNetSDK.NET_DVR_NETCFG_V30)(await config.GetDeviceNetParams(login)).Data).wHttpPortNo);
        }
    }
}
