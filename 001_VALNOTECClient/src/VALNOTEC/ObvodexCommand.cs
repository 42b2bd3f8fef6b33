/*
 * WPF command that runs a synchronous action, an asynchronous task, or both, gated by an optional
 * predicate. Each property raises PropertyChanged only when its value changes, so bindings to Text
 * or CommandType update. CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so
 * WPF's command manager decides when the enabled state is re-queried; this class never raises the
 * event itself.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VALNOTEC
{
  public class ObvodexCommand : ICommand, INotifyPropertyChanged
  {
    private CommandType _CommandType;
    private Action _ExecuteAction;
    private Func<Task> _ExecuteTask;
    private Func<bool> _CanExecuteAction;
    private string _Text;

    public ObvodexCommand()
    {
    }

    public ObvodexCommand(Action executeAction) => ExecuteAction = executeAction;

    public ObvodexCommand(Action executeAction, Func<bool> canExecuteAction)
    {
      this.ExecuteAction = executeAction;
      CanExecuteAction = canExecuteAction;
    }

    public ObvodexCommand(Func<Task> executeTask) => this.ExecuteTask = executeTask;

    public ObvodexCommand(Func<Task> executeTask, Func<bool> canExecuteAction)
    {
      this.ExecuteTask = executeTask;
      CanExecuteAction = canExecuteAction;
    }

    public event EventHandler CanExecuteChanged
    {
      add => CommandManager.RequerySuggested += value;
      remove => CommandManager.RequerySuggested -= value;
    }

    public CommandType CommandType
    {
      get => this._CommandType;
      set
      {
        if (this._CommandType == value)
          return;
        this._CommandType = value;
        this.OnPropertyChanged("CommandType");
      }
    }

    public Action ExecuteAction
    {
      get => this._ExecuteAction;
      set
      {
        // Delegate equality compares target and method, so assigning an equivalent delegate raises
        // no notification.
        if (object.Equals(this._ExecuteAction, value))
          return;
        this._ExecuteAction = value;
        this.OnPropertyChanged("ExecuteAction");
      }
    }

    public Func<Task> ExecuteTask
    {
      get => this._ExecuteTask;
      set
      {
        if (object.Equals(this.ExecuteTask, value))
          return;
        this._ExecuteTask = value;
        this.OnPropertyChanged("ExecuteTask");
      }
    }

    public Func<bool> CanExecuteAction
    {
      get => this._CanExecuteAction;
      set
      {
        if (object.Equals(this.CanExecuteAction, value))
          return;
        this._CanExecuteAction = value;
        this.OnPropertyChanged("CanExecuteAction");
      }
    }

    public string Text
    {
      get => this._Text;
      set
      {
        if (this._Text == value)
          return;
        this._Text = value;
        this.OnPropertyChanged("Text");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string name)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// 是否可执行？
    /// </summary>
    public virtual bool CanExecute(object parameter)
    {
      // With no predicate the command is always enabled; otherwise the predicate's current result
      // decides.
      return this.CanExecuteAction == null || this.CanExecuteAction();
    }

    /// <summary>
    /// 执行动作
    /// </summary>
    public virtual async void Execute(object parameter)
    {
      // When both are set, the action runs first and synchronously, and then the task is awaited.
      // The parameter is ignored.
      this.ExecuteAction?.Invoke();
      if (this.ExecuteTask == null)
        return;
      await this.ExecuteTask();
      // After the task completes, asks WPF to re-evaluate CanExecute for all commands, since the
      // task may change state the predicate reads. Only the task path does this.
      CommandManager.InvalidateRequerySuggested();
      Console.WriteLine("CommandManager.InvalidateRequerySuggested()");
    }
  }
}
