/*
 * Passes form-submission questions to their repository to insert, insert-or-replace, delete or
 * look up by Id, and skips the repository call when the question is null. The repository manager
 * goes to the base class, and the question repository kept by the constructor serves all four
 * methods.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormSubmissionQuestionService : ServiceBase, IFormSubmissionQuestionService
    {
        private readonly IFormSubmissionQuestionRepository _formSubmissionQuestionRepository;
        public FormSubmissionQuestionService(IAppRepositoryManager _appRepositoryManager, IFormSubmissionQuestionRepository formSubmissionQuestionRepository) : base(_appRepositoryManager)
        {
            _formSubmissionQuestionRepository = formSubmissionQuestionRepository;
        }
        public async Task Save(FormSubmissionQuestion question)
        {
            if(question != null)
            {
                await _formSubmissionQuestionRepository.InsertAsync(question);
            }
        }

        /// <summary>
        /// Unlike Save, which always inserts, this asks the repository to replace a record that
        /// already exists.
        /// </summary>
        public async Task InsertOrReplace(FormSubmissionQuestion question)
        {
            if (question != null)
            {
                await _formSubmissionQuestionRepository.InsertOrReplaceAsync(question);
            }
        }



        public async Task Delete(FormSubmissionQuestion question)
        {
            if(question!= null)
            {
                await _formSubmissionQuestionRepository.DeleteAsync(question);
            }
        }

        /// <summary>
        /// Matches only on Id and returns the stored record, or null when nothing matches or the
        /// argument is null.
        /// </summary>
        public async Task<FormSubmissionQuestion> RecordExist(FormSubmissionQuestion question)
        {
            if(question != null)
            {
                return await _formSubmissionQuestionRepository.FirstOrDefaultAsync(x => x.Id == question.Id);
            }

            return null;
        }
    }
}
