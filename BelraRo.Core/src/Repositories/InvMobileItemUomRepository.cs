/*
 * Repository for InvMobile_ItemUom rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileItemUomRepository : BaseRepository<InvMobile_ItemUom>, IInvMobileItemUomRepository
    {
        public InvMobileItemUomRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
