/*
 * IBaseRepository for InvMobile_Images, declaring no members of its own.
 */
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileImagesRepository : IBaseRepository<InvMobile_Images>
    {
    }
}
