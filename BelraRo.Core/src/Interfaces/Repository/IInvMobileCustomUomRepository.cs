/*
 * IBaseRepository for InvMobile_CustomUom, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileCustomUomRepository : IBaseRepository<InvMobile_CustomUom>
    {
    }
}
