/*
 * Implements ICommand for browsing forward: CanExecute always returns true and Execute takes no
 * action. RaiseExecuteChanged lets callers tell bound controls to query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace MiteVel.Common.Commands
{
    public class BrowseForwardCommand : ICommand
    {
        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
        }

        #endregion

        public void RaiseExecuteChanged()
        {
            // With no subscribers the event field is null, so invoking it without this check would
            // throw.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
