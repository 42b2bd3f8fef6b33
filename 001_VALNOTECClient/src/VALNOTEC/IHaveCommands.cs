/*
 * Defines button and repeat-button command kinds, and a contract exposing a collection of WPF
 * commands.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace VALNOTEC
{
    public enum CommandType
    {
        ButtonCommand,
        RepeatButtonCommand,
    }
    public interface IHaveCommands
    {
        ICollection<ICommand> Commands { get; }
    }
}
