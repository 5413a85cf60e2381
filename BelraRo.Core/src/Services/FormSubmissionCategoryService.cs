/*
 * Saves form submission categories by inserting them through the repository and skips a null
 * category.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormSubmissionCategoryService : ServiceBase, IFormSubmissionCategoryService
    {
        private readonly IFormSubmissionCategoryRepository _formSubmissionCategoryRepository;
        public FormSubmissionCategoryService(IAppRepositoryManager _appRepositoryManager, IFormSubmissionCategoryRepository formSubmissionCategoryRepository) : base(_appRepositoryManager)
        {
            _formSubmissionCategoryRepository = formSubmissionCategoryRepository;
        }

        /// <summary>
        /// Calls InsertAsync on every save without looking for an existing row, so saving the same
        /// category twice inserts it twice.
        /// </summary>
        public async Task Save(FormSubmissionCategory category)
        {
            if (category != null)
            {
                await _formSubmissionCategoryRepository.InsertAsync(category);
            }
            
        }
        
    }
}
