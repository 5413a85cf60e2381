/*
 * Declares remote list table item reads, from a row version or by one id. GetAllListTableItemsById
 * and its V2 form share the same signature.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Api
{
    public interface IListTableItemApi
    {
        Task<byte[]> GetLowestRowVersion();
        Task<ICollection<ListTableItem>> GetListTableItemsByRowVersion(long rowVersion = 0);

        Task<ICollection<ListTableItem>> GetAllListTableItemsById(int id);

        Task<ICollection<ListTableItem>> GetAllListTableItemsByIdV2(int id);
    }
}
