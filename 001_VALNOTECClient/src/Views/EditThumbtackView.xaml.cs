/*
 * A WPF window and its Caliburn.Micro view model for entering a thumbtack description and time.
 * The view model holds Time and Message. BtnOk checks that Message is not empty, then runs the
 * caller-supplied SubmitTask and closes the window with true only when that task reports success.
 * BtnCancel clears Message and closes with null. ChangeTime opens a date dialog seeded with the
 * current Time and copies any chosen value back into Time.
 */
using Caliburn.Micro;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// EditThumbtackView.xaml 的交互逻辑
    /// </summary>
    public partial class EditThumbtackView : Window
    {
        public EditThumbtackView()
        {
            InitializeComponent();
        }
    }

    public class EditThumbtackViewModel : Screen
    {
        private readonly WindowAccessor windowAccessor;

        public EditThumbtackViewModel(WindowAccessor windowAccessor)
        {
            DisplayName = "添加图钉";
            this.windowAccessor = windowAccessor;
        }

        #region 属性
        /// <summary>
        /// The default task resolves to true, so if the caller never assigns one, BtnOk closes the
        /// window as soon as Message is non-empty.
        /// </summary>
        private Func<Task<bool>> _submitTask = () => Task.FromResult(true);
        /// <summary>
        /// 提交任务
        /// </summary>
        public Func<Task<bool>> SubmitTask
        {
            get
            {
                return _submitTask;
            }

            set
            {
                // Delegate equality compares target and method, so assigning the same delegate
                // again raises no change notification.
                if (Equals(SubmitTask, value))
                {
                    return;
                }

                _submitTask = value;
                this.OnPropertyChanged(nameof(SubmitTask));
            }
        }
        /// <summary>
        /// 图钉立足时间
        /// </summary>
        private DateTime time;

        public DateTime Time
        {
            get
            {
                return time;
            }

            set
            {
                if (DateTime.Equals(time, value))
                {
                    return;
                }

                time = value;
                this.OnPropertyChanged(nameof(Time));
            }
        }
        /// <summary>
        /// 图钉描述
        /// </summary>
        private string message;

        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                {
                    return;
                }

                message = value;
                this.OnPropertyChanged(nameof(Message));
            }
        }
        #endregion

        /// <summary>
        /// 确定
        /// </summary>
        public async Task BtnOk()
        {
            // A null or empty description shows a toast and keeps the window open, and SubmitTask
            // is never invoked.
            if (string.IsNullOrEmpty(this.Message))
            {
                windowAccessor.Toast("图钉描述不能为空");
                return;
            }
            // A false result leaves the window open with its inputs intact, so the user can
            // correct them and press OK again.
            if (await SubmitTask() == true)
            {
                await this.TryCloseAsync(true);
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        public async Task BtnCancel()
        {
            // Message is cleared before closing, so anything reading it after a cancel sees an
            // empty string.
            this.Message = "";
            await this.TryCloseAsync(null);
        }

        [System.ComponentModel.Bindable(true)]
        public async Task ChangeTime()
        {
            var windowModel = new SelectDateWinViewModel
            {
                SelectedTime = Time
            };
            // A null selection leaves Time unchanged; only a value from the dialog overwrites it.
            windowModel.SelectDateCallBackEvent += async selectedTime =>
            {
                await Task.CompletedTask;
                if (selectedTime.HasValue)
                {
                    Time = selectedTime.Value;
                }
            };
            await windowAccessor.ShowDialogAsync(windowModel);
        }
    }
}
