// Stand-in for the host's view-model command: an action and whether it can run.
namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public bool CanExecute { get; set; }

        public void Execute() => execute();
    }
}
