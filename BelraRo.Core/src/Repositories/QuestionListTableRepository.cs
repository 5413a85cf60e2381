/*
 * Repository for QuestionListTable rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class QuestionListTableRepository : BaseRepository<QuestionListTable>, IQuestionListTableRepository
    {
        public QuestionListTableRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
