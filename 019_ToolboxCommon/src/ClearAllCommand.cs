/*
 * A single shared ICommand that empties whatever TextBox is passed as its command parameter; it
 * always reports executable.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolboxCommon
{
    public class ClearAllCommand : ICommand
    {
        public static ClearAllCommand Instance { get; } = new ClearAllCommand();

        #region ICommand Members
        
        public event EventHandler CanExecuteChanged
        {
            // Handlers are dropped because CanExecute never changes, so the event is never raised.
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A null or non-TextBox parameter yields null here, making Execute do nothing.
            TextBox textBoxParam = parameter as TextBox;
            textBoxParam?.Clear();
        }

        #endregion
    }
}
