using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VALNOTEC
{
  /// <summary>
  /// Command that can hold a sync action, an async task, or both. When both are set, the action
  /// runs first.
  /// </summary>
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

    public ObvodexCommand(Action excuteAction) => ExecuteAction = excuteAction;

    public ObvodexCommand(Action executeAction, Func<bool> canExecuteAction)
    {
      this.ExecuteAction = executeAction;
      CanExecuteAction = canExecuteAction;
    }

    public ObvodexCommand(Func<Task> excuteTask) => this.ExecuteTask = excuteTask;

    public ObvodexCommand(Func<Task> excuteTask, Func<bool> canExecuteAction)
    {
      this.ExecuteTask = excuteTask;
      CanExecuteAction = canExecuteAction;
    }

    /// <summary>
    /// Hooked to CommandManager, so WPF re-queries CanExecute on input and focus changes instead of
    /// on explicit raises.
    /// </summary>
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
        // Setters raise PropertyChanged only on a real change, and the same value is ignored.
        if (object.Equals((object) this._ExecuteAction, (object) value))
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
        if (object.Equals((object) this.ExecuteTask, (object) value))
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
        if (object.Equals((object) this.CanExecuteAction, (object) value))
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
        if (!(this._Text != value))
          return;
        this._Text = value;
        this.OnPropertyChanged("Text");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string name)
    {
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged((object) this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// 是否可执行？
    /// </summary>
    public virtual bool CanExecute(object parameter)
    {
      // With no predicate the command can always execute.
      return this.CanExecuteAction == null || this.CanExecuteAction();
    }

    /// <summary>
    /// 执行动作
    /// </summary>
    public virtual async void Execute(object parameter)
    {
      Action excuteAction = this.ExecuteAction;
      if (excuteAction != null)
        excuteAction();
      if (this.ExecuteTask == null)
        return;
      await this.ExecuteTask();
      // Re-query once the task ends, so buttons whose predicate depends on its outcome refresh
      // without user input.
      CommandManager.InvalidateRequerySuggested();
      Console.WriteLine("CommandManager.InvalidateRequerySuggested()");
    }
  }
}
