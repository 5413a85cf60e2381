/*
 * Adds a parameterless InsertDummyData task to the base repository for header detail rows.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileHeaderDetailsRepository : IBaseRepository<InvMobile_HeaderDetails>
    {
        Task InsertDummyData();
    }
}
