/*
 * Repository for SystemFeature rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class SystemFeatureRepository : BaseRepository<SystemFeature>, ISystemFeatureRepository
    {
        public SystemFeatureRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
