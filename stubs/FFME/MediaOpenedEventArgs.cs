// Stand-in for FFME's media-opened event arguments (FFME is not served).
using System;
using System.Windows;

namespace Unosquare.FFME.Events
{
    /// <summary>
    /// The media was opened: its source and time range.
    /// </summary>
    public class MediaOpenedEventArgs : RoutedEventArgs
    {
        public MediaOpenedEventArgs(RoutedEvent routedEvent, object source, Uri mediaSource, TimeSpan startTime, TimeSpan endTime)
            : base(routedEvent, source)
        {
            this.MediaSource = mediaSource;
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        public Uri MediaSource { get; }

        public TimeSpan StartTime { get; }

        public TimeSpan EndTime { get; }
    }
}
