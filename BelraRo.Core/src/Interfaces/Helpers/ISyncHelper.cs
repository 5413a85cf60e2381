/*
 * Declares sync entry points: full and inventory syncs with optional completion callbacks,
 * progress updates, and auto-sync starts keyed by a base type name.
 */
using System;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface ISyncHelper
    {
        Task UpdateSyncProgress(string progress);
        Task SyncData(Action callback = null);

        void StartAutoSyncIfRequired(string baseTypeName);

        Task StartSyncProcessOnAppLaunchIfRequired();

        Task SyncInvenotryData(Action callback = null, bool onlyInventoryDataSync = false);
    }
}
