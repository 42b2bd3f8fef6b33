using VALNOTEC.Core.Models.Dto;

using ObvoDex;
using NLog;
using System;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// Each node represents a local patient case
    /// </summary>
    public class LocalPatientcaseNode : CaseDirNode {

        /// <summary>
        /// The name shown starts as Patientcase.Name; a rename sets DisplayName.
        /// </summary>
        public LocalPatientcaseNode(PatientcaseTiny patientcase) {
            Patientcase = patientcase;
            DisplayName = patientcase?.Name;
        }

        /// <summary>
        /// Id throws if the node was built with a null case, although the constructor tolerates
        /// null.
        /// </summary>
        public override Guid Id => Patientcase.Id;

        public PatientcaseTiny Patientcase { get; }

        public override bool IsPatientcase => true;
    }

    /// <summary>
    /// This class helps to locate the current folder
    /// </summary>
    public class LocateNodeRack : Caliburn.Micro.PropertyChangedBase {
        public LocateNodeRack(RemoteDirNodeItem dir) {
            DirNode = dir;
        }
        public RemoteDirNodeItem DirNode { get; }
        /// <summary>
        /// Both values are read from the wrapped directory each time, so they never raise change
        /// notifications.
        /// </summary>
        public Guid Id => DirNode.DirectoryId;
        public string DisplayName => DirNode.Name;

        private bool _isExpanded;

        public bool IsExpanded {
            get => _isExpanded;
            set {
                if (_isExpanded == value) return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        private Caliburn.Micro.BindableCollection<LocateNodeRack> _items;

        public Caliburn.Micro.BindableCollection<LocateNodeRack> Items {
            get => _items;
            set {
                // Equality is by reference; changes inside the same collection are reported by the
                // collection itself.
                if (Equals(Items, value)) return;
                _items = value;
                NotifyOfPropertyChange(() => Items);
            }
        }
    }
}
