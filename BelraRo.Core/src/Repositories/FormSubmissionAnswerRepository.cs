/*
 * Repository for FormSubmissionAnswer rows; every operation comes unchanged from the generic base
 * repository over the shared context.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormSubmissionAnswerRepository : BaseRepository<FormSubmissionAnswer>, IFormSubmissionAnswerRepository
    {
        public FormSubmissionAnswerRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
