/*
 * Declares asynchronous sync of InvMobile custom Uom data and removal of inactive records.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IInvMobileCustomUomService
    {
        Task SyncInvMobileCustomUomData();

        Task DeleteAllInActiveRecords();
    }
}
