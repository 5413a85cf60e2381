/*
 * Repository for SyncSettings rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class SyncSettingsRepository : BaseRepository<SyncSettings>, ISyncSettingsRepository
    {
        public SyncSettingsRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
