/*
 * Lets the user pick playback or transfer signals from a grouped, searchable list and passes the
 * checked ones to a callback set by the caller. When the view loads, the server's signal list is
 * fetched if the user is logged in. Local devices, mapped through AutoMapper, are added to it, and
 * the result is grouped by room into tree nodes and pushed into a DynamicData cache. That cache
 * feeds the bound Signals collection on the dispatcher, through a throttled text filter.
 * Deactivation disposes that pipeline and keeps the search text in a static field, which the next
 * activation restores.
 */
using AutoMapper;
using DynamicData;
using DynamicData.Binding;
using VALNOTEC.Client.Models;
using VALNOTEC.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Windows.Controls;
using VALNOTEC.Client.Views;
using System.Windows;

namespace VALNOTEC.Client
{
    public class SignalListViewModel : Screen
    {
        private readonly HttpAccessor httpAccessor;
        private readonly IWindowManager windowManager;
        private readonly DataAccessor dataAccessor;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Keeps Signals in sync with the cache. It is created once in the constructor and disposed
        /// on deactivation.
        /// </summary>
        private readonly IDisposable signalsConnector;
        private IMapper mapper;
        /// <summary>
        /// Set by the opener. Submit closes the screen only when this returns true.
        /// </summary>
        private Func<IEnumerable<ObvoDexSignalInfo>, Task<bool>> selectSignalCallBackEvent;
        private bool isBusy;
        private string processMessage;
        private SelectDateWinViewModel selectDateWinViewModel;
        private bool isPlayBack;
        private string searchText;

        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by each node's Id, so AddOrUpdate replaces an entry whose Id is already present
        /// instead of adding a second one.
        /// </summary>
        private readonly SourceCache<DeviceTreeListModel, Guid> signalsCache = new(tt => tt.Id);

        /// <summary>
        /// Bound to the view and filled only by the pipeline built in ConnectSignalCollection, on
        /// the dispatcher thread.
        /// </summary>
        public ObservableCollectionExtended<DeviceTreeListModel> Signals { get; } = new();
        public SignalListViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, DataAccessor dataAccessor, HttpAccessor httpAccessor, SelectDateWinViewModel selectDateWinViewModel)
        {
            this.eventAggregator = eventAggregator;
            this.httpAccessor = httpAccessor;
            this.SelectDateWinViewModel = selectDateWinViewModel;
            this.windowManager = windowManager;
            this.dataAccessor = dataAccessor;
            // The mapper must exist before any load, because GetLocalDeviceList uses it.
            CreateMapper();
            signalsConnector = ConnectSignalCollection();
        }
        public override string DisplayName => "回放信号列表";
        /// <summary>
        /// Static, so the last non-empty search is shared across instances of this view model.
        /// </summary>
        private static string Saved_SearchString = null;


        public Func<IEnumerable<ObvoDexSignalInfo>, Task<bool>> SelectSignalCallBackEvent
        {
            get => selectSignalCallBackEvent; set
            {
                if (Equals(SelectSignalCallBackEvent, value)) return;
                selectSignalCallBackEvent = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsBusy
        {
            get => isBusy; set
            {
                if (isBusy == value) return;
                isBusy = value;
                NotifyOfPropertyChange();
            }
        }

        public string ProcessMessage
        {
            get => processMessage; set
            {
                if (string.Equals(processMessage, value, StringComparison.Ordinal)) return;
                processMessage = value;
                NotifyOfPropertyChange();
            }
        }

        public SelectDateWinViewModel SelectDateWinViewModel
        {
            get => selectDateWinViewModel; set
            {
                if (Equals(selectDateWinViewModel, value)) return;
                selectDateWinViewModel = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Chooses both the server query and the local device type shown, so it must be set before
        /// the view loads.
        /// </summary>
        public bool IsPlayBack
        {
            get => isPlayBack; internal set
            {
                if (isPlayBack == value) return;
                isPlayBack = value;
                NotifyOfPropertyChange();
            }
        }

        public string SearchText
        {
            get => searchText; set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal)) return;
                searchText = value;
                NotifyOfPropertyChange();
            }
        }

        private void CreateMapper()
        {
            // Only the local-device profile is registered, so this mapper handles the
            // LocalDeviceInfo to ObvoDexSignalInfo map.
            var configuration = new MapperConfiguration(cfg => cfg.AddProfile(new LocalDeviceAutoMapObvodexSignalProfile()));
            mapper = configuration.CreateMapper();
        }

        private IDisposable ConnectSignalCollection()
        {
            // A null or empty search keeps every node; otherwise a node stays if its DisplayName
            // contains the text, ignoring case. Cache entries are the group nodes, so the text is
            // matched against group names and children are not filtered.
            static Func<DeviceTreeListModel, bool> SignalFilter(string searchText)
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    return t => true;
                }

                return t => t.DisplayName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            // WhenValueChanged emits the current value and then each change. Throttle waits for
            // 300 ms without typing before a new filter is built.
            var filter = this.WhenValueChanged(t => t.SearchText)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Select(SignalFilter);

            // ObserveOnDispatcher moves cache changes onto the UI thread before Bind updates the
            // view-bound collection.
            return signalsCache.Connect()
                .Filter(filter)
                .ObserveOnDispatcher()
                .Bind(Signals)
                .Subscribe();
        }

        /// <summary>
        /// 获取信号列表，可能是回放的，也可能是传输的
        /// </summary>
        /// <returns></returns>
        private async Task GetSignalList()
        {
            try
            {
                // IsBusy is cleared in finally, so it resets even when loading throws.
                IsBusy = true;
                SetProcessMessage("信号加载中...");
                List<ObvoDexSignalInfo> signalList = new();
                if (httpAccessor.IsLogin)
                {
                    try
                    {
                        // Asks the server for the current user's signals, either playback or
                        // transfer depending on IsPlayBack.
                        var result = await httpAccessor.GetSignalListAsync(httpAccessor.UserInfo.Mobile, IsPlayBack);
                        // Only this status code counts as success; any other code leaves the
                        // server list empty and shows the server's message.
                        if (result.StatusCode == ConstValue.SuccessCode)
                        {
                            signalList.AddRange(result.Data);
                        }
                        else
                        {
                            await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("获取信号列表失败:" + result.StatusMessage));
                        }
                        SetProcessMessage("");
                    }
                    catch (Exception e)
                    {
                        // A failed request is logged and its message shown, but loading goes on
                        // with local devices only.
                        logger.Error(e);
                        SetProcessMessage(e.Message);
                    }
                }
                else
                {
                    //如果用户未登录则显示本地信号列表
                    await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("您还未登录用户，仅加载设置的本地信号。"));
                }
                // Local devices are appended after any server signals, whether the user is logged
                // in or not.
                signalList = signalList.Concat(GetLocalDeviceList()).ToList();
                SetDeviceTreeList(signalList);
                SetProcessMessage("");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private List<ObvoDexSignalInfo> GetLocalDeviceList()
        {
            //回放和传输时按设备类型筛选本地设备
            var localDevices = dataAccessor.UserData.Get<LocalDeviceInfo>();
            if (IsPlayBack)
            {
                // Playback shows only LOCAL devices; transfer shows only DVR devices.
                localDevices = localDevices.Where(t => t.DeviceType == LocalDeviceType.LOCAL).ToList();
            }
            else
            {
                localDevices = localDevices.Where(t => t.DeviceType == LocalDeviceType.DVR).ToList();
            }
            // Falls back to an empty list if mapping yields null.
            return mapper.Map<List<ObvoDexSignalInfo>>(localDevices) ?? new List<ObvoDexSignalInfo>();
        }
        private void SetDeviceTreeList(List<ObvoDexSignalInfo> loadResult)
        {
            if (loadResult == null) return;
            // Groups by room name, with null treated as an empty key. For example, two signals in
            // room A and one with no room give two group nodes: "A" with two children and "" with
            // one. Leaf nodes have null Children.
            var treeList = loadResult.GroupBy(t => t.CatheterRoomName??"")
                .ToDictionary(f => f.Key, f => f.ToList())
                .Select(tt => new DeviceTreeListModel()
                {
                    IsGrouping = true,
                    DisplayName = tt.Key,
                    Children = new(tt.Value.Select(dd => new DeviceTreeListModel()
                    {
                        IsGrouping = false,
                        DeviceModel = dd,
                        IsChecked = false,
                        IsShowChecked = false,
                        DisplayName = dd.DeviceName,
                        Children = null
                    }))
                });
            // Adds or updates nodes but never removes existing cache entries.
            signalsCache.AddOrUpdate(treeList);
        }
        public void SetProcessMessage(string text)
        {
            // Sets the property on the UI thread, so code running after an await on another thread
            // can call this.
            OnUIThread(() => ProcessMessage = text);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Not awaited: loading runs on its own, and its exceptions are caught inside
            // GetSignalList.
            GetSignalList();
        }

        public async Task Submit()
        {
            // Collects the checked leaf devices of every group currently shown. Nodes with null
            // Children are skipped before SelectMany.
            var signals = Signals.Where(dd => dd.Children != null).SelectMany(dd => dd.Children).Where(dd => dd.IsChecked).Select(dd => dd.DeviceModel).ToArray();
            // With nothing checked, Submit does nothing.
            if (signals.IsEmpty()) return;
            // Closes only if a callback is set and it reports success; otherwise the screen stays
            // open.
            if (SelectSignalCallBackEvent != null && await SelectSignalCallBackEvent.Invoke(signals))
            {
                await TryCloseAsync(true);
            }
        }

        public void ShowSelectWinEvent()
        {
        }

        private Task SelectDateWinViewModel_SelectDateCallBackEvent(DateTime? dateTime)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 当前VIM被激活时
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Restores the search saved by an earlier deactivation, which also re-triggers the
            // throttled filter.
            if (!string.IsNullOrEmpty(Saved_SearchString))
            {
                SearchText = Saved_SearchString;
            }
            return base.OnActivateAsync(cancellationToken);
        }
        /// <summary>
        /// 当前VIM被停用时
        /// </summary>
        /// <param name="close"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Stops the cache-to-Signals pipeline.
            signalsConnector?.Dispose();
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Only a non-empty search is saved, so clearing the box leaves the earlier saved
                // search in place.
                Saved_SearchString = SearchText;
            }
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
