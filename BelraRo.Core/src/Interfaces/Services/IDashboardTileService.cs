/*
 * Declares reading dashboard tiles as a typed list or as a raw response string.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IDashboardTileService
    {
        Task<List<DashboardTile>> GetDashboardTile();
        Task<string> GetDashboardTileResponse();
    }
}
