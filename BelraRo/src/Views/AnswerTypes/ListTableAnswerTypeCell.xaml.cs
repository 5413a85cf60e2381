/*
 * A list cell for a FormSubmissionQuestion whose answer is picked from a list table. Tapping opens
 * ListTableSelectionViewModel through the app container's navigation service, and a Saved result
 * replaces Question. Binding changes keep Question in step and set IsClear. Each step writes only
 * the exception message to DebugLog, so failures never reach the caller.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.ViewModels;

using Autofac;
using BelraRo.Core;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListTableAnswerTypeCell : CustomViewCell
    {
		public ListTableAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
            }
			catch(Exception ex)
			{
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Being async void, this handler must catch everything itself, or errors would go
        /// unobserved.
        /// </summary>
        private async void SelectFormTableList(object sender, EventArgs e)
        {
            try
            {
                if (BindingContext is FormSubmissionQuestion question)
                {
                    // The question currently bound is taken just before navigating, so the editor
                    // gets what the cell shows.
                    Question = question;

                    await NavigateToListTableSelectionViewModel();
                }
            }
			catch(Exception ex)
			{
                DebugLog.WriteLine(ex.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // When the new context is not a question, Question keeps its old value, and that
                // old question is still marked IsClear.
                if (this.BindingContext is FormSubmissionQuestion question)
                {
                    Question = question;
                }

                if (Question != null)
                {
                    Question.IsClear = true;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        private async Task NavigateToListTableSelectionViewModel()
        {
            try
            {
                // If the app is not an IApp, this is null and the tap does nothing.
                var navigationService = (Application.Current as IApp)?.Container.Resolve<INavigationService>();

                if (navigationService is null)
                {
                    return;
                }

                var result = await navigationService.NavigateToAddEditModel<ListTableSelectionViewModel, FormSubmissionQuestion>(Question);

                // Any status other than Saved leaves Question unchanged.
                if (result.Status == Enums.AddEditResultStatus.Saved)
                {
                    // The assignment is posted to the UI thread, since the code after the await
                    // may run elsewhere.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Question = result.Model;
                    });
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
