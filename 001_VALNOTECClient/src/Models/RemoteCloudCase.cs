/*
 * Plain record of a cloud case job: owner, name, status, progress and creation time, with
 * processor, case and job ids that may be absent.
 */
using ObvoDex;
using System;

namespace VALNOTEC.Client.Models {
    public class RemoteCloudCase {

        public Guid? ProcessorId { get; set; }

        public int UserId { get; set; }

        public string Name { get; set; }

        public Guid? CaseId { get; set; }

        public RemoteCloudCaseStatus Status { get; set; }

        public int Progress { get; set; }

        public Guid? JobId { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
