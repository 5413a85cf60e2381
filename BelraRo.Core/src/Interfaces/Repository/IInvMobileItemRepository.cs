/*
 * IBaseRepository for InvMobile_Item, adding a Find that takes a predicate expression and returns
 * one item.
 */
using System;
using System.Linq.Expressions;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileItemRepository : IBaseRepository<InvMobile_Item>
    {
        InvMobile_Item Find(Expression<Func<InvMobile_Item, bool>> predicate);
    }
}
