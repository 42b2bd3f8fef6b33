/*
 * Manages the list of locally stored devices shown in a window. The list is reloaded from user
 * data on each activation and also through GetLoadSignalList. That method is handed as a callback
 * to the add/edit and import dialogs so they can refresh the list after saving. Deleting removes
 * the record from storage and from the bound collection directly, without a reload.
 */
using Autofac.Features.OwnedInstances;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using SunTaiLibrary;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;
using System.Dynamic;
using VALNOTEC.Widgets;

namespace VALNOTEC.Client
{
    public class LocalSignalManagerViewModel : Screen, IPerRequestModule
    {
        /// <summary>
        /// The same injected dialog instances serve every add, edit or import, so each Init call
        /// reconfigures them before they are shown.
        /// </summary>
        private AddOrModifyNewLocalDeviceViewModel addOrModifyNewLocalDeviceViewModel;
        private ImportLocalDeviceViewModel importLocalDeviceViewModel;
        private readonly IWindowManager windowManager;
        private readonly DataAccessor dataAccessor;
        private BindableCollection<LocalDeviceInfo> localDevices = new BindableCollection<LocalDeviceInfo>();
        public BindableCollection<LocalDeviceInfo> LocalDevices
        {
            get { return localDevices; }
            set
            {
                if (Equals(LocalDevices, value))
                    return;
                localDevices = value;
                NotifyOfPropertyChange(() => LocalDevices);
            }
        }

        public LocalSignalManagerViewModel(
            IWindowManager windowManager,
            DataAccessor dataAccessor,
            AddOrModifyNewLocalDeviceViewModel addOrModifyNewLocalDeviceViewModel,
            ImportLocalDeviceViewModel importLocalDeviceViewModel
            )
        {
            this.addOrModifyNewLocalDeviceViewModel = addOrModifyNewLocalDeviceViewModel;
            this.importLocalDeviceViewModel = importLocalDeviceViewModel;
            this.windowManager = windowManager;
            this.dataAccessor = dataAccessor;
            DisplayName = "本地设备列表";
        }

        private void GetLoadSignalList()
        {
            var localDeviceList = dataAccessor.UserData.Get<LocalDeviceInfo>();
            // The collection is replaced rather than refilled, so the setter raises a change
            // notification that rebinds the list.
            LocalDevices = new BindableCollection<LocalDeviceInfo>(localDeviceList);
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            GetLoadSignalList();
            return base.OnActivateAsync(cancellationToken);
        }

        public void AddNewLocalDevice()
        {
            addOrModifyNewLocalDeviceViewModel.InitAdd(GetLoadSignalList);
            windowManager.ShowDialogAsync(addOrModifyNewLocalDeviceViewModel);
        }
        public void EditLocalDeviceInfo(LocalDeviceInfo localDeviceInfo)
        {
            // InitUpdate receives the chosen record so the dialog edits it, and the callback
            // reloads the list afterwards.
            addOrModifyNewLocalDeviceViewModel.InitUpdate(GetLoadSignalList, localDeviceInfo);
            windowManager.ShowDialogAsync(addOrModifyNewLocalDeviceViewModel);
        }
        public void DeleteLocalDevice(LocalDeviceInfo localDeviceInfo)
        {
            dataAccessor.UserData.Delete(localDeviceInfo);
            // The record leaves storage first, then the bound item is removed so the grid updates
            // without a reload.
            LocalDevices.Remove(localDeviceInfo);
        }

        public void ImoprtLocalDevice()
        {
            importLocalDeviceViewModel.InitImport(GetLoadSignalList);
            windowManager.ShowDialogAsync(importLocalDeviceViewModel);
        }
    }
}
