/*
 * Runs an async delegate as a command, guarded by CanExecute, and records success in fields
 * inherited from the base command. Exceptions go to the view model's error reporting or, if there
 * is no view model, to the insights and dialogs services resolved from the app container. The
 * finally block clears isExecuting on every path, including the early CanExecute return.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Base;
using BelraRo.Interfaces;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    public class RelayCommandAsync : BaseCommand
    {
        private Func<Task> executeActionAsync;
        public RelayCommandAsync(Func<Task> action, IBaseViewModel vModel, string message = null) : base(vModel, message)
        {
            this.executeActionAsync = action;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so every failure must be handled
        /// inside this method.
        /// </summary>
        public async override void Execute(object parameter)
        {
            try
            {
                if (!this.CanExecute(parameter))
                    return;

                base.Execute(parameter);

                if (this.executeActionAsync != null)
                    await this.executeActionAsync();

                this.successCommand = true;
            }
            catch (Exception ex)
            {
                if (this.vmodel != null)
                {
                    this.vmodel.ReportError(ex, this._message, true, nameof(this.Execute));
                }
                else
                {
                    // This cast assumes the current application is App and that its container can
                    // resolve both services.
                    App baseApp = Application.Current as App;
                    var insightsService = baseApp.Container.Resolve<IInsightsService>();
                    var dialogService = baseApp.Container.Resolve<IDialogsService>();

                    insightsService.ReportException(ex, null);
                    dialogService.Alert(ex.Message, null, null);
                }
                this.successCommand = false;
            }
            finally
            {
                this.isExecuting = false;
            }
        }
    }
}
