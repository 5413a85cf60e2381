/*
 * Declares asynchronous retrieval of M_Personnel records from a row version, and full or
 * row-version-based sync of personnel data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IPersonnelService
    {
        Task<IEnumerable<M_Personnel>> GetAllPersonnel(long rowVersion = 0);

        Task SyncMPersonnelData();

        Task SyncMPersonnelDataByRowVersion(long rowVersion = 0);
    }
}
