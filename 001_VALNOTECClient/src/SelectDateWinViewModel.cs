/*
 * Lets the user pick a time no later than now and hands it to the handlers of
 * SelectDateCallBackEvent. Submit awaits the callback, clears the handlers and then closes with a
 * true result; Cancel closes without calling them.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace VALNOTEC.Client
{
    public delegate Task SelectDateCallBackEventDelegate(DateTime? dateTime);//回调委托

    public class SelectDateWinViewModel : Conductor<IScreen>
    {
        private DateTime _selectedtime=DateTime.Now;

        public SelectDateWinViewModel()
        {
            DisplayName = "选择日期";
        }

        public event SelectDateCallBackEventDelegate SelectDateCallBackEvent;

        public DateTime SelectedTime
        {
            get => _selectedtime;
            set
            {
                if (DateTime.Equals(_selectedtime, value))
                    return;
                _selectedtime = value;
                // CanSubmit is raised with SelectedTime so the Submit guard is re-evaluated; it
                // compares against the clock each time it is read.
                this.OnPropertyChanged(nameof(CanSubmit));
                this.OnPropertyChanged(nameof(SelectedTime));

            }
        }
        
        public async Task Cancel() => await TryCloseAsync();

        public bool CanSubmit => SelectedTime <= DateTime.Now;

        public async Task Submit()
        {
            if (!CanSubmit)
                return;
            // With several handlers only the last one's task is awaited; with none, the call
            // completes at once.
            await (SelectDateCallBackEvent?.Invoke(SelectedTime) ?? Task.CompletedTask);//返回回调的值
            SelectDateCallBackEvent = null;//清空
            await TryCloseAsync(true);
        }

    }
}
