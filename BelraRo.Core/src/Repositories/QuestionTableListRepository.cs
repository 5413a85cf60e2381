/*
 * Repository for QuestionTableList rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class QuestionTableListRepository : BaseRepository<QuestionTableList>, IQuestionTableListRepository
    {
        public QuestionTableListRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
