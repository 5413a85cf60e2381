/*
 * Declares reading answer types, either all of them or one as a string by id, syncing them from a
 * row version, and deleting inactive records.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IFormAnswerTypeService
    {
        Task<ICollection<FormAnswerType>> GetFormAnswerTypes();

        Task<string> GetAnswerTypeById(int id);

        Task SyncFormAnswerTypeByRowVersions(long rowVersion = 0);

        Task DeleteAllInActiveRecords();
    }
}
