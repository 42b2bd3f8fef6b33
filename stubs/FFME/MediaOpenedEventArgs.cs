// Stand-in for FFME's media-opened event arguments (FFME is not served). Nothing here raises it:
// it holds the Unosquare.FFME.Events namespace that the client's LocalPlaybackMaterialViewModel uses.
using System.Windows;

namespace Unosquare.FFME.Events
{
    /// <summary>
    /// The media was opened.
    /// </summary>
    public class MediaOpenedEventArgs : RoutedEventArgs
    {
    }
}
