/*
 * Shows a browser of patient cases and case folders, read from the server when the user is logged
 * in and from local data otherwise, and lets the user create, rename, move, delete, share, search
 * and open them. Every listed node passes through one DynamicData SourceCache keyed by node Id,
 * which is bound to Items on the dispatcher once the view loads; loaders clear or edit that cache
 * and then add nodes. Navigates holds the breadcrumb of remote folders, and its last entry is the
 * folder that reloads, new cases and new folders act on. Local cases are read once through a lazy
 * task, and create and delete edit that shared list in place. Opening a case runs the SubmitTask
 * delegate set from outside and closes the screen when it returns true.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using DynamicData;
using DynamicData.Binding;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.ViewModels;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    public class MyPatientcasesViewModel : Screen, IPerRequestModule
    {
        /// <summary>
        /// Kept after construction so dialogs can be resolved later and the scope can be handed to
        /// NewCoursewareViewModel.
        /// </summary>
        private readonly ILifetimeScope lifetimeScope;
        static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IEventAggregator eventAggregator;
        private readonly HttpAccessor httpAccessor;
        private readonly WindowAccessor windowAccessor;
        private readonly DataAccessor dataAccessor;
        private readonly IMapper mapper;
        /// <summary>
        /// The composite returned by ConnectSearchAndItems; it is disposed and cleared on
        /// deactivation, which stops the search feed and the Items binding.
        /// </summary>
        private IDisposable viewSubscriptions;
        /// <summary>
        /// Found by name when the view loads and used only to scroll its ScrollViewer to the top
        /// after a reload or search; it stays null until then.
        /// </summary>
        private ListBox? _listBox;

        /// <summary>
        /// Base address for sharing; SharePatientcase appends the case Id as a patientcaseId query
        /// parameter.
        /// </summary>
        private readonly string share_base_address = Client.Properties.Settings.Default.ShareVALNOTEC_Address;

        /// <summary>
        /// Breadcrumb of remote folders. A root folder gets the fixed name 病例库 when it is added,
        /// and the last entry is the current folder.
        /// </summary>
        public BindableCollection<RemoteFolderDirNode> Navigates { get; } = new BindableCollection<RemoteFolderDirNode>();

        public MyPatientcasesViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
            this.eventAggregator = lifetimeScope.Resolve<IEventAggregator>();
            this.httpAccessor = lifetimeScope.Resolve<HttpAccessor>();
            this.windowAccessor = lifetimeScope.Resolve<WindowAccessor>();
            this.dataAccessor = lifetimeScope.Resolve<DataAccessor>();
            this.mapper = lifetimeScope.Resolve<IMapper>();
            // Task.Run moves the local read off the calling thread, and Lazy makes it run only on
            // the first access to Value; every later caller awaits the same task and gets the same
            // list.
            this.localPatientcases = new Lazy<Task<IList<PatientcaseTiny>>>(() => Task.Run(BuildLocalPatientcases));
        }

        /// <summary>
        /// Keyed by node Id, so AddOrUpdate replaces a node that has the same Id and Remove(item)
        /// drops the entry for that item's key.
        /// </summary>
        private SourceCache<CaseDirNode, Guid> nodesCache = new SourceCache<CaseDirNode, Guid>(tt => tt.Id);

        /// <summary>
        /// Filled only by the binding made in ConnectSearchAndItems, so it stays empty until the
        /// view has loaded.
        /// </summary>
        public ObservableCollectionExtended<CaseDirNode> Items { get; } = new ObservableCollectionExtended<CaseDirNode>();

        public PatientDirType[] PatientDirTypes { get; } = EnumExtension.ToArray<PatientDirType>();

        /// <summary>
        /// Supplied from outside; Submit awaits it to open the selected case, and a true result
        /// closes this screen.
        /// </summary>
        private Func<Task<bool>>? submitTask;
        public Func<Task<bool>>? SubmitTask
        {
            get => submitTask;
            set
            {
                if (Equals(SubmitTask, value))
                {
                    return;
                }

                submitTask = value;
                NotifyOfPropertyChange(() => SubmitTask);
            }
        }
        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        /// <summary>
        /// Changing the type raises CanSharePatientcase because sharing depends on it. It does not
        /// reload anything; PatientDirTypeChanged does that.
        /// </summary>
        private PatientDirType selectedPatientDirType;
        public PatientDirType SelectedPatientDirType
        {
            get => selectedPatientDirType;
            set
            {
                if (selectedPatientDirType == value)
                {
                    return;
                }

                selectedPatientDirType = value;
                NotifyOfPropertyChange(() => CanSharePatientcase);
                NotifyOfPropertyChange(() => SelectedPatientDirType);
            }
        }
        /// <summary>
        /// The setter raises every Can* guard that reads the selection, so Caliburn re-evaluates
        /// the bound actions whenever the selection changes.
        /// </summary>
        private CaseDirNode? selectedItem;
        public CaseDirNode? SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }

                selectedItem = value;
                NotifyOfPropertyChange(() => CanDeletePatientcase);
                NotifyOfPropertyChange(() => CanMovePatientcase);
                NotifyOfPropertyChange(() => CanSharePatientcase);
                NotifyOfPropertyChange(() => CanSubmit);
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        /// <summary>
        /// Works only while the 编辑中 type is selected. Local or cloud is decided from the login
        /// state when the command runs and is captured before the dialog opens, so the submit
        /// delegate keeps that choice.
        /// </summary>
        public async Task NewCase()
        {
            if (SelectedPatientDirType != PatientDirType.编辑中)
            {
                this.windowAccessor.Toast("只能在编辑中目录内新建病例。");
                return;
            }
            bool isLocal = !this.httpAccessor.IsLogin;
            var title = isLocal ? "新建本地病例" : "新建云端病例";
            var dialog = new NewCoursewareViewModel(this.lifetimeScope) { DisplayName = title };
            dialog.SubmitTask = async () =>
            {
                var pname = dialog.CoursewareName;
                if (isLocal)
                {
                    // A local case gets a fresh Guid. Its file is created, its metadata is stored,
                    // and it is appended to the shared lazy list so later loads include it without
                    // a new read; the cache is then cleared and refilled from that list.
                    var pid = Guid.NewGuid();
                    var node = this.dataAccessor.CreateEbsx(pid, pname);
                    var localMeta = new LocalMetaCacheInfo() { Id = pid, Name = pname, ValnotecPath = node.ValnotecFile, };
                    this.dataAccessor.UpsertEbsxLocalMeta(localMeta);
                    var list = await this.localPatientcases.Value;
                    list.Add(new PatientcaseTiny() { Id = pid, Name = pname });
                    this.nodesCache.Clear();
                    await this.LoadLocalAsync();
                }
                else
                {
                    // A cloud case is created in the current breadcrumb folder and that folder is
                    // reloaded. With an empty breadcrumb nothing is created, but the delegate
                    // still returns true.
                    var node = this.Navigates.LastOrDefault();
                    if (node != null)
                    {
                        await this.httpAccessor.InsertPatientcaseAsync(pname, node.Id);
                        await this.TryLoadNodesAsync(node.Id);
                    }
                }
                return true;
            };
            await this.windowAccessor.ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Ignored while IsBusy is set, so repeated double clicks do nothing while earlier work
        /// runs. A case is opened through Submit; a folder is loaded and appended to the
        /// breadcrumb.
        /// </summary>
        public async Task PatientcaseListBoxItemMouseDoubleClick()
        {
            if (SelectedItem is null)
                return;
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                if (SelectedItem.IsPatientcase)
                {
                    await Submit();
                }
                else
                {
                    await TryLoadNodesAsync(SelectedItem.Id, true);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Caliburn guard for the delete action; it is true only for the two patient case node
        /// types.
        /// </summary>
        public bool CanDeletePatientcase => SelectedItem is RemotePatientcaseNode || SelectedItem is LocalPatientcaseNode;
        /// <summary>
        /// Dispatches on the node's runtime type, and each branch asks for confirmation first.
        /// Remote nodes leave the cache only when the server's status equals SuccessCode, otherwise
        /// a toast shows the server message. Any exception is logged and shown as a toast, and
        /// IsBusy is reset in every case.
        /// </summary>
        public async Task DeletePatientcase(CaseDirNode item)
        {
            if (item == null)
                return;
            try
            {
                IsBusy = true;
                if (item is RemoteFolderDirNode rdir)
                {
                    if (await this.windowAccessor.ConfirmAsync(item.DisplayName, "删除目录"))
                    {
                        var response = await this.httpAccessor.DeletePatientcaseDirectory(rdir.Id);
                        if (response.StatusCode == ConstValue.SuccessCode)
                        {
                            this.nodesCache.Remove(item);
                        }
                        else
                        {
                            this.windowAccessor.Toast("目录" + item.DisplayName + "删除失败;" + response.StatusMessage);
                        }
                    }
                }
                else if (item is RemotePatientcaseNode rp)
                {
                    if (await this.windowAccessor.ConfirmAsync(rp.DisplayName + "\n此操作也会删除本地已存在的数据", "删除云端病例"))
                    {
                        var response = await this.httpAccessor.DeletePatientcaseAsync(rp.Id);
                        if (response.StatusCode == ConstValue.SuccessCode)
                        {
                            this.nodesCache.Remove(item);

                            // Published on the UI thread so other subscribers can drop their own
                            // data for the deleted case.
                            await this.eventAggregator.PublishOnUIThreadAsync(new DeletePatientcaseMsg(rp.Id, rp.DisplayName));
                        }
                        else
                        {
                            this.windowAccessor.Toast("云端病例" + item.DisplayName + "删除失败;" + response.StatusMessage);
                        }
                    }
                }
                else if (item is LocalPatientcaseNode lp)
                {
                    if (await this.windowAccessor.ConfirmAsync(lp.DisplayName + "\n此操作也会删除本地已存在的数据", "删除病例"))
                    {
                        // A local case is removed without any server call. The list entry and the
                        // shared local list entry are dropped here, and the deletion message is
                        // published for other listeners.
                        this.nodesCache.Remove(item);
                        var list = await this.localPatientcases.Value;
                        list.Remove(list.FirstOrDefault(dd => dd.Id == lp.Id));

                        await this.eventAggregator.PublishOnUIThreadAsync(new DeletePatientcaseMsg(lp.Id, lp.DisplayName));
                    }
                }
                else
                {
                    this.windowAccessor.Toast($"无法识别的类型：{item}");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.windowAccessor.Toast("删除失败，" + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Empty names are rejected before anything changes. A remote case is renamed on the server
        /// first, and the local data is renamed only after a successful response; a local case is
        /// renamed only locally. Either way the node's DisplayName is updated afterwards.
        /// </summary>
        [Bindable(true)]
        public async Task RenamePatientcase(CaseDirNode item)
        {
            if (item is null) return;
            var vm = new EntryViewModel() { Text = item.DisplayName, DisplayName = "重命名" };
            if (true == await this.windowAccessor.ShowDialogAsync(vm))
            {
                var newName = vm.Text;
                if (string.IsNullOrEmpty(newName))
                {
                    this.windowAccessor.Toast("名称不能为空");
                    return;
                }
                if (item.IsPatientcase)
                {
                    if (item is RemotePatientcaseNode)
                    {
                        var result = await this.httpAccessor.CaseRenameAsync(item.Id, newName);
                        if (result.StatusCode == ConstValue.SuccessCode)
                        {
                            dataAccessor.RenamePatientcase(item.Id, newName);
                        }
                        else
                        {
                            this.windowAccessor.Toast("重命名失败:" + result.StatusMessage);
                            return;
                        }
                    }
                    else if (item is LocalPatientcaseNode)
                    {
                        dataAccessor.RenamePatientcase(item.Id, newName);
                    }
                    item.DisplayName = newName;
                }
                else
                {
                    if (item is RemoteFolderDirNode rdir)
                    {
                        // The folder's data is copied and the copy is sent, so the node keeps its
                        // old name if the server refuses; the new name is applied only after
                        // success.
                        var clone_item = CloneHelper.DeepCopy(rdir.PatientDir);
                        if (clone_item is null)
                        {
                            this.windowAccessor.Toast("目录名称不能为空");
                            return;
                        }
                        clone_item.Name = vm.Text;
                        var result = await this.httpAccessor.UpdatePatientDirAsync(clone_item);
                        if (result.StatusCode == ConstValue.SuccessCode)
                        {
                            rdir.PatientDir.Name = clone_item.Name;
                            item.DisplayName = clone_item.Name;
                            // Emits a refresh for the cached items so bound views pick up the new
                            // folder name.
                            this.nodesCache.Refresh();
                        }
                        else
                        {
                            this.windowAccessor.Toast("目录更新失败:" + result.StatusMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only remote cases can be moved, because the move is done by the server.
        /// </summary>
        public bool CanMovePatientcase => SelectedItem is RemotePatientcaseNode;

        [Bindable(true)]
        public async Task MovePatientcase(RemotePatientcaseNode item)
        {
            if (item is null) return;
            // Maps the selected list type to the remote tree the target folder is picked from; any
            // other type throws ArgumentOutOfRangeException, which ends up on the returned task.
            var dirType = SelectedPatientDirType switch
            {
                PatientDirType.编辑中 => RemoteDirType.Default,
                PatientDirType.已完成 => RemoteDirType.Completed,
                _ => throw new ArgumentOutOfRangeException(nameof(SelectedPatientDirType)),
            };
            // Resolved from the scope, with DirType limiting the picker to the matching remote
            // tree.
            var locateDialog = this.lifetimeScope.Resolve<LocateCaseDirectoryViewModel>();
            locateDialog.DirType = dirType;
            if (true == await this.windowAccessor.ShowDialogAsync(locateDialog))
            {
                var node = locateDialog.CheckedItem;
                if (node is not null)
                {
                    var result = await this.httpAccessor.MovePatientDirAsync(item.Id, node.Id);
                    if (result.StatusCode == ConstValue.SuccessCode)
                    {
                        // The current folder is reloaded so the moved case no longer appears in
                        // it.
                        await this.ReloadNodesAsync();
                    }
                    else
                    {
                        this.windowAccessor.Toast("移动病例失败:" + result.StatusMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Sharing is offered only for a remote case while the 已完成 type is selected.
        /// </summary>
        public bool CanSharePatientcase
        {
            get => SelectedItem is RemotePatientcaseNode && SelectedPatientDirType == PatientDirType.已完成;
        }

        public void SharePatientcase(RemotePatientcaseNode item)
        {
            if (item is null) return;
            if (!this.CanSharePatientcase) return;
            // Opens the share address with the case Id appended, through the shell; the using
            // block disposes the returned Process handle straight away.
            using (Process.Start(new ProcessStartInfo(share_base_address + $"?patientcaseId={item.Id}") { UseShellExecute = true }))
            {
            }
        }

        /// <summary>
        /// Opening is possible only when a node is selected and it is a case, not a folder.
        /// </summary>
        public bool CanSubmit => SelectedItem != null && SelectedItem.IsPatientcase;
        public async Task Submit()
        {
            if (CanSubmit)
            {
                try
                {
                    // SubmitTask has to be set whenever CanSubmit can be true. A true result
                    // closes this screen with a true dialog result; an exception is logged and
                    // shown in an alert.
                    if (await this.SubmitTask!())
                        await this.TryCloseAsync(true);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "打开失败");
                    await this.windowAccessor.AlertAsync(ex.Message, "打开失败");
                }
            }
        }

        /// <summary>
        /// Trims the breadcrumb with RemoveTail for the clicked folder, then loads that folder
        /// without updateNavigates, so it is not appended a second time.
        /// </summary>
        public async Task NavigateItemClick(RemoteFolderDirNode? arg)
        {
            if (arg is null) return;
            this.Navigates.RemoveTail(arg);
            await this.TryLoadNodesAsync(arg.Id);
        }

        /// <summary>
        /// Rebuilds the list for the newly selected type from the root and scrolls the list back to
        /// the top.
        /// </summary>
        public async Task PatientDirTypeChanged()
        {
            await this.ReloadAllDataAsync();
            if (_listBox != null) WindowHelper.GetVisualChild<ScrollViewer>(_listBox)?.ScrollToTop();
        }

        /// <summary>
        /// Folders exist only on the server, so the command needs a login and creates the folder
        /// inside the current breadcrumb folder.
        /// </summary>
        public bool CanNewDir => this.httpAccessor.IsLogin;
        public async Task NewDir()
        {
            var node = this.Navigates.LastOrDefault();
            if (node != null)
            {
                var entry = new EntryViewModel() { DisplayName = "新建目录" };
                entry.SubmitContinue = async () =>
                {
                    await Task.CompletedTask;
                    // Checked before the dialog closes: an exact, case-sensitive match against the
                    // folders currently shown keeps the dialog open with a toast, and blank or
                    // whitespace text is refused.
                    if (this.Items.OfType<RemoteFolderDirNode>().Any(dd => dd.DisplayName == entry.Text))
                    {
                        this.windowAccessor.Toast("已包含名为 " + entry.Text + " 的目录");
                        return false;
                    }
                    return !string.IsNullOrWhiteSpace(entry.Text);
                };

                if (true == await this.windowAccessor.ShowDialogAsync(entry))
                {
                    var response = await this.httpAccessor.CreatePatientcaseDirectory(node.Id, entry.Text);
                    if (response.StatusCode == ConstValue.SuccessCode)
                    {
                        var dt = response.Data;
                        // The new folder is added to the cache from the response, without
                        // reloading the folder.
                        this.nodesCache.AddOrUpdate(new RemoteFolderDirNode(dt));
                    }
                    else
                    {
                        this.windowAccessor.Toast("新建目录失败: "+response.StatusMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the current breadcrumb folder; it does nothing when the breadcrumb is empty, as
        /// it is when no user is logged in.
        /// </summary>
        private async Task ReloadNodesAsync()
        {
            var node = this.Navigates.LastOrDefault();
            if (node != null)
            {
                await this.TryLoadNodesAsync(node.Id);
            }
        }
        /// <summary>
        /// Starts over from an empty breadcrumb. Logged in, the root is loaded and pushed as the
        /// first breadcrumb entry; otherwise only local cases are listed.
        /// </summary>
        private async Task ReloadAllDataAsync()
        {
            this.Navigates.Clear();
            {
                if (this.httpAccessor.IsLogin)
                {
                    await this.TryLoadNodesAsync(updateNavigates: true);
                }
                else
                {
                    this.nodesCache.Clear();
                    await this.LoadLocalAsync();
                }
            }
        }
        /// <summary>
        /// Clears the cache, then requests the folder for rdirId and the selected type; a folder
        /// without ParentDirectoryId is treated as the root. EnsureSuccessStatusCode turns a failed
        /// response into an exception, which is only logged, so the list stays empty. Subfolders
        /// are added first, then the cases. At the root of the 编辑中 type the local unsynchronized
        /// cases are added as well.
        /// </summary>
        private async Task TryLoadNodesAsync(Guid? rdirId = null, bool updateNavigates = false)
        {
            try
            {
                IsBusy = true;
                this.nodesCache.Clear();
                var allResponse = await this.httpAccessor.GetPatientcaseDirectoryAsync(this.SelectedPatientDirType, rdirId);
                allResponse.EnsureSuccessStatusCode();
                var rdir = allResponse.Data;
                var isRoot = rdir?.ParentDirectoryId == null;
                if (updateNavigates)
                {
                    if (isRoot)
                        rdir.Name = "病例库";
                    var n = new RemoteFolderDirNode(rdir);
                    this.Navigates.Add(n);
                }
                if (rdir.SubDirectorys.HaveItems())
                {
                    var subDirs = rdir.SubDirectorys.Select(dd => new RemoteFolderDirNode(dd));
                    this.nodesCache.AddOrUpdate(subDirs);
                }
                if (rdir.Patientcases.HaveItems())
                {
                    var synchronizedLocals = (await this.localPatientcases.Value)
                        .Where(dd => dd.IsSynchronized());
                    // A left outer join of remote cases with the synchronized local cases, done
                    // with GroupJoin and DefaultIfEmpty. Example: remote CaseIds A and B with only
                    // A held locally give A marked synchronized and B not. Two local entries with
                    // Id A would yield two nodes with the same Id, and the cache keeps one of
                    // them.
                    var patientcases = rdir.Patientcases
                        .GroupJoin(synchronizedLocals, dd => dd.CaseId, lo => lo.Id, (dd, temp) => new { dd, temp })
                        .SelectMany(c => c.temp.DefaultIfEmpty(), (c, tt) => new RemotePatientcaseNode(c.dd) { IsSynchronized = tt != null });
                    this.nodesCache.AddOrUpdate(patientcases);
                }
                if (isRoot)
                {
                    if (this.SelectedPatientDirType == PatientDirType.编辑中)
                    {
                        await this.LoadLocalAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Reads the local entries whose IsPacked is false and maps them with AutoMapper; the lazy
        /// field makes this run once per view model.
        /// </summary>
        private IList<PatientcaseTiny> BuildLocalPatientcases()
        {
            var ebsxs = this.dataAccessor.ListEbsx(dd => dd.IsPacked == false);
            return this.mapper.Map<IList<PatientcaseTiny>>(ebsxs);
        }
        /// <summary>
        /// Assigned only in the constructor and never rebuilt here; NewCase and DeletePatientcase
        /// add to and remove from this same list.
        /// </summary>
        private Lazy<Task<IList<PatientcaseTiny>>> localPatientcases;
        /// <summary>
        /// Runs only for the 编辑中 type and adds the local cases that are not synchronized as
        /// LocalPatientcaseNode items. It does not clear the cache, so callers either clear it
        /// first or add these after the remote nodes; errors are only logged.
        /// </summary>
        private async Task LoadLocalAsync()
        {
            if (this.SelectedPatientDirType != PatientDirType.编辑中)
                return;
            try
            {
                var patientcases = await this.localPatientcases.Value;
                var nodes = patientcases.Where(dd => !dd.IsSynchronized())
                    .Select(dd => new LocalPatientcaseNode(dd)).ToArray();
                this.nodesCache.AddOrUpdate(nodes);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                await Task.CompletedTask;
            }
        }
        /// <summary>
        /// Empty text reloads the current folder. Otherwise the server search results replace the
        /// whole list for the selected type; they are not matched against local cases. IsBusy is
        /// reset and the list is scrolled to the top afterwards.
        /// </summary>
        private async void FilterSearchAsync(string searchText)
        {
            try
            {
                IsBusy = true;
                if (string.IsNullOrEmpty(searchText))
                {
                    await this.ReloadNodesAsync();
                    return;
                }
                var response = await this.httpAccessor.SearchPatientcase(this.SelectedPatientDirType, searchText);
                if (response.StatusCode == ConstValue.SuccessCode)
                {
                    var patientcases = response.Data;
                    // Edit batches the clear and the add into one change set, so the bound list
                    // updates once rather than showing an empty list in between.
                    this.nodesCache.Edit(cache =>
                    {
                        cache.Clear();
                        var nodes = patientcases.Select(dd => new RemotePatientcaseNode(dd));
                        cache.AddOrUpdate(nodes);
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                IsBusy = false;
                if (_listBox != null) WindowHelper.GetVisualChild<ScrollViewer>(_listBox)?.ScrollToTop();
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// The search box's TextChanged events are mapped to the text and throttled to 500 ms, so
        /// typing "abc" quickly sends only "abc" once the input has been quiet. Throttle emits on a
        /// timer thread, so ObserveOn returns to the synchronization context captured here, the UI
        /// context when called from OnViewLoaded. The cache binding is marshalled to the dispatcher
        /// as well.
        /// </summary>
        private IDisposable ConnectSearchAndItems(object view)
        {
            var subscriptions = new System.Reactive.Disposables.CompositeDisposable();
            if (view is MyPatientcasesView v)
            {
                var searchSubscription = System.Reactive.Linq.Observable.FromEventPattern(v.SearchText, "TextChanged")
                    .Select(_ => v.SearchText.Text)
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .ObserveOn(SynchronizationContext.Current!)
                    .Subscribe(this.FilterSearchAsync);
                subscriptions.Add(searchSubscription);
            }

            var itemsSubscription = this.nodesCache.Connect()
                .ObserveOnDispatcher()
                .Bind(this.Items)
                .Subscribe();
            subscriptions.Add(itemsSubscription);

            return subscriptions;
        }

        /// <summary>
        /// Finds the list box, connects the subscriptions, then starts the first load without
        /// awaiting it: the remote root with a breadcrumb entry when logged in, otherwise only
        /// local cases.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            this._listBox = (view as MyPatientcasesView).FindName("ItemsListBox") as ListBox;
            this.viewSubscriptions = this.ConnectSearchAndItems(view);
            if (this.httpAccessor.IsLogin)
            {
                _ = this.TryLoadNodesAsync(updateNavigates: true);
            }
            else
            {
                _ = this.LoadLocalAsync();
            }
        }

        /// <summary>
        /// Disposing the subscriptions stops both the search feed and the binding of Items to the
        /// cache.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            this.viewSubscriptions?.Dispose();
            this.viewSubscriptions = null;
            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
