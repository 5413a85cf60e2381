/*
 * Keeps a local table of system features in step with the server and answers lookups from that
 * local copy. SyncSystemFeatures clears the table, downloads the features through SystemFeatureApi
 * and inserts fresh copies. GetSystemFeatures and GetSystemFeature read only the repository, so
 * they find nothing until a sync has run.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class SystemFeatureService : ServiceBase, ISystemFeatureService
    {
        private readonly ISystemFeatureApi _systemFeatureApi;
        private readonly ISystemFeatureRepository _systemFeatureRepository;

        public SystemFeatureService(IAppRepositoryManager appRepositoryManager, ISystemFeatureRepository systemFeatureRepository, ISystemFeatureApi systemFeatureApi) : base(
            appRepositoryManager)
        {
            _systemFeatureRepository = systemFeatureRepository;
            _systemFeatureApi = systemFeatureApi;
        }

        private async Task<IEnumerable<SystemFeature>> GetSystemFeaturesFromServer()
        {
            return await _systemFeatureApi.GetSystemFeatures().ConfigureAwait(false);
        }

        public async Task<List<SystemFeature>> GetSystemFeatures()
        {
            try
            {
                return await _systemFeatureRepository.AllAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
            // Unlike the API layer, a repository failure gives null here, not an empty list.
            return null;
        }

        public async Task<SystemFeature> GetSystemFeature(string featureName)
        {
            // Returns null when no stored feature has that name.
            return await _systemFeatureRepository.FirstOrDefaultAsync(x => x.Name == featureName).ConfigureAwait(false);
        }

        public async Task SyncSystemFeatures()
        {
            // The table is emptied before the download, so an empty server reply, or the sentinel
            // reply below, leaves the local table empty.
            await _systemFeatureRepository.DeleteAllAsync().ConfigureAwait(false);
            var systemFeatures = await GetSystemFeaturesFromServer().ConfigureAwait(false);
            // A reply holding exactly one record with Id 0, CompanyId 0 and IsEnabled false is
            // treated as having no data, and nothing is inserted.
            if (systemFeatures.Count() == 1 &&
                systemFeatures.First().Id == 0 &&
                systemFeatures.First().CompanyId == 0 &&
                systemFeatures.First().IsEnabled == false)
            {
                return;
            }

            // Id is not copied, so inserted rows carry the default Id rather than the server's.
            // The projection is lazy and is enumerated by InsertAllAsync.
            var results = systemFeatures.Select(systemFeature => new SystemFeature
            {
                Name = systemFeature.Name,
                IsEnabled = systemFeature.IsEnabled,
                Route = systemFeature.Route,
                CompanyId = systemFeature.CompanyId,
            });
            await _systemFeatureRepository.InsertAllAsync(results).ConfigureAwait(false);
        }
    }
}
