/*
 * Case-tree node for a remote patient folder, taking its id and initial name from a PatientDirDto.
 */
using VALNOTEC.Core.Models.Dto;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// Remote patient folder
    /// </summary>
    public class RemoteFolderDirNode : CaseDirNode {

        /// <summary>
        /// A null patientDir throws here, since Name is read at once.
        /// </summary>
        public RemoteFolderDirNode(PatientDirDto patientDir) {
            PatientDir = patientDir;
            DisplayName = patientDir.Name;
        }

        /// <summary>
        /// ID
        /// </summary>
        public override Guid Id => PatientDir.DirectoryId;

        public PatientDirDto PatientDir {
            get;
        }
    }
}
