/*
 * Declares client record management on UserHistory models. A client can be selected with a
 * database path, or deleted or reset with callbacks that take a UserHistory list or a single
 * UserHistory. Cleanup and sync settings updates are keyed by username and client name.
 */
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IClientHelper
    {
        Task SelectClient(UserHistory model, string dbPath);
        Task DeleteClient(UserHistory model, Action<List<UserHistory>> callback);
        Task ResetClient(UserHistory model, Action<UserHistory> callback);
        void RemoveDuplicateClient(string currentUsername, string currentClientName);
        void DeleteDatabaseIfNeeded(string currentUsername, string currentClientName);
        Task UpdateSyncSettingsData();
    }
}
