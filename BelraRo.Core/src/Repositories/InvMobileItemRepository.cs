using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;

namespace BelraRo.Core.Repositories
{
    /// <summary>
    /// Repository for items, with only the base operations.
    /// </summary>
    public class InvMobileItemRepository : BaseRepository<InvMobile_Item>, IInvMobileItemRepository
    {
        public InvMobileItemRepository(IAppDatabase context) : base(context)
        {
        }

        public InvMobile_Item Find(Expression<Func<InvMobile_Item, bool>> predicate)
        {
            // Off the main thread, whose loop the query's continuation would otherwise wait for while it blocks here.
            return Task.Run(() => FirstOrDefaultAsync(predicate)).Result;
        }
    }
}
