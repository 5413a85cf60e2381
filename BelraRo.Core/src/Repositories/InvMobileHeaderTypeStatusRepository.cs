/*
 * Repository for InvMobile_HeaderTypeStatus rows; every operation comes from BaseRepository over
 * the injected IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileHeaderTypeStatusRepository : BaseRepository<InvMobile_HeaderTypeStatus>, IInvMobileHeaderTypeStatusRepository
    {
        public InvMobileHeaderTypeStatusRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
