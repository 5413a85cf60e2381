/*
 * Gives FormSubmissionQuestionFieldMask rows the generic repository's insert, query, update and
 * delete operations, with no members of its own.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class FormSubmissionQuestionFieldMaskRepository : BaseRepository<FormSubmissionQuestionFieldMask>, IFormSubmissionQuestionFieldMaskRepository
    {
        public FormSubmissionQuestionFieldMaskRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
