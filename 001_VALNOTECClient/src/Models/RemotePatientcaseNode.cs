using VALNOTEC.Core.Models.Dto;
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// Remote patientcase
    /// </summary>
    public class RemotePatientcaseNode : CaseDirNode {

        /// <summary>
        /// Throws on a null case. The name shown starts as CaseName; a rename sets DisplayName.
        /// </summary>
        public RemotePatientcaseNode(PatientDirPatientcase patientcase) {
            Patientcase = patientcase;
            DisplayName = patientcase.CaseName;
        }

        /// <summary>
        /// ID
        /// </summary>
        public override Guid Id => Patientcase.CaseId;


        public PatientDirPatientcase Patientcase { get; }

        /// <summary>
        /// 是否为病例
        /// </summary>
        public override bool IsPatientcase => true;

        /// <summary>
        /// Set from outside; this type does not compute it from the case data.
        /// </summary>
        private bool _isSynchronized;

        /// <summary>
        /// Is it downloaded from remote?
        /// </summary>
        public bool IsSynchronized {
            get => _isSynchronized;
            set {
                if (_isSynchronized == value) return;
                _isSynchronized = value;
                NotifyOfPropertyChange(() => IsSynchronized);
            }
        }
    }
}
