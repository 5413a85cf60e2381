/*
 * Fills an auto-increment question's answer with the next sequence value fetched from a service.
 * GetIncrementedValue does the lookup: it resolves services from the app container, shows a
 * loading dialog, and goes from the parent view model's category to the form linking that
 * category, then to the form itself. It then asks for the next sequence for the question and that
 * form's token. RequesetNextPressed puts the result into the entry, while
 * UpdateAutoIncrementAnswerType writes it into the answer model and records the question id in the
 * parent's QuestionServerIds. Any failure along the way yields an empty string.
 */
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DebugLog = BelraRo.Core.DebugLog;

namespace BelraRo.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoIncrementAnswerTypeCell : Views.CustomViewCell
    {
        NewFormViewModel ParentBindingContext;
        public AutoIncrementAnswerTypeCell()
        {
            try
            {
                // A failure here is only logged, so the cell is still built.
                InitializeComponent();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        protected override async void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        protected override async void OnParentSet()
        {
            try
            {
                base.OnParentSet();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
        }

        private async Task UpdateAutoIncrementAnswerType()
        {
            try
            {
                // Fetches only when the parent is a NewFormViewModel on tab 1, both the stored
                // answer and the entry are empty, and this question's server id is not yet in the
                // parent's list.
                if (Parent?.BindingContext != null && Parent?.BindingContext is NewFormViewModel &&
                    BindingContext is FormSubmissionQuestion question && ((NewFormViewModel)Parent.BindingContext).SelectedTab?.TabNumber == 1 &&
                    Parent?.BindingContext is NewFormViewModel parentVM && 
                    string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue) &&
                    string.IsNullOrEmpty(AutoIncrementEntry.Text) &&
                    !parentVM.QuestionServerIds.Any(x => x == question.OriginalFormCategoryQuestionServerId))
                {
                    var questionServerId = question.OriginalFormCategoryQuestionServerId;
                    // The id is recorded before the await, so a second call made while the fetch
                    // is running finds it and skips, and each question is fetched once per list.
                    parentVM.QuestionServerIds.Add(questionServerId);

                    // With more than one tab the value is fetched only while tab 1 is selected;
                    // with one tab or none it is fetched directly.
                    if (parentVM?.Tabs != null && parentVM?.Tabs?.Count > 1)
                    {
                        if (parentVM?.SelectedTab?.TabNumber == 1)
                        {
                            var formAnswer = question.FormSubmissionAnswer;
                            formAnswer.AnswerValue = await GetIncrementedValue(question);
                            // Clears only the local reference; the answer object keeps the
                            // assigned value.
                            formAnswer = null;
                        }
                    }
                    else
                    {
                        var formAnswer = question.FormSubmissionAnswer;
                        formAnswer.AnswerValue = await GetIncrementedValue(question);
                        formAnswer = null;
                    }
                }
            }
            catch (Exception e)
            {
                BelraRo.Core.DebugLog.WriteLine(e.Message);
            }
        }

        private async void RequesetNextPressed(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Never overwrites an existing answer or text already typed into the entry.
                if (BindingContext is FormSubmissionQuestion question && 
                    string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue) && 
                    string.IsNullOrEmpty(AutoIncrementEntry.Text))
                {
                    var value = await GetIncrementedValue(question);
                    // An empty result, from a missing category, link or form or from a caught
                    // error, leaves the entry unchanged.
                    if (!string.IsNullOrEmpty(value))
                        AutoIncrementEntry.Text = value;
                }
            }
            catch (Exception e1)
            {
                DebugLog.WriteLine(e1.Message);
            }
        }

        private async Task<string> GetIncrementedValue(FormSubmissionQuestion question)
        {
            string returnValue = string.Empty;
            // Resolved outside the try, so a resolution error reaches the caller, whose own catch
            // logs it.
            var Dialogs = (Application.Current as IApp).Container.Resolve<IDialogsService>();
            try
            {
                Dialogs.ShowLoading(AppResources.AutoIncrementLoading);

                // Stores the parent view model in the shared field, or null when the parent's
                // context is another type. A null Parent throws here, and the catch turns that
                // into an empty result.
                ParentBindingContext = Parent.BindingContext is NewFormViewModel ? Parent.BindingContext as NewFormViewModel : null;

                if (ParentBindingContext != null)
                {
                    var currentCategory = ParentBindingContext.category;

                    if (currentCategory != null)
                    {
                        var _questionAutoIncrementService = (Application.Current as IApp).Container.Resolve<IQuestionAutoIncrementService>();

                        IFormFormCategoryRepository _formFormCategoryRepository = (Application.Current as IApp).Container.Resolve<IFormFormCategoryRepository>();
                        IFormRepository _formRepository = (Application.Current as IApp).Container.Resolve<IFormRepository>();
                        // Example: a category whose OriginalCategoryId is 7 matches the link with
                        // CategoryId 7, and that link's FormId then selects the form whose
                        // ServerId equals it.
                        var formFormCategory = await _formFormCategoryRepository.FirstOrDefaultAsync(x => x.CategoryId == currentCategory.OriginalCategoryId);
                            
                        if (formFormCategory != null)
                        {
                            var form = await _formRepository.FirstOrDefaultAsync(x => x.ServerId == formFormCategory.FormId);

                                if (form != null)
                                {
                                    returnValue = await _questionAutoIncrementService.GetNextSequence(question.OriginalFormCategoryQuestionServerId, form.Token);
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            finally
            {
                // Runs after every outcome inside the try, so the loading dialog never stays open
                // after an error.
                Dialogs.HideLoading();
            }
            return returnValue;
        }
    }
}
