/*
 * Repository for SubmittedForms rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class SubmittedFormsRepository : BaseRepository<SubmittedForms>, ISubmittedFormsRepository
    {
        public SubmittedFormsRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
