/*
 * Extends ObvodexCommand with three bindable properties, IsDisplay, PathData and Content, each
 * raising OnPropertyChanged only when its value changes. When a CanDisplayAction is supplied,
 * every CanExecute call re-evaluates it and stores the result in IsDisplay. Only then does it
 * return the base class's answer, so visibility is refreshed whenever executability is queried.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace VALNOTEC.Client
{
    public class MaterialCommand : ObvodexCommand
    {
        private Geometry _PathData;
        private object _Content;
        /// <summary>
        /// IsDisplay starts true and stays true for commands built without a CanDisplayAction.
        /// </summary>
        private bool _IsDisplay=true;

        public MaterialCommand(Action excuteAction) : base(excuteAction)
        {
        }
        public MaterialCommand(Action executeAction, Func<bool> canExecuteAction) : base(executeAction, canExecuteAction)
        {
        }
        public MaterialCommand(Action executeAction, Func<bool> canExecuteAction, Func<bool> canDisplayAction) : base(executeAction, canExecuteAction)
        {
            CanDisplayAction = canDisplayAction;
        }
        public MaterialCommand(Func<Task> excuteTask) : base(excuteTask) { }
        public MaterialCommand(Func<Task> excuteTask, Func<bool> canExecuteAction) : base(excuteTask, canExecuteAction) { }
        public MaterialCommand(Func<Task> excuteTask, Func<bool> canExecuteAction, Func<bool> canDisplayAction) : base(excuteTask, canExecuteAction)
        {
            CanDisplayAction = canDisplayAction;
        }

        public Func<bool> CanDisplayAction { get; }

        /// <summary>
        /// 按钮显示状态
        /// </summary>
        public bool IsDisplay
        {
            get => _IsDisplay;
            // Private setter: only CanExecute changes the value.
            private set
            {
                if (_IsDisplay != value)
                {
                    _IsDisplay = value;
                    OnPropertyChanged(nameof(IsDisplay));
                }
            }
        }

        public Geometry PathData
        {
            get => _PathData;
            set
            {
                // Compared by reference, so assigning the same Geometry instance again raises no
                // notification.
                if (_PathData != value)
                {
                    _PathData = value;
                    OnPropertyChanged(nameof(PathData));
                }
            }
        }
        public object Content
        {
            get => _Content;
            set
            {
                if (_Content != value)
                {
                    _Content = value;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            if (CanDisplayAction != null)
            {
                // Runs before the base check, so IsDisplay is updated even when the base reports
                // the command cannot execute.
                IsDisplay = CanDisplayAction();
            }

            return base.CanExecute(parameter);
        }
    }
}
