/*
 * Bindable pin record with a pin time, creation time, notes, type and linked file name. Each
 * setter skips an equal value and otherwise raises a change notification.
 */
using Caliburn.Micro;
using System;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 图钉
    /// </summary>
    public class Thumbtack : PropertyChangedBase {
        private DateTime _thumbtackTime;

        /// <summary>
        /// 图钉时间
        /// </summary>
        public DateTime ThumbtackTime {
            get => _thumbtackTime;
            set {
                // DateTime.Equals compares ticks only, so a value with the same ticks but a
                // different Kind raises no notification.
                if (DateTime.Equals(_thumbtackTime, value)) return;
                _thumbtackTime = value;
                NotifyOfPropertyChange(() => ThumbtackTime);
            }
        }

        /// <summary>
        /// Kept apart from ThumbtackTime, so the pinned moment and the record's creation time can
        /// differ.
        /// </summary>
        private DateTime _createTime;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime {
            get => _createTime;
            set {
                if (DateTime.Equals(_createTime, value)) return;
                _createTime = value;
                NotifyOfPropertyChange(() => CreateTime);
            }
        }

        private string _notes;
        /// <summary>
        /// 图钉笔记
        /// </summary>
        public string Notes {
            get => _notes;
            set {
                // Ordinal comparison means a change only in letter case still notifies, while null
                // and empty count as different.
                if (string.Equals(_notes, value, StringComparison.Ordinal)) return;
                _notes = value;
                NotifyOfPropertyChange(() => Notes);
            }
        }

        private ThumbtackType _thumbtackType;

        /// <summary>
        /// 图钉类型
        /// </summary>
        public ThumbtackType ThumbtackType {
            get => _thumbtackType;
            set {
                // Compared with ==, so only a different enum value notifies.
                if (_thumbtackType == value) return;
                _thumbtackType = value;
                NotifyOfPropertyChange(() => ThumbtackType);
            }
        }

        private string _fileName;

        /// <summary>
        /// 关联的文件名
        /// </summary>
        public string FileName {
            get => _fileName;
            set {
                if (string.Equals(_fileName, value, StringComparison.Ordinal)) return;
                _fileName = value;
                NotifyOfPropertyChange(() => FileName);
            }
        }
    }
}
