/*
 * Repository for M_Personnel rows, adding nothing to BaseRepository's operations.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class PersonnelRepository : BaseRepository<M_Personnel>, IPersonnelRepository
    {
        public PersonnelRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
