/*
 * Controls a video file material shown in an FFME media element through a set of commands: play,
 * pause, stop, mute and loop toggles. Each command's can-execute predicate reads the player's
 * current state. On activation the first entry of FileCollection becomes videoUrl. TryPlayAsync
 * resumes a paused player or reopens the URL through TryResetPlayAsync, and it reports failures
 * through ErrorInfo instead of throwing. The stop command, IStopAsync and hiding all close the
 * media through CloseVideoAsync, while the public StopAsync only stops it and is used on a closing
 * deactivation. The player is fetched from the attached view on every access, so without a view
 * these operations do nothing or return false.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Unosquare.FFME;
using Common = Unosquare.FFME.Common;

namespace VALNOTEC.Client.Views
{
    public class VideoMaterialViewModel : FileMaterialViewModel<FileMaterial>, IHaveCommands, IPauseAsync, IStopAsync
    {
        public VideoMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
            Material = new FileMaterial()
            {
                Urls = new List<string>(),
                Type = MaterialType.视频
            };
            DisplayName = "视频";
            var commands = new BindableCollection<ICommand>();
            // Play is enabled only once activation has set videoUrl.
            commands.Add(new MaterialCommand(() => TryPlayAsync(), () => videoUrl != null) { Text = "播放", PathData = Application.Current.TryFindResource("tPlay_播放") as Geometry });
            // The CanPause method group serves as the predicate, so pause is offered only while
            // the player is playing.
            commands.Add(new MaterialCommand(() => PauseAsync(), CanPause) { Text = "暂停", PathData = Application.Current.TryFindResource("tSuspend_暂停") as Geometry });
            commands.Add(new MaterialCommand(() => CloseVideoAsync(), () => MediaElement != null) { Text = "停止", PathData = Application.Current.TryFindResource("tStop_停止") as Geometry });
            commands.Add(new MaterialCommand(() => Mute(), () => MediaElement?.IsMuted == false) { Text = "静音", PathData = Application.Current.TryFindResource("Mute") as Geometry });
            commands.Add(new MaterialCommand(() => CancelMute(), () => MediaElement?.IsMuted == true) { Text = "取消静音", PathData = Application.Current.TryFindResource("CancelMute") as Geometry });
            // Looping is expressed through LoopingBehavior: Play means looping is on and Stop
            // means it is off, which keeps this command and the next one mutually exclusive.
            commands.Add(new MaterialCommand(() => SetLoop(), () => MediaElement != null && MediaElement.LoopingBehavior != Common.MediaPlaybackState.Play) { Text = "循环播放", PathData = Application.Current.TryFindResource("LoopPlay") as Geometry });
            commands.Add(new MaterialCommand(() => CancelLoop(), () => MediaElement?.LoopingBehavior == Common.MediaPlaybackState.Play) { Text = "取消循环播放", PathData = Application.Current.TryFindResource("NotLoopPlay") as Geometry });
            Commands = commands;
        }

        private string videoUrl;
        private string errorInfo;
        private readonly ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 可以拉伸到全屏
        /// </summary>
        public override bool CanMax => true;

        /// <summary>
        /// Starts as true, and CloseVideoAsync resets it to false.
        /// </summary>
        private bool _isLoop = true;
        public bool IsLoop
        {
            get
            {
                return _isLoop;
            }

            set
            {
                if (_isLoop == value)
                {
                    return;
                }

                _isLoop = value;
                this.OnPropertyChanged(nameof(IsLoop));
            }
        }

        public ICollection<ICommand> Commands { get; }

        public override ToolButtonType ToolButtonTypes => ToolButtonType.None;

        /// <summary>
        /// 引用媒体元素。
        /// </summary>
        public Unosquare.FFME.MediaElement MediaElement
        {
            get
            {
                var view = this.GetView() as VideoMaterialView;
                return view?.player;
            }
        }
        public string ErrorInfo
        {
            get
            {
                return errorInfo;
            }

            set
            {
                if (string.Equals(errorInfo, value, StringComparison.Ordinal))
                {
                    return;
                }

                errorInfo = value;
                this.OnPropertyChanged(nameof(ErrorInfo));
            }
        }

        public async Task<bool> TryPlayAsync()
        {
            try
            {
                // Each attempt clears the previous error so a stale message does not stay on
                // screen.
                ErrorInfo = null;
                if (string.IsNullOrEmpty(videoUrl))
                {
                    return false;
                }
                var player = MediaElement;
                if (player == null)
                {
                    return false;
                }
                // An already playing video returns true without restarting.
                if (player.MediaState == Common.MediaPlaybackState.Play)
                {
                    return true;
                }
                // A paused video resumes from its current position; every other state falls
                // through and reopens the source from the start.
                if (player.MediaState == Common.MediaPlaybackState.Pause)
                {
                    return await player.Play();
                }
                return await TryResetPlayAsync();
            }
            catch (Exception ex)
            {
                logger.Error($"TryPlay: {ex.GetType()}\r\n{ex.Message}");
                ErrorInfo = "无法播放视频。";
                return false;
            }
        }

        public async Task<bool> TryResetPlayAsync()
        {
            try
            {
                ErrorInfo = null;
                var player = MediaElement;
                if (player == null)
                {
                    return false;
                }
                var source = new Uri(videoUrl);
                // The && short-circuits, so Play is attempted only when Open succeeds; a null or
                // relative videoUrl makes the Uri constructor throw, which is caught below and
                // sets ErrorInfo.
                return await player.Open(source) && await player.Play();
            }
            catch (Exception ex)
            {
                logger.Error($"TryPlay: {ex.GetType()}\r\n{ex.Message}");
                ErrorInfo = "无法播放视频。";
                return false;
            }
        }

        private async Task PauseAsync()
        {
            if (MediaElement == null)
            {
                return;
            }
            // When the media cannot pause, the call quietly does nothing.
            if (MediaElement.CanPause)
            {
                await MediaElement.Pause();
            }
        }



        private void CancelMute()
        {
            if (MediaElement == null)
            {
                return;
            }

            MediaElement.IsMuted = false;
        }

        private void Mute()
        {
            if (MediaElement == null)
            {
                return;
            }

            MediaElement.IsMuted = true;
        }

        private void SetLoop()
        {
            if (MediaElement == null)
            {
                return;
            }
            MediaElement.LoopingBehavior = Common.MediaPlaybackState.Play;
        }

        private void CancelLoop()
        {
            if (MediaElement == null)
            {
                return;
            }
            MediaElement.LoopingBehavior = Common.MediaPlaybackState.Stop;
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public async Task<bool> StopAsync()
        {
            bool result = true;
            if (MediaElement == null)
            {
                return false;
            }
            // Only a playing or paused video is stopped; other states return true without touching
            // the player.
            if (MediaElement.MediaState == Common.MediaPlaybackState.Play || MediaElement.MediaState == Common.MediaPlaybackState.Pause)
            {
                result = await MediaElement.Stop();
            }
            return result;
        }

        /// <summary>
        /// 停止播放并关闭
        /// </summary>
        public async Task<bool> CloseVideoAsync()
        {
            // IsLoop is reset even when no player is attached.
            IsLoop = false;
            var result = true;
            if (MediaElement == null)
            {
                return false;
            }
            // Close is skipped when the media is already closed, when it is in the Manual state,
            // or when this view model is inactive, and the method then returns true.
            if (MediaElement.MediaState != Common.MediaPlaybackState.Close && MediaElement.MediaState != Common.MediaPlaybackState.Manual && IsActive)
            {
                Trace.TraceInformation("in MediaElement.Close()");
                result = await MediaElement.Close();
                Trace.TraceInformation("out MediaElement.Close()");
            }
            return result;
        }

        protected override async Task UpdateDisplayStateOverrideAsync(bool isHidden)
        {
            await Task.CompletedTask;
            if (isHidden)
            {
                await CloseVideoAsync();
            }
        }

        public override void ClearFileWhenDelete()
        {
            // Deleting the material clears its files through the base class's ClearFiles.
            ClearFiles();
        }
        /// <summary>
        /// Through IStopAsync a stop closes the media, unlike the public StopAsync, which only
        /// stops it.
        /// </summary>
        async Task IStopAsync.StopAsync()
        {
            await CloseVideoAsync();
        }

        public async Task SetPlayTime(TimeSpan position)
        {
            if (this.MediaElement == null)
            {
                return;
            }
            // The position is set only after playback succeeds. A position at or beyond
            // PlaybackEndTime is ignored, for example 00:02:30 on a two-minute video, and so is
            // any position while PlaybackEndTime is null, because a lifted comparison with null is
            // false.
            if (await TryPlayAsync())
            {
                if (this.MediaElement.PlaybackEndTime > position)
                {
                    this.MediaElement.Position = position;
                }
            }
        }


        async Task IPauseAsync.PauseAsync()
        {
            await PauseAsync();
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Only the first file is used; an empty collection leaves videoUrl null, so the play
            // command stays disabled.
            videoUrl = FileCollection.FirstOrDefault();
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            Trace.TraceInformation("in VideoMaterialViewModel.OnDeactivateAsync()");
            if (close)
            {
                // On close the commands are cleared first, then playback is stopped rather than
                // closed.
                Commands.Clear();
                await StopAsync();
            }
            Trace.TraceInformation("out VideoMaterialViewModel.OnDeactivateAsync()");
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        private bool CanPause()
        {
            // True only while the player is in the Play state; any other state, or no view,
            // returns false.
            if (MediaElement != null)
            {
                var player = MediaElement;
                if (player == null)
                {
                    return false;
                }
                return player.MediaState == Common.MediaPlaybackState.Play;
            }
            else
            {
                return false;
            }
        }
    }
}
