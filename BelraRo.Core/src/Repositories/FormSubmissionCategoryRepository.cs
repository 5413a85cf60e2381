/*
 * Exposes FormSubmissionCategory rows through the generic base repository and declares no
 * operations of its own.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormSubmissionCategoryRepository : BaseRepository<FormSubmissionCategory>, IFormSubmissionCategoryRepository
    {
        public FormSubmissionCategoryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
