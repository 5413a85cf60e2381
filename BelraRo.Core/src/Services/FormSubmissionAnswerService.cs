/*
 * Saves, deletes and looks up form submission answers through the answer repository, skipping any
 * null argument.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormSubmissionAnswerService : ServiceBase, IFormSubmissionAnswerService
    {
        private readonly IFormSubmissionAnswerRepository _formSubmissionAnswerRepository;
        public FormSubmissionAnswerService(IAppRepositoryManager _appRepositoryManager, IFormSubmissionAnswerRepository formSubmissionAnswerRepository) : base(_appRepositoryManager)
        {
            _formSubmissionAnswerRepository = formSubmissionAnswerRepository;
        }

        /// <summary>
        /// Inserts without checking for an existing answer; RecordExist is the separate lookup for
        /// that.
        /// </summary>
        public async Task Save(FormSubmissionAnswer formSubmissionAnswer)
        {
            if (formSubmissionAnswer != null)
            {
                await _formSubmissionAnswerRepository.InsertAsync(formSubmissionAnswer);
            }

        }
        /// <summary>
        /// Deletes through the repository; a null answer is ignored.
        /// </summary>
        public async Task Delete(FormSubmissionAnswer formSubmissionAnswer)
        {
            if (formSubmissionAnswer != null)
            {
                await _formSubmissionAnswerRepository.DeleteAsync(formSubmissionAnswer);
            }

        }

        /// <summary>
        /// Finds the first stored answer with the same FormSubmissionQuestionId, ignoring every
        /// other field. Returns null for a null argument or when nothing matches.
        /// </summary>
        public async Task<FormSubmissionAnswer> RecordExist(FormSubmissionAnswer formSubmissionAnswer)
        {
            if (formSubmissionAnswer != null)
            {
                var item =  await _formSubmissionAnswerRepository.FirstOrDefaultAsync(x => x.FormSubmissionQuestionId == formSubmissionAnswer.FormSubmissionQuestionId);
                return item;
            }
            return null;
        }
    }
}
