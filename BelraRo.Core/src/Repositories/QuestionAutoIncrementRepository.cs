/*
 * Repository for QuestionAutoIncrement rows, adding nothing to BaseRepository over the given
 * IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class QuestionAutoIncrementRepository : BaseRepository<QuestionAutoIncrement>, IQuestionAutoIncrementRepository
    {
        public QuestionAutoIncrementRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
