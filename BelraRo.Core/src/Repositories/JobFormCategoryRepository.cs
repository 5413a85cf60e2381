/*
 * Repository for JobFormCategory rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class JobFormCategoryRepository : BaseRepository<JobFormCategory>, IJobFormCategoryRepository
    {
        public JobFormCategoryRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
