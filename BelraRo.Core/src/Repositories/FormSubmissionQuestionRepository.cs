/*
 * Repository for FormSubmissionQuestion rows; every operation comes unchanged from the generic
 * base repository over the shared context.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormSubmissionQuestionRepository : BaseRepository<FormSubmissionQuestion>, IFormSubmissionQuestionRepository
    {
        public FormSubmissionQuestionRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
