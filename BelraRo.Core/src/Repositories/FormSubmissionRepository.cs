/*
 * Binds the generic SQLite repository to FormSubmission rows; all of its behaviour is inherited
 * from the base class.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormSubmissionRepository : BaseRepository<FormSubmission>, IFormSubmissionRepository
    {
        public FormSubmissionRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
