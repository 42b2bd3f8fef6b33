/*
 * Stores one stroke as its stylus points plus a single color.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace VALNOTEC.Client
{
    public class ValnotecStroke
    {
        public StylusPointCollection Points { get; set; }

        public Color Color { get; set; }
    }
}
