/*
 * IBaseRepository for InvMobile_ItemUom, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileItemUomRepository : IBaseRepository<InvMobile_ItemUom>
    {
    }
}
