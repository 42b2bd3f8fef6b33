/*
 * Bindable entry for a video in a merge list, holding its scene, display name, check state,
 * creation time, file path and sort order. Of builds an entry from a file's path and name. Setters
 * skip equal values and otherwise notify.
 */
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using System;

namespace VALNOTEC.Client.Models {
    public class MegerVideoRack : PropertyChangedBase, IHaveDisplayName, ICheckable {
        private string _sceneName;
        public string SceneName {
            get => _sceneName;
            set {
                if (string.Equals(_sceneName, value, StringComparison.Ordinal)) return;
                _sceneName = value;
                NotifyOfPropertyChange(() => SceneName);
            }
        }

        private string _displayName;
        public string DisplayName {
            get { return _displayName; }
            set {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        private bool _isChecked;
        public bool IsChecked {
            get => _isChecked;
            set {
                if (_isChecked == value) return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        private DateTime _createTime;

        public DateTime CreateTime {
            get => _createTime;
            set {
                // DateTime.Equals compares ticks only, so a value that differs just in Kind raises
                // no notification.
                if (DateTime.Equals(_createTime, value)) return;
                _createTime = value;
                NotifyOfPropertyChange(() => CreateTime);
            }
        }

        private string _filePath;

        public string FilePath {
            get => _filePath;
            set {
                if (string.Equals(_filePath, value, StringComparison.Ordinal)) return;
                _filePath = value;
                NotifyOfPropertyChange(() => FilePath);
            }
        }

        private int _sort;

        public int Sort {
            get => _sort;
            set {
                if (_sort == value) return;
                _sort = value;
                NotifyOfPropertyChange(() => Sort);
            }
        }

        /// <summary>
        /// The display name is the text between the first '_' and the first '.'. For
        /// "scene_clip.mp4", startIndex is 5 and endIndex is 10, giving Substring(6, 4) = "clip".
        /// With no '_', startIndex is -1 and the name starts at index 0. fileName must contain a
        /// '.' after any first '_', or Substring throws.
        /// </summary>
        public static MegerVideoRack Of(string fullName, string fileName, string sceneName) {
            var startIndex = fileName.IndexOf('_');
            var endIndex = fileName.IndexOf('.');
            // Path separators become '/', CreateTime is the local time of the call, and Sort stays
            // 0.
            return new MegerVideoRack {
                FilePath = fullName.Replace("\\", "/"),
                SceneName = sceneName,
                IsChecked = false,
                CreateTime = DateTime.Now,
                DisplayName = fileName.Substring(startIndex + 1, endIndex - startIndex - 1)
            };
        }
    }
}
