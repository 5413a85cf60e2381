/*
 * Repository for InvMobile_HeaderDetailsStatus rows; every operation comes from BaseRepository
 * over the injected IAppDatabase.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileHeaderDetailsStatusRepository : BaseRepository<InvMobile_HeaderDetailsStatus>, IInvMobileHeaderDetailsStatusRepository
    {
        public InvMobileHeaderDetailsStatusRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
