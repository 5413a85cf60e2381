/*
 * Declares the form submission workflow. Submissions are created from user or job form view
 * models, then their categories and questions are loaded. They can be saved, validated, deleted
 * and resynced, and unfinished or unsynced ones can be counted and listed. The async and
 * synchronous reference category checks share a name and differ only in the out description.
 */
using BelraRo.Core.Enum;
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IFormSubmissionService
    {
        Task<bool> DoesContainReferenceCategory(int formSubmissionId);
        /// <summary>
        /// This synchronous overload also returns a description through an out parameter.
        /// </summary>
        bool DoesContainReferenceCategory(int formSubmissionId, out string description);

        Task<string> GetReferenceCategoryAnswerFromFormSubmission(int id);
        Task<FormSubmission> GetFormSubmissionWithChildren(int id);
        Task<FormSubmission> GetFormSubmission(int id);
        Task<int> GetCountOfUnsyncedForms();
        Task <FormSubmission> CreateFromUserFormViewModel(UserFormViewModel userFormViewModel);
        Task<IEnumerable<FormSubmission>> GetUnfinishedForms();
        Task<IEnumerable<FormSubmission>> GetActiveUnfinishedForms();
        Task<IEnumerable<FormSubmission>> GetActiveUnSyncedForms();
        Task<IEnumerable<FormSubmission>> GetActiveToggeledUnSyncedForms();
        Task<string> GetFormNameFromFormSubmission(FormSubmission submission);
        Task SaveFormSubmission(FormSubmission form);
        Task<FormSubmission> CreateFromJobFormViewModel(JobFormViewModel jobForm);
        /// <summary>
        /// Takes an IFormViewModel, whose only member is a Form, alongside the submission.
        /// </summary>
        Task LoadCategoriesForFormSubmission(FormSubmission formSubmission, IFormViewModel viewModel);
        /// <summary>
        /// Takes the original category id first and the submission id second; both are ints, so
        /// swapped arguments still compile.
        /// </summary>
        Task<IEnumerable<FormSubmissionQuestion>> LoadQuestionsForFormSubmission(int OriginalCategoryId, int formSubmissionId);
        /// <summary>
        /// Takes an error message with the id and reports the outcome as a bool.
        /// </summary>
        Task<bool> ResyncSubmittedFormToServer(int id, string errorMessage);
        Task DeleteDuplicateQuestions(FormSubmissionQuestion question);
        Task<bool> DeleteFormSubmission(int id);
        Task<bool> ValidateFormSubmission(FormSubmission formSubmission);
        Task<bool> AllowedToDelete(int formSubmissionId);
        Task<bool> IsAJobForm(int id);
        Task<List<FormSubmissionQuestion>> GetCateogryQuestionsByCategoryId(int categoryId);
        Task<bool> ResetFormSubmissionDataIfNeeded(int id);
        Task<bool> ResetImageUploadStatus(int id);
        /// <summary>
        /// Takes a from status and a to status, both of type FormSubmissionStatus.
        /// </summary>
        Task UpdateFormSubmissionStatus(FormSubmissionStatus submissionStatus, FormSubmissionStatus toSubmissionStatus);
        Task<List<string>> GetListOfQuestionTokens(int formId);
        Task<bool> ValidateCategory(FormSubmissionCategory formSubmissionCategory);
    }
}
