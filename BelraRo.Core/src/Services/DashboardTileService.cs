/*
 * Fetches dashboard tiles from the server through the shared base API, either as a filtered and
 * sorted list or as the raw JSON body. Both methods build the same URL from URLHelper and return
 * null when the response has no content. On any exception they log the message and the inner
 * message, report the exception to the insights service and return null. Only the list method
 * deserializes with Newtonsoft.Json, drops three named tiles and orders the rest by SortOrder.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class DashboardTileService : ServiceBase, IDashboardTileService
    {
        private readonly IBaseApi _baseApi;
        private readonly IInsightsService _insightsService;

        public DashboardTileService(IAppRepositoryManager appRepositoryManager,
            IBaseApi baseApi, IInsightsService insightsService) : base(appRepositoryManager)
        {
            _baseApi = baseApi;
            _insightsService = insightsService;
        }

        /// <summary>
        /// Returns null when the response has no content or any step throws, and an empty list when
        /// the body deserializes to null (a JSON "null").
        /// </summary>
        public async Task<List<DashboardTile>> GetDashboardTile()
        {
            try
            {
                string url = URLHelper.GetDashboardTileUrl();
                var response = (await _baseApi.GetRequestAsync(url))?.Content;
                if (response == null) { return null; }
                List<DashboardTile> tiles = new List<DashboardTile>();
                tiles = JsonConvert.DeserializeObject<List<DashboardTile>>(await response.ReadAsStringAsync());

                if (tiles != null)
                {
                    // Drops tiles whose Name equals one of three fixed values; a tile with a null
                    // Name makes Equals throw, so the whole call ends in the catch and returns
                    // null.
                    tiles.RemoveAll(x => x.Name.Equals("MyInbox") || x.Name.Equals("OpenIssues") || x.Name.Equals("MyDocuments"));
                    // OrderBy is a stable sort, so tiles with equal SortOrder keep the server's
                    // order, e.g. SortOrder 3, 1, 3 comes out as 1, 3, 3 with the two 3s in their
                    // first order.
                    tiles = tiles.ToList().OrderBy(x => x.SortOrder).ToList();
                }
                return tiles ?? new List<DashboardTile>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Returns the body exactly as received, without filtering or sorting, so callers get the
        /// three tiles that GetDashboardTile removes.
        /// </summary>
        public async Task<string> GetDashboardTileResponse()
        {
            try
            {
                string url = URLHelper.GetDashboardTileUrl();
                var response = (await _baseApi.GetRequestAsync(url))?.Content;
                if (response == null) { return null; }
                return await response.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }

            return null;
        }
    }
}
