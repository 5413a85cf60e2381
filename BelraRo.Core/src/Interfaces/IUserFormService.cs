/*
 * Declares three user form reads, as stored, as view models and by username from the server, plus
 * syncs from a row version or in full and the deletion of inactive records.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IUserFormService
    {
        Task<IEnumerable<UserForm>> GetUserFormsFromLocal();
        Task<IEnumerable<UserFormViewModel>> GetUserForms();
        Task<IEnumerable<UserForm>> GetUserFormsFromServer(string userName);
        Task SyncUserFormsByRowVersions(long rowVersion = 0);
        Task SyncAllUserForms();
        Task DeleteAllInActiveRecords();
    }
}
