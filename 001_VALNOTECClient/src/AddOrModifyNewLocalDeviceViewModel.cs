using Caliburn.Micro;
using VALNOTEC.Client.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Dialog model shared by add and edit; InitAdd or InitUpdate must be called before the view is
    /// shown.
    /// </summary>
    public class AddOrModifyNewLocalDeviceViewModel : Screen,IPerRequestModule
    {
        private readonly DataAccessor dataAccessor;
        private Client.Models.LocalDeviceInfo deviceInfo;
        private BindableCollection<LocalDeviceTypeCollection> deviceTypeCollections;
        private Action addOrUpdateSuccessCallBack;

        public AddOrModifyNewLocalDeviceViewModel(DataAccessor   dataAccessor)
        {
            this.DisplayName = "新增设备";
            // Runs before dataAccessor is assigned, so it must not use dataAccessor.
            this.InitDeviceTypeCollections();
            this.dataAccessor = dataAccessor;
        }

        public Client.Models.LocalDeviceInfo DeviceInfo
        {
            get { return deviceInfo; }
            set
            {
                if (Equals(deviceInfo, value)) { return; }
                deviceInfo = value;
                NotifyOfPropertyChange(nameof(DeviceInfo));
            }
        }
        public BindableCollection<LocalDeviceTypeCollection> DeviceTypeCollections
        {
            get { return deviceTypeCollections; }
            set
            {
                if (Equals(DeviceTypeCollections, value)) { return; }
                deviceTypeCollections = value;
                NotifyOfPropertyChange(nameof(DeviceTypeCollections));
            }
        }
        public Action AddOrUpdateSuccessCallBack
        {
            get { return addOrUpdateSuccessCallBack; }
            set
            {
                if (Equals(addOrUpdateSuccessCallBack, value)) { return; }
                addOrUpdateSuccessCallBack = value;
                NotifyOfPropertyChange(nameof(AddOrUpdateSuccessCallBack));
            }
        }

        private void InitDeviceTypeCollections()
        {
            // Every device type is offered (Playback is the same value as LOCAL) and Playback
            // starts checked, so SaveLocalDevice always finds a checked entry.
            this.DeviceTypeCollections = new BindableCollection<LocalDeviceTypeCollection>
            {
                new LocalDeviceTypeCollection{LocalDeviceType=LocalDeviceType.Playback,Content="回放",IsChecked=true},
                new LocalDeviceTypeCollection{LocalDeviceType=LocalDeviceType.DVR,Content="DVR"},
            };
        }


        public async Task SaveLocalDevice()
        {
            // One entry is always checked: InitAdd checks Playback, InitUpdate the device's own type.
            this.DeviceInfo.DeviceType = this.DeviceTypeCollections.FirstOrDefault(t => t.IsChecked).LocalDeviceType;
            dataAccessor.UserData.Put(this.DeviceInfo);
            // The callback runs after the device is stored, so a caller refreshing its list sees
            // the new entry.
            this.AddOrUpdateSuccessCallBack?.Invoke();
            this.DeviceInfo = null;
            await TryCloseAsync(true);
        }

        internal void InitUpdate(Action successCallBack, Client.Models.LocalDeviceInfo localDeviceInfo)
        {
            this.AddOrUpdateSuccessCallBack = successCallBack;
            this.DeviceInfo = localDeviceInfo;
            // Unchecks every type and then checks the one matching the device; every type is
            // offered, so an imported DVR device is found and saved as DVR.
            this.DeviceTypeCollections.ForEach(t => t.IsChecked = false).FirstOrDefault(t => t.LocalDeviceType == localDeviceInfo.DeviceType).IsChecked = true;
        }

        internal void InitAdd(Action successCallBack)
        {
            this.DeviceInfo =new Client.Models.LocalDeviceInfo();
            // An edit before may have left another type checked.
            this.InitDeviceTypeCollections();
            this.AddOrUpdateSuccessCallBack = successCallBack;
        }
    }
}
