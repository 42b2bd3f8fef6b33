/*
 * Stores a download task's state as a LiteDB entity and reports property changes for binding. A
 * record is built either empty, for code that fills the properties one by one, or from a
 * DownloadStatus, whose task id also yields the database Id. Each setter ignores an equal value
 * and otherwise raises PropertyChanged through OnPropertyChanged.
 */
using VALNOTEC.Core.Models;
using LiteDB;
using System;
using System.ComponentModel;
using System.Text;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 本地保存的下载项目
    /// </summary>
    public class LocalMergeCaseInfo : IDbEntity, INotifyPropertyChanged {
        private ObjectId _id;
        /// <summary>
        /// 主键
        /// </summary>
        public ObjectId Id {
            get => _id;
            set {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
            }
        }

        private Guid _taskId;
        /// <summary>
        /// 唯一标识
        /// </summary>
        public Guid TaskId {
            get => _taskId;
            set {
                if (_taskId == value) return;
                _taskId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TaskId)));
            }
        }

        private string _userId;
        /// <summary>
        /// 用户表示
        /// </summary>
        public string UserId {
            get => _userId;
            set {
                // Ordinal comparison means a change only in letter case still notifies, and null
                // and empty count as different.
                if (string.Equals(_userId, value, StringComparison.Ordinal)) return;
                _userId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserId)));
            }
        }

        private Guid _caseId;
        /// <summary>
        /// 数据Id
        /// </summary>
        public Guid CaseId {
            get => _caseId;
            set {
                if (_caseId == value) return;
                _caseId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CaseId)));
            }
        }

        private string _caseName;
        public string CaseName {
            get => _caseName;
            set {
                if (string.Equals(_caseName, value, StringComparison.Ordinal)) return;
                _caseName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CaseName)));
            }
        }

        private JobStatus _status;
        /// <summary>
        /// 状态
        /// </summary>
        public JobStatus Status {
            get => _status;
            set {
                if (_status == value) return;
                _status = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        private int _progress;
        /// <summary>
        /// 进度
        /// </summary>
        public int Progress {
            // Progress is stored as given; no range is enforced here.
            get => _progress;
            set {
                if (_progress == value) return;
                _progress = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
            }
        }

        private string _savePath;
        /// <summary>
        /// 保存路径
        /// </summary>
        public string SavePath {
            get => _savePath;
            set {
                if (string.Equals(_savePath, value, StringComparison.Ordinal)) return;
                _savePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SavePath)));
            }
        }

        /// <summary>
        /// Leaves every property at its default, for callers that set the properties afterwards.
        /// </summary>
        public LocalMergeCaseInfo() { }
        public LocalMergeCaseInfo(DownloadStatus downloadStatus) {
            // The key is the bytes of the task Guid in "N" form, which is 32 hex digits with no
            // hyphens. Two records built from the same task id therefore get equal keys.
            Id = new ObjectId(Encoding.Default.GetBytes(downloadStatus.Id.ToString("N")));
            // Each assignment goes through a setter and raises PropertyChanged, but nothing can
            // have subscribed yet during construction.
            TaskId = downloadStatus.Id;
            UserId = downloadStatus.UserId;
            CaseId = downloadStatus.CaseId;
            Status = downloadStatus.Status;
            Progress = downloadStatus.Progress;
            SavePath = downloadStatus.SavePath;
            CaseName = downloadStatus.CaseName;
        }

        /// <summary>
        /// Keeps the handler list out of binary serialization, so subscribers are not serialized
        /// along with the record.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            // The null-conditional call makes raising the event a no-op when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
