using System;
using System.Windows.Input;
using WelbeLio.App;
using WelbeLio.StateManager;

namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// A command that runs a delegate. With a LockType it runs only while no one else holds that
    /// process-wide lock (AppCore.StateManager), and holds it while it runs.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute)
            : base(p => execute())
        {
        }

        public DelegateCommand(Action execute, Func<object, bool> canExecute)
            : base(p => execute(), canExecute)
        {
        }

        public DelegateCommand(Action execute, LockType lockType)
            : base(p => execute(), lockType)
        {
        }
    }

    /// <summary>
    /// A command that runs a delegate with the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<object, bool> canExecute;
        private readonly LockType? lockType;

        public DelegateCommand(Action<T> execute)
            : this(execute, (Func<object, bool>)null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public DelegateCommand(Action<T> execute, LockType lockType)
            : this(execute, (Func<object, bool>)null)
        {
            this.lockType = lockType;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            if (this.lockType.HasValue && AppCore.StateManager.IsLocked(this.lockType.Value))
            {
                return false;
            }
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (!this.lockType.HasValue)
            {
                this.execute((T)parameter);
                return;
            }
            if (!AppCore.StateManager.RequestLock(this, this.lockType.Value))
            {
                return;
            }
            try
            {
                this.execute((T)parameter);
            }
            finally
            {
                AppCore.StateManager.ReleaseLock(this.lockType.Value);
            }
        }
    }
}
