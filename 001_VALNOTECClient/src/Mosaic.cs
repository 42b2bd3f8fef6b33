/*
 * Stores a set of strokes tied to a material by ObjectId, using LiteDB ids.
 */
using LiteDB;
using System.Collections.Generic;

namespace VALNOTEC.Client
{
    public class Mosaic
    {
        public ObjectId MaterialId { get; set; }

        public IEnumerable<ValnotecStroke> Strokes { get; set; }
    }
}
