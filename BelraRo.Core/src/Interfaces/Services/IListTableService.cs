/*
 * Declares asynchronous lookup of list table item strings for a server question id, and sync by
 * row version.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IListTableService
    {
        Task<List<string>> GetListTableItems(int serverQuestionId);

        Task SyncListTablesByRowVersion(long rowVersion = 0);
    }
}
