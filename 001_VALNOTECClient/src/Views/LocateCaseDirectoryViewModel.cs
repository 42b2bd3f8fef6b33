/*
 * Dialog view model that loads the remote directory tree for DirType each time it is shown. It
 * builds the tree into nested LocateNodeRack nodes under one expanded root and lets the user pick
 * a single node. The caller sets DirType before activation and reads CheckedItem after the dialog
 * closes. Submit closes with true and keeps the selection; Cancel clears the selection and closes
 * with false.
 */
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using VALNOTEC.Core.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// 选择服务端目录：按DirType取目录树，选中一个目录后确定
    /// </summary>
    public class LocateCaseDirectoryViewModel : Screen
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly HttpAccessor httpAccessor;

        public LocateCaseDirectoryViewModel(HttpAccessor httpAccessor)
        {
            this.httpAccessor = httpAccessor;
            DisplayName = "选择目录";
        }

        /// <summary>
        /// 目录树类型，打开前由调用方指定
        /// </summary>
        public RemoteDirType DirType { get; set; }

        private BindableCollection<LocateNodeRack> items = new BindableCollection<LocateNodeRack>();

        /// <summary>
        /// 目录树，只有一个根目录
        /// </summary>
        public BindableCollection<LocateNodeRack> Items
        {
            get => items;
            set
            {
                // Equals compares these collections by reference, so assigning the same collection
                // raises no notification.
                if (Equals(Items, value)) return;
                items = value;
                NotifyOfPropertyChange(nameof(Items));
            }
        }

        private LocateNodeRack checkedItem;

        /// <summary>
        /// 选中的目录
        /// </summary>
        public LocateNodeRack CheckedItem
        {
            get => checkedItem;
            set
            {
                if (Equals(CheckedItem, value)) return;
                checkedItem = value;
                // Caliburn treats CanSubmit as the guard for Submit, so this notification enables
                // or disables Submit whenever the selection changes.
                NotifyOfPropertyChange(nameof(CanSubmit));
                NotifyOfPropertyChange(nameof(CheckedItem));
            }
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Loading on every activation means a reopened dialog shows fresh data and drops the
            // previous selection.
            await LoadAsync();
        }

        /// <summary>
        /// 取目录树；失败时列表为空并提示
        /// </summary>
        public async Task LoadAsync()
        {
            // Cleared before the request, so a failed load leaves an empty tree rather than stale
            // nodes.
            Items.Clear();
            CheckedItem = null;
            var res = await httpAccessor.GetRemoteDirectoryAsync(DirType);
            // A missing root counts as failure even when the status code is success, because the
            // whole tree is built from the root.
            if (!res.IsSuccessCode || res.Data?.RootDirectory is null)
            {
                logger.Warn($"获取目录失败：{res.StatusMessage}");
                Toast("获取目录失败:" + res.StatusMessage);
                return;
            }
            // A null directory list gives a root with no children rather than an error.
            var dirs = res.Data.Directories ?? Array.Empty<RemoteDirNodeItem>();
            var root = res.Data.RootDirectory;
            LocateNodeRack Build(RemoteDirNodeItem dir)
            {
                // 目录按ParentDirectoryId连成树；没有父目录的算根目录下一级
                var children = dirs.Where(d => d.DirectoryId != root.DirectoryId
                    && (d.ParentDirectoryId ?? root.DirectoryId) == dir.DirectoryId);
                // Builds the tree recursively. For root R, a directory A with no parent and a
                // directory B whose parent is A give R → A → B. Entries with the root's id are
                // skipped, so the root never lists itself as a child.
                return new LocateNodeRack(dir) { Items = new BindableCollection<LocateNodeRack>(children.Select(Build)) };
            }
            var rootRack = Build(root);
            rootRack.IsExpanded = true;
            Items.Add(rootRack);
        }

        private static void Toast(string message) => MessageWindow.Show(message);

        /// <summary>
        /// 选中目录
        /// </summary>
        public void Check(LocateNodeRack node)
        {
            CheckedItem = node;
        }

        public bool CanSubmit => CheckedItem != null;

        public async Task Submit()
        {
            await TryCloseAsync(true);
        }

        public async Task Cancel()
        {
            // Cleared so that a caller reading CheckedItem after a cancel gets null.
            CheckedItem = null;
            await TryCloseAsync(false);
        }
    }
}
