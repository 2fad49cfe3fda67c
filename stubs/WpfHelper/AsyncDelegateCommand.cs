// Stand-in: working replacement of the maker's MVVM helper library (WpfHelper), called members only.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace WpfHelper
{
    /// <summary>
    /// Command that runs an asynchronous delegate; it can always execute.
    /// </summary>
    public class AsyncDelegateCommand : ICommand
    {
        private readonly Func<object, Task> execute;

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Creates the command; every caller passes false or nothing as the second argument.
        /// </summary>
        public AsyncDelegateCommand(Func<object, Task> execute, bool unused = false)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Starts the delegate, as a bound control does.
        /// </summary>
        public async void Execute(object parameter)
        {
            await this.ExecuteAsync(parameter);
        }

        /// <summary>
        /// Runs the delegate and completes when it has.
        /// </summary>
        public Task ExecuteAsync(object parameter)
        {
            return this.execute(parameter);
        }
    }
}
