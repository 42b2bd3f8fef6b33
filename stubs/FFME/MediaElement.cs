// Stand-in for FFME's Unosquare.FFME.MediaElement (FFME is not served). It decodes and renders
// nothing. Open reads the medium's time range with the ffmpeg program (see Library) and fails when
// that cannot be read; after that the element keeps a play clock: state, position (advancing at
// SpeedRatio while playing), speed and mute are kept as asked. When the clock reaches the end,
// LoopingBehavior decides what follows (Play starts over).
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    /// <summary>
    /// A media player element that shows no picture.
    /// </summary>
    public class MediaElement : UserControl
    {
        private readonly Stopwatch clock = new Stopwatch();
        private readonly DispatcherTimer endTimer;
        private TimeSpan clockBase;
        private double speedRatio = 1;

        public MediaElement()
        {
            this.endTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Background, (s, e) => this.CheckEnded(), this.Dispatcher);
        }

        public MediaPlaybackState MediaState { get; private set; } = MediaPlaybackState.Close;

        public bool IsPlaying => this.MediaState == MediaPlaybackState.Play;

        /// <summary>
        /// True while a medium is open.
        /// </summary>
        public bool CanPause => this.PlaybackStartTime != null;

        public bool IsMuted { get; set; }

        /// <summary>
        /// What happens when playback reaches the end: Play starts over, Stop goes back to the
        /// start, Close closes, Pause and Manual stay at the end.
        /// </summary>
        public MediaPlaybackState LoopingBehavior { get; set; } = MediaPlaybackState.Pause;

        /// <summary>
        /// Start of the medium, null while none is open.
        /// </summary>
        public TimeSpan? PlaybackStartTime { get; private set; }

        /// <summary>
        /// End of the medium, null while none is open.
        /// </summary>
        public TimeSpan? PlaybackEndTime { get; private set; }

        /// <summary>
        /// Playback speed; 1 is normal.
        /// </summary>
        public double SpeedRatio
        {
            get => this.speedRatio;
            set
            {
                var position = this.Position;
                this.speedRatio = value > 0 ? value : 1;
                this.SetClock(position);
            }
        }

        /// <summary>
        /// The play clock; setting it seeks.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                var position = this.clockBase + TimeSpan.FromTicks((long)(this.clock.Elapsed.Ticks * this.speedRatio));
                return this.PlaybackEndTime is TimeSpan end && position > end ? end : position;
            }
            set => this.SetClock(this.Clamp(value));
        }

        /// <summary>
        /// Opens a medium; false when its time range cannot be read.
        /// </summary>
        public async Task<bool> Open(Uri uri)
        {
            await this.Close();
            var range = uri == null ? null : await Library.ProbeAsync(uri);
            if (range == null)
            {
                return false;
            }
            this.PlaybackStartTime = range.Value.Start;
            this.PlaybackEndTime = range.Value.End;
            this.SetClock(range.Value.Start);
            this.MediaState = MediaPlaybackState.Stop;
            return true;
        }

        public Task<bool> Play()
        {
            if (this.PlaybackStartTime == null)
            {
                return Task.FromResult(false);
            }
            if (this.Position >= this.PlaybackEndTime)
            {
                this.SetClock(this.PlaybackStartTime.Value);
            }
            this.MediaState = MediaPlaybackState.Play;
            this.clock.Start();
            this.endTimer.Start();
            return Task.FromResult(true);
        }

        public Task<bool> Pause()
        {
            if (this.PlaybackStartTime == null)
            {
                return Task.FromResult(false);
            }
            this.Halt(MediaPlaybackState.Pause);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Stops and goes back to the start.
        /// </summary>
        public Task<bool> Stop()
        {
            if (this.PlaybackStartTime == null)
            {
                return Task.FromResult(false);
            }
            this.Halt(MediaPlaybackState.Stop);
            this.SetClock(this.PlaybackStartTime.Value);
            return Task.FromResult(true);
        }

        public Task<bool> Close()
        {
            this.Halt(MediaPlaybackState.Close);
            this.PlaybackStartTime = null;
            this.PlaybackEndTime = null;
            this.SetClock(TimeSpan.Zero);
            return Task.FromResult(true);
        }

        public Task<bool> Seek(TimeSpan position)
        {
            if (this.PlaybackStartTime == null)
            {
                return Task.FromResult(false);
            }
            this.Position = position;
            return Task.FromResult(true);
        }

        private void Halt(MediaPlaybackState state)
        {
            var position = this.Position;
            this.clock.Reset();
            this.clockBase = position;
            this.endTimer.Stop();
            this.MediaState = state;
        }

        private void SetClock(TimeSpan position)
        {
            this.clockBase = position;
            if (this.clock.IsRunning)
            {
                this.clock.Restart();
            }
            else
            {
                this.clock.Reset();
            }
        }

        private TimeSpan Clamp(TimeSpan position)
        {
            if (this.PlaybackStartTime is TimeSpan start && position < start)
            {
                return start;
            }
            if (this.PlaybackEndTime is TimeSpan end && position > end)
            {
                return end;
            }
            return position;
        }

        private void CheckEnded()
        {
            if (this.MediaState != MediaPlaybackState.Play || this.Position < this.PlaybackEndTime)
            {
                return;
            }
            switch (this.LoopingBehavior)
            {
                case MediaPlaybackState.Play:
                    this.SetClock(this.PlaybackStartTime.Value);
                    break;
                case MediaPlaybackState.Stop:
                    this.Stop();
                    break;
                case MediaPlaybackState.Close:
                    this.Close();
                    break;
                default:
                    this.Halt(MediaPlaybackState.Pause);
                    break;
            }
        }
    }
}
