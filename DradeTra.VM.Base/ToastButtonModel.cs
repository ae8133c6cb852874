using System;
using System.Windows.Input;
using DradeTra.Model.Core;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// A bindable toast button: its title and the command that runs its action.
    /// </summary>
    public class ToastButtonModel
    {
        public ToastButtonModel(string title, Action action)
        {
            Title = title;
            Command = new RelayCommand(_ => action());
        }

        public string Title { get; }

        public ICommand Command { get; }
    }
}
