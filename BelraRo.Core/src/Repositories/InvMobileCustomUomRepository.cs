/*
 * Repository for InvMobile_CustomUom rows, inheriting every insert, query, update and delete
 * operation from the generic base repository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
namespace BelraRo.Core.Repositories
{
    public class InvMobileCustomUomRepository : BaseRepository<InvMobile_CustomUom>, IInvMobileCustomUomRepository
    {
        public InvMobileCustomUomRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
