/*
 * Converts between lists of InkPoint arrays and WPF stroke collections, one array per stroke,
 * carrying only X and Y coordinates.
 */
using VALNOTEC.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;

namespace VALNOTEC.Client
{
    public static class StrokeExtension
    {
        public static StrokeCollection ToStrokeCollection(this List<InkPoint[]> points, DrawingAttributes drawingAttributes = null)
        {
            // A null or empty list throws ArgumentNullException instead of giving an empty
            // collection.
            if (points.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(points)); }

            // Each InkPoint array becomes one stroke, and every stroke shares the same
            // DrawingAttributes instance; without one, each stroke keeps the default attributes.
            return new StrokeCollection(points.Select(x =>
            new Stroke(
                new System.Windows.Input.StylusPointCollection(
                    x.Select(i => new System.Windows.Input.StylusPoint(i.X, i.Y))))
            { DrawingAttributes = drawingAttributes ?? new DrawingAttributes() }));
        }

        public static List<InkPoint[]> ToInkPointCollection(this StrokeCollection strokes)
        {
            // The same rule applies here: no strokes means ArgumentNullException.
            if (strokes.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(strokes)); }

            // Stylus pressure and drawing attributes are dropped, so a round trip restores
            // positions but not appearance.
            return strokes.Select(x => x.StylusPoints.Select(i => new InkPoint(i.X, i.Y)).ToArray()).ToList();
        }
    }
}
