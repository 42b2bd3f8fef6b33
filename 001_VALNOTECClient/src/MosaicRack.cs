/*
 * Groups Mosaic entries under one scene id, as a LiteDB entity with its own ObjectId key.
 */
using VALNOTEC.Client.Models;
using LiteDB;
using System.Collections.Generic;

namespace VALNOTEC.Client
{
    public class MosaicRack : IDbEntity
    {
        public ObjectId Id { get; set; }

        public ObjectId SceneId { get; set; }

        public IEnumerable<Mosaic> Mosaics { get; set; }
    }
}
