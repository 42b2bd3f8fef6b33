using System;
using Caliburn.Micro;

namespace VALNOTEC.Client.Models {

    /// <summary>
    /// 病例目录节点
    /// </summary>
    public abstract class CaseDirNode : PropertyChangedBase {

        /// <summary>
        /// Node ID.
        /// </summary>
        public abstract Guid Id { get; }

        private string _displayName;

        /// <summary>
        /// Display Name
        /// </summary>
        public virtual string DisplayName {
            get => _displayName;
            set {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Is it a Patientcase? Otherwise, Directory.
        /// </summary>
        public virtual bool IsPatientcase => false;
    }
}
