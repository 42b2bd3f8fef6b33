/*
 * Imports local device records from a text file into user data. The owner calls InitImport with a
 * refresh callback before showing the dialog, and the user picks a .txt file through
 * OpenConfigSignalPathDialog. Import then parses the file on a worker thread and stores the valid
 * rows with a single Post call. It shows a toast with the outcome and, on success, runs the
 * callback and closes. ProcessWaitMessage holds a busy message while parsing and is cleared
 * afterwards.
 */
using Autofac.Features.OwnedInstances;
using Caliburn.Micro;
using VALNOTEC.Client.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace VALNOTEC.Client
{
    public class ImportLocalDeviceViewModel : Screen, IPerRequestModule
    {
        private readonly DataAccessor dataAccessor;
        private readonly IEventAggregator eventAggregator;
        private string configSignalPath;
        private string processWaitMessage;
        /// <summary>
        /// Refresh action from InitImport; it runs once after a successful import and is then
        /// cleared, so each import needs a new InitImport call.
        /// </summary>
        private Action importResultCallBack;

        public string ConfigSignalPath
        {
            get { return configSignalPath; }
            set
            {
                if (string.Equals(configSignalPath, value, System.StringComparison.Ordinal))
                    return;
                configSignalPath = value;
                NotifyOfPropertyChange(() => ConfigSignalPath);
            }
        }

        public string ProcessWaitMessage
        {
            get { return processWaitMessage; }
            set
            {
                if (string.Equals(processWaitMessage, value, System.StringComparison.Ordinal))
                    return;
                processWaitMessage = value;
                NotifyOfPropertyChange(() => ProcessWaitMessage);
            }
        }
        public Action ImportResultCallBack
        {
            get { return importResultCallBack; }
            set
            {
                if (Equals(importResultCallBack, value))
                    return;
                importResultCallBack = value;
                NotifyOfPropertyChange(() => ImportResultCallBack);
            }
        }

        public ImportLocalDeviceViewModel(DataAccessor dataAccessor, IEventAggregator eventAggregator)
        {
            DisplayName = "导入本地配置文件";
            this.dataAccessor = dataAccessor;
            this.eventAggregator = eventAggregator;
        }

        public void OpenConfigSignalPathDialog()
        {
            // A WinForms dialog is used from WPF; the filter limits the list to .txt files, and
            // cancelling leaves ConfigSignalPath unchanged.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = "请选择本地配置文件";
            openFileDialog.Filter = "文本文件|*.txt";
            openFileDialog.FilterIndex = 1;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ConfigSignalPath = openFileDialog.FileName;
            }
        }

        internal void InitImport(Action getLoadSignalList)
        {
            ImportResultCallBack = getLoadSignalList;
        }

        public async Task Import()
        {
            // An empty path, or one to a missing file, skips parsing and only shows the warning
            // toast in the else branch.
            if (!string.IsNullOrEmpty(ConfigSignalPath) && File.Exists(ConfigSignalPath))
            {
                ProcessWaitMessage = "数据导入中...";
                // Reading and parsing run on the thread pool; the tuple carries a success flag and
                // the toast text back.
                var importResult = await Task.Run(() =>
                {
                    var signalArr = File.ReadAllLines(ConfigSignalPath);
                    if (signalArr.Length == 0)
                        return new System.Tuple<bool, string>(false, "文件没有内容");
                    StringBuilder tips = new StringBuilder();
                    List<LocalDeviceInfo> cachedList = new List<LocalDeviceInfo>();
                    for (int i = 0; i < signalArr.Length; i++)
                    {
                        // Index 0 is skipped, so the first line is treated as a header and never
                        // imported; a file holding only that line ends with nothing to import.
                        if (i > 0)
                        {
                            // Runs of whitespace collapse to one space before splitting, so tabs
                            // and double spaces between seven values still give seven fields, in
                            // the order type, name, address, port, channel, user name and
                            // password.
                            var content = Regex.Replace(signalArr[i].Trim(), "[\\s]+", " ");
                            var contentArr = content.Split(" ".ToCharArray());
                            // A line without seven fields, or whose port or channel is not a
                            // number, is a failed line.
                            if (contentArr.Length != 7 || !int.TryParse(contentArr[3], out var port) || !int.TryParse(contentArr[4], out var channel))
                            {
                                // Failures are collected with 1-based line numbers, e.g. the third
                                // line gives 3, but tips is never shown, so bad lines are silently
                                // dropped.
                                tips.Append(string.Format("{0}条数据导入失败", i + 1));
                                continue;
                            }
                            // Each row gets a new ObjectId, and its device type comes from
                            // GetEnumByDescription applied to the first field.
                            LocalDeviceInfo localDeviceInfo = new LocalDeviceInfo
                            {
                                Id = ObjectId.NewObjectId(),
                                DeviceType = EnumExtension.GetEnumByDescription<LocalDeviceType>(contentArr[0]),
                                DeviceName = contentArr[1],
                                IPAddress = contentArr[2],
                                DPort = port,
                                DCannel = channel,
                                DUserName = contentArr[5],
                                DPassword = contentArr[6],
                            };
                            cachedList.Add(localDeviceInfo);
                        }
                    }
                    // With no valid rows, e.g. when every data line has six fields, failure is
                    // reported and storage is left alone.
                    if (cachedList.Count == 0)
                        return new System.Tuple<bool, string>(false, "没有可导入的数据");
                    dataAccessor.UserData.Post(cachedList);
                    return new System.Tuple<bool, string>(true, "导入成功");
                });
                // The toast is published on the UI thread after the worker returns, for both
                // success and failure.
                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg(importResult.Item2));
                ProcessWaitMessage = "";
                // On failure the dialog stays open and keeps its path, so the user can pick
                // another file.
                if (importResult.Item1)
                {
                    ImportResultCallBack?.Invoke();
                    ImportResultCallBack = null;
                    ConfigSignalPath = "";
                    await base.TryCloseAsync();
                }
            }
            else
            {
                await eventAggregator.PublishOnUIThreadAsync(new ToastMsg("请检查文件地址是否合法"));
            }
        }
    }
}
