/*
 * Places a new material beside the existing ones on the stage so that they do not overlap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VALNOTEC.Client
{
    /// <summary>
    /// 素材在舞台上的位置处理。
    /// </summary>
    public static class MaterialHelper
    {
        /// <summary>
        /// 重定位：把新素材移到不与已显示素材重叠的位置。素材自己的位置空着就不动，否则试各已显示素材的右侧和
        /// 下方，取最靠上、最靠左的一处。
        /// </summary>
        /// <param name="items">舞台上已有的素材</param>
        /// <param name="material">待放置的素材</param>
        public static void RepositioningMaterial(IEnumerable<MaterialViewModel> items, MaterialViewModel material)
        {
            // Only visible materials other than the one being placed count as obstacles.
            var shown = items.Where(d => !ReferenceEquals(d, material) && !d.IsHidden)
                .Select(d => new Rect(d.Left, d.Top, d.Width, d.Height)).ToList();
            // The comparisons are strict, so touching edges do not count as overlap.
            bool IsFree(Point p) => !shown.Any(r => p.X < r.Right && r.Left < p.X + material.Width
                                                 && p.Y < r.Bottom && r.Top < p.Y + material.Height);
            if (IsFree(new Point(material.Left, material.Top)))
            {
                return;
            }
            // Example: a shown rectangle at (0,0) sized 100x100 overlaps a 50x50 material at
            // (10,10). The candidates (100,0) and (0,100) sort by Y, then X, so (100,0) is taken.
            // If no candidate is free, the material stays where it is.
            var free = shown.SelectMany(r => new[] { new Point(r.Right, r.Top), new Point(r.Left, r.Bottom) })
                .OrderBy(p => p.Y).ThenBy(p => p.X)
                .Where(IsFree)
                .Select(p => (Point?)p).FirstOrDefault();
            if (free is Point point)
            {
                material.Left = point.X;
                material.Top = point.Y;
            }
        }
    }
}
