using System;
using System.Windows.Input;
using BelraRo.Interfaces;

namespace BelraRo.Base
{
    /// <summary>
    /// Refuses to run again while a run is in progress; derived commands clear isExecuting when done.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        protected readonly IBaseViewModel vmodel;
        protected readonly string _message;
        protected bool isExecuting;
        protected bool successCommand;

        public event EventHandler CanExecuteChanged;

        protected BaseCommand(IBaseViewModel vModel, string message)
        {
            vmodel = vModel;
            _message = message;
        }

        public bool CanExecute(object parameter) => !isExecuting;

        public virtual void Execute(object parameter)
        {
            isExecuting = true;
        }
    }
}
