/*
 * A bindable, orderable command entry with a title, a tooltip, enabled and visible state, and
 * events before and after it executes.
 */
using System;
using System.ComponentModel;

namespace Connecter.ViewModels
{
    public interface ICommandViewModel : INotifyPropertyChanged, IOrderable
    {
        string Title { get; }
        string Tooltip { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }

        event EventHandler ExecutingCommand;
        event EventHandler CommandExecuted;
    }
}
