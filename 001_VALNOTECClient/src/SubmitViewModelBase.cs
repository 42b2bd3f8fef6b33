/*
 * Provides a base class for submit-and-close dialogs. Submit first runs ValidateSubmit, then
 * SubmitTask if one is set. The screen closes with result true only when that task returns true.
 * When no task is set, it closes immediately. A false result keeps the dialog open.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VALNOTEC.Client
{
    public class SubmitViewModelBase : Screen
    {
        Func<Task<bool>> submitTask;

        /// <summary>
        /// 提交任务
        /// </summary>
        public Func<Task<bool>> SubmitTask
        {
            get => submitTask;
            set
            {
                if(Equals(SubmitTask, value))
                    return;
                submitTask = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// This hook returns nothing, so an override can only stop submission by throwing.
        /// </summary>
        protected virtual void ValidateSubmit()
        {
        }

        /// <summary>
        /// The base class always allows submitting; derived classes may override this.
        /// </summary>
        public virtual bool CanSubmit => true;

        [Bindable(true)]
        public virtual async Task Submit()
        {
            ValidateSubmit();

            if(SubmitTask != null)
            {
                if(await SubmitTask())
                {
                    await TryCloseAsync(true);
                }
            }
            else
            {
                await TryCloseAsync(true);
            }
        }
    }
}
