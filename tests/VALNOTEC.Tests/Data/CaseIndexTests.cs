/*
 * Tests for the case index the DataAccessor keeps in LocalMetaFile: upserting, listing with a
 * filter, matching an id to a file path, deleting, and rebuilding the index from the case folder
 * when the index file is gone.
 */
using System;
using System.IO;
using System.Linq;
using VALNOTEC.Client.Models;
using Xunit;

namespace VALNOTEC.Tests.Data
{
    [Collection(LocalDataCollection.Name)]
    public class CaseIndexTests
    {
        [Fact]
        public void CaseIndex_ListsUpsertsMatchesAndDeletes()
        {
            using var scope = new LocalDataScope();
            scope.Data.CreateEbsx(Guid.NewGuid(), "病例A");
            var id = Guid.NewGuid();

            // Both upserts use the same id, so the second replaces the first: the list holds this
            // entry and the created case, two in all.
            scope.Data.UpsertEbsxLocalMeta(new LocalMetaCacheInfo { Id = id, Name = "病例B", ValnotecPath = "b.ebsx", Author = "13800000000" });
            scope.Data.UpsertEbsxLocalMeta(new LocalMetaCacheInfo { Id = id, Name = "病例C", ValnotecPath = "c.ebsx", Author = "13800000000" });

            Assert.Equal(2, scope.Data.ListEbsx().Count);
            Assert.Equal("病例C", scope.Data.ListEbsx(m => m.Author == "13800000000").Single().Name);
            Assert.True(scope.Data.MatchingValnotecFile(id, out var file));
            Assert.Equal("c.ebsx", file);

            // After the delete the id no longer matches, and the out path is null.
            scope.Data.DeleteEbsxLocalMeta(id);
            Assert.False(scope.Data.MatchingValnotecFile(id, out file));
            Assert.Null(file);
        }

        [Fact]
        public void ListEbsx_RebuildsMissingIndexFromTheCaseFolder()
        {
            using var scope = new LocalDataScope();
            var id = Guid.NewGuid();
            var worker = scope.Data.CreateEbsx(id, "病例A");
            // With the index file deleted, ListEbsx builds it again by reading the case files in
            // the work folder.
            File.Delete(scope.Data.LocalMetaFile);

            var entry = Assert.Single(scope.Data.ListEbsx());

            Assert.Equal((id, "病例A", worker.ValnotecFile, false), (entry.Id, entry.Name, entry.ValnotecPath, entry.IsPacked));
        }
    }
}
