/*
 * Remote directory listing: a root item plus an array of items, each linked to its parent only
 * through the nullable ParentDirectoryId.
 */
using System;

namespace VALNOTEC.Client.Models {

    public class RemoteDirNodeResponse {
        public RemoteDirNodeItem RootDirectory { get; set; }

        public RemoteDirNodeItem[] Directories { get; set; }
    }


    public class RemoteDirNodeItem {
        public Guid DirectoryId { get; set; }

        public string Name { get; set; }

        public Guid? ParentDirectoryId { get; set; }
    }


}
