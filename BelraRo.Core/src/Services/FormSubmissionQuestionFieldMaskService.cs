/*
 * Keeps field masks for form submission questions, keyed by question id. Save writes a mask only
 * when none is stored for that question, and GetMask returns the first stored mask for a question
 * id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;

namespace BelraRo.Core.Services
{
    public class FormSubmissionQuestionFieldMaskService : ServiceBase, IFormSubmissionQuestionFieldMaskService
    {
        private readonly IFormSubmissionQuestionFieldMaskRepository _formSubmissionQuestionFieldMaskRepository;
        public FormSubmissionQuestionFieldMaskService(IAppRepositoryManager appRepositoryManager, IFormSubmissionQuestionFieldMaskRepository formSubmissionQuestionFieldMaskRepository)
         : base(appRepositoryManager)
        {
            _formSubmissionQuestionFieldMaskRepository = formSubmissionQuestionFieldMaskRepository;
        }

        /// <summary>
        /// An existing mask for the same QuestionId is neither replaced nor updated, so a second
        /// Save with new Min or Max values changes nothing.
        /// </summary>
        public async Task Save(FormSubmissionQuestionFieldMask mask)
        {
            var items = await _formSubmissionQuestionFieldMaskRepository.FirstOrDefaultAsync(a => a.QuestionId == mask.QuestionId);
            
            if (items == null)
            {
                await _formSubmissionQuestionFieldMaskRepository.InsertAsync(mask);
            }
        }

        /// <summary>
        /// Looks the mask up by the server id of the form category question, which is what
        /// QuestionId holds here.
        /// </summary>
        public async Task<FormSubmissionQuestionFieldMask> GetMask(int originalFormCategoryQuestionServerId)
        {
            return await _formSubmissionQuestionFieldMaskRepository.FirstOrDefaultAsync(a => a.QuestionId == originalFormCategoryQuestionServerId);
        }
    }
}
