/*
 * Adds a parameterless InsertDummyData task to the base repository for header rows.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Repository
{
    public interface IInvMobileHeaderRepository : IBaseRepository<InvMobile_Header>
    {
        Task InsertDummyData();
    }
}
