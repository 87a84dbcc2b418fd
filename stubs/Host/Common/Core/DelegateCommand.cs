// Stand-in for the host's view-model command: an action and whether it can run, as a WPF command.
using System.Windows.Input;

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool canExecute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Execute() => execute();

        bool ICommand.CanExecute(object parameter) => CanExecute;

        void ICommand.Execute(object parameter) => Execute();
    }
}
