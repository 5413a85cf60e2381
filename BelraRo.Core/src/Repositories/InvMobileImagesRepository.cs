/*
 * Repository for InvMobile_Images rows; all behaviour is inherited from BaseRepository.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    public class InvMobileImagesRepository : BaseRepository<InvMobile_Images>, IInvMobileImagesRepository
    {
        public InvMobileImagesRepository(IAppDatabase context) : base(context)
        {
        }
    }
}
