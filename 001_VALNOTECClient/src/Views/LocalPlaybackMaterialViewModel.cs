/*
 * Plays an offline playback video in an FFME media element and maps wall-clock times onto
 * positions inside the file. On activation the material's start and end times are cached. The
 * first PlayAsync lazily opens the first URL, which is a local copy if one exists on disk and
 * otherwise a path under Config.CosBaseAddress. Once the media opens, Minimum and Maximum record
 * its timeline bounds. PlayAsync then clamps the requested time to the material window and seeks
 * to Minimum plus the offset from the start time. CloseAsync clears the loaded file so the next
 * play reopens it; it runs on hide, on the stop command and on a closing deactivation.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using Unosquare.FFME.Events;
using Common = Unosquare.FFME.Common;

namespace VALNOTEC.Client.Views
{
    public class LocalPlaybackMaterialViewModel : MaterialViewModel<VideoBackPlayMaterial>, IHaveCommands, IPlayByTimeAsync, IPauseAsync, IStopAsync
    {
        public LocalPlaybackMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
            dataAccessor = lifetimeScope.Resolve<DataAccessor>();
            Material = new VideoBackPlayMaterial()
            {
                Type = MaterialType.离线回放,
            };

            var commands = new BindableCollection<ICommand>();
            // The stop command closes the media rather than only stopping it, which forces a
            // reload on the next PlayAsync.
            commands.Add(new MaterialCommand(() => PauseAsync()) { Text = "暂停", PathData = GetGeometry("tSuspend_暂停") });
            commands.Add(new MaterialCommand(() => CloseAsync()) { Text = "停止", PathData = GetGeometry("tClose_关闭") });
            Commands = commands;
        }
        public ICollection<ICommand> Commands { get; }

        /// <summary>
        /// 引用媒体元素。
        /// </summary>
        public Unosquare.FFME.MediaElement MediaElement
        {
            get
            {
                // The player is looked up from the attached view on every access, so it is null
                // until a LocalPlaybackMaterialView is bound.
                var view = this.GetView() as LocalPlaybackMaterialView;
                return view?.player;
            }
        }
        public bool CanPlay => !IsHidden;

        public void OnMediaOpened()
        {
            // These bounds are the file's own timeline, and PlayAsync adds the wall-clock offset
            // to Minimum to get a seek target.
            this.Minimum = MediaElement.PlaybackStartTime.Value;
            this.Maximum = MediaElement.PlaybackEndTime.Value;
            Trace.TraceInformation("Opened LocalPlaybackMaterial, Minimum = {0}, Maximum = {1}", Minimum, Maximum);
        }
        private async Task<bool> PauseAsync()
        {
            if (MediaElement == null)
            {
                return false;
            }
            // A player that cannot pause is reported as a success, so the caller treats the pause
            // as done.
            if (MediaElement.CanPause)
            {
                return await MediaElement.Pause();
            }
            else
            {
                return true;
            }
        }

        private async Task LoadVideoAsync()
        {
            if (Material.Urls.HaveItems())
            {
                var player = MediaElement;
                if (player != null)
                {
                    // Each URL is mapped to its local material file path; when that file is
                    // missing, the URL is combined with the remote base address instead.
                    var urls = Material.Urls.Select(dd => new
                    {
                        dd,
                        dfile = dataAccessor.GetMaterialFile(dd)
                    }).Select(c => File.Exists(c.dfile) ? c.dfile : Path.Combine(Config.CosBaseAddress, c.dd));
                    // Only the first candidate is opened, even when the material lists several
                    // URLs.
                    var file = urls.FirstOrDefault();
                    await Caliburn.Micro.Execute.OnUIThreadAsync(async () =>
                    {

                        // On failure videoFile stays null, so the next PlayAsync tries to load the
                        // video again.
                        if (await player.Open(new Uri(file, UriKind.Absolute)))
                        {
                            this.videoFile = file;
                            this.OnMediaOpened();
                        }
                        else
                        {
                            logger.Warn("加载离线回放视频失败。url = {0}", file);
                        }
                    });
                }
            }
        }

        private string videoFile;
        public TimeSpan Minimum;
        public TimeSpan Maximum;
        public async Task PlayAsync(DateTime playTime)
        {
            // A null or empty videoFile means nothing is loaded yet or the video was closed, so
            // the load happens here on demand.
            if (string.IsNullOrEmpty(this.videoFile))
            {
                await LoadVideoAsync();
            }
            if (this.MediaElement == null)
            {
                return;
            }
            var newTime = playTime;
            // Clamp example: with startTime 10:00 and stopTime 10:30, a playTime of 09:55 becomes
            // 10:00 with offset 0, and a playTime of 10:12 gives offset 12 minutes, so the
            // position is Minimum + 12 min.
            if (playTime < this.startTime)
            {
                newTime = this.startTime;
            }
            if (playTime > this.stopTime)
            {
                newTime = this.stopTime;
            }
            var playOffset = newTime - this.startTime;
            var playPosition = this.Minimum + playOffset;
            await Caliburn.Micro.Execute.OnUIThreadAsync(async () =>
            {
                // An offset that lands at or past the file's end, for example when the material
                // window is longer than the video, stops playback instead of seeking out of range.
                if (playPosition < this.Minimum || playPosition >= this.Maximum)
                {
                    this.MediaElement.Stop();
                }
                else
                {
                    // Playback is started before the seek, so the media plays on from the new
                    // position.
                    if (this.MediaElement.MediaState != Common.MediaPlaybackState.Play)
                    {
                        await this.MediaElement.Play();
                    }
                    await this.MediaElement.Seek(this.Minimum + playOffset);
                }
            });
        }

        async Task IPauseAsync.PauseAsync()
        {
            await PauseAsync();
        }

        public Task StopAsync()
        {
            return CloseAsync();
        }

        public async Task CloseAsync()
        {
            // Cleared first so the next PlayAsync reloads the file, even when the player is
            // already closed and Close is skipped.
            this.videoFile = null;
            await Caliburn.Micro.Execute.OnUIThreadAsync(async () =>
            {
                var player = MediaElement;
                // Close runs whenever media is open, playing, paused or stopped.
                if (player != null && player.MediaState != Common.MediaPlaybackState.Close)
                {
                    await player.Close();
                }
            });
        }

        protected override async Task UpdateDisplayStateOverrideAsync(bool isHidden)
        {
            // Hiding closes the media, but showing it again does nothing here; the video reloads
            // on the next PlayAsync.
            if (isHidden)
            {
                await CloseAsync();
            }
        }

        private DateTime startTime;
        private DateTime stopTime;
        private readonly DataAccessor dataAccessor;

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Without a Material the times keep their default DateTime values, so clamping in
            // PlayAsync uses those defaults.
            if (this.Material != null)
            {
                this.startTime = Material.StartTime;
                this.stopTime = Material.EndTime;
                Trace.TraceInformation("Loading LocalPlaybackMaterial, startTime = {0}, stopTime = {1}", this.startTime, this.stopTime);
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (close)
            {
                // Closing releases the media first, then empties the command list bound to the UI.
                await CloseAsync();
                this.Commands.Clear();
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        public void ChangedPlaySpeedRatio(double speed)
        {
            if (MediaElement != null)
            {
                // The speed is applied straight to the player and is silently skipped when no view
                // is attached.
                MediaElement.SpeedRatio = speed;
            }
        }
    }
}
