/*
 * Repository for SyncDataInfo rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class SyncDataInfoRepository : BaseRepository<SyncDataInfo>, ISyncDataInfoRepository
    {
        public SyncDataInfoRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
