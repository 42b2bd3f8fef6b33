/*
 * Bindable tree node for a device list. Each node has an id, a label, check-box state, a grouping
 * flag, an optional list of child nodes and the device info it stands for. Setters skip equal
 * values and otherwise raise a change notification, so a bound tree view refreshes one property at
 * a time.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;

using VALNOTEC.Models;

namespace VALNOTEC.Client.Models {
    /// <summary>
    /// 设备的列表Model
    /// </summary>
    public class DeviceTreeListModel : PropertyChangedBase {
        /// <summary>
        /// Starts as a fresh Guid, so each node has a distinct id until one is assigned.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        /// <summary>
        /// 设备唯一标识
        /// </summary>
        public Guid Id {
            get => _id;
            set {
                if (_id == value) {
                    return;
                }
                _id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }
        /// <summary>
        /// 是否为可分组设备
        /// </summary>
        private bool isGrouping;

        public bool IsGrouping {
            get => isGrouping;
            set {
                if (isGrouping == value) return;
                isGrouping = value;
                NotifyOfPropertyChange(() => IsGrouping);
            }
        }

        private bool _isChecked;
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsChecked {
            get => _isChecked;
            set {
                if (_isChecked == value) return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Controls only whether the check box is shown; IsChecked keeps its value while the box is
        /// hidden.
        /// </summary>
        private bool _isShowChecked;
        /// <summary>
        /// 是否显示Checkbox
        /// </summary>
        public bool IsShowChecked {
            get => _isShowChecked;
            set {
                if (_isShowChecked == value) return;
                _isShowChecked = value;
                NotifyOfPropertyChange(() => IsShowChecked);
            }
        }
        private List<DeviceTreeListModel> _children;
        /// <summary>
        /// 子设备
        /// </summary>
        public List<DeviceTreeListModel> Children {
            get => _children;
            set {
                // Lists compare by reference. Adding to or removing from the current list raises
                // no notification, so a view sees child changes only when a new list is assigned.
                if (Equals(Children, value)) {
                    return;
                }
                _children = value;
                NotifyOfPropertyChange(() => Children);
            }
        }

        private string _displayName;
        /// <summary>
        /// 显示文本
        /// </summary>
        public string DisplayName {
            get => _displayName;
            set {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
        private ObvoDexSignalInfo _deviceModel;
        /// <summary>
        /// 具体设备的Model
        /// </summary>
        public ObvoDexSignalInfo DeviceModel {
            get => _deviceModel;
            set {
                // Equals(object, object) treats two nulls as equal and otherwise uses the device
                // info's own Equals.
                if (Equals(_deviceModel, value)) return;
                _deviceModel = value;
                NotifyOfPropertyChange(() => DeviceModel);
            }
        }

    }
}
