using System;
using System.Windows.Input;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF
{
    ///<summary>A command that calls the control's own methods. WPF asks it again whenever the
    ///         CommandManager suggests it, so bound buttons enable and disable themselves.</summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
