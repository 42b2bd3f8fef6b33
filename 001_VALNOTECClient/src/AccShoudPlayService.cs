/*
 * Plays one audio file at a time through a single shared MediaPlayer. Every call is moved to the
 * UI thread, where the player is created on first use and reused after that.
 */
using NLog;
using System;
using System.Windows.Media;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 讲解图钉的音频播放：同一时间只播放一个音频，新的播放会停止上一个。
    /// </summary>
    public class AccShoudPlayService
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static AccShoudPlayService Instance { get; } = new AccShoudPlayService();

        private MediaPlayer player;

        private AccShoudPlayService()
        {
        }

        /// <summary>
        /// 播放音频文件。可在后台线程调用，播放在界面线程上进行。
        /// </summary>
        /// <param name="file">音频文件的完整路径</param>
        public void Play(string file)
        {
            Caliburn.Micro.Execute.OnUIThread(() =>
            {
                // MediaPlayer belongs to the thread that creates it, so it is created lazily here
                // on the UI thread. The failure handler is attached once, together with it.
                if (this.player is null)
                {
                    this.player = new MediaPlayer();
                    this.player.MediaFailed += (s, e) => logger.Error(e.ErrorException, "讲解图钉音频播放失败");
                }
                this.player.Stop();
                this.player.Open(new Uri(file, UriKind.Absolute));
                this.player.Play();
            });
        }
    }
}
