/*
 * Adds a synchronous read of active table lists to the async base repository.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface ITableListRepository : IBaseRepository<TableList>
    {
        List<TableList> GetActiveTables();
    }
}
