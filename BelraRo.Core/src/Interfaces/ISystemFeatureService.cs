/*
 * Declares reading all system features or one by feature name, and syncing them.
 */
using BelraRo.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface ISystemFeatureService
    {
        Task<List<SystemFeature>> GetSystemFeatures();
        Task<SystemFeature> GetSystemFeature(string featureName);
        Task SyncSystemFeatures();
    }
}
