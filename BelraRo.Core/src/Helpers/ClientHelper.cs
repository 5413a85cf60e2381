/*
 * Manages the list of saved client logins, kept as JSON under the UserHistory preference, and
 * moves the one shared SQLite connection between per-client database files. SelectClient writes a
 * client's details into preferences and reopens the connection on the path it is given.
 * DeleteClient, ResetClient and UpdateSyncSettingsData call RemoveSQLiteConnection and then
 * InitializeSQLiteAsync to point the connection at another client's file, do their work there, and
 * point it back at the current client. RemoveDuplicateClient and DeleteDatabaseIfNeeded prune that
 * history. Every method except UpdateSyncSettingsData catches exceptions, logs them and reports
 * them to the insights service instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using BelraRo.Core.Services;
using BelraRo.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;


namespace BelraRo.Core.Helpers
{
    public class ClientHelper : IClientHelper
    {
        private readonly IDatabaseContainer _databaseContainer;
        private readonly IAppDatabase _appDatabase;
        private readonly IInsightsService _insightsService;
        private readonly ISyncSettingsRepository _syncSettingsRepository;


        public ClientHelper(IDatabaseContainer databaseContainer, IAppDatabase appDatabase, IInsightsService insightsService,
                             ISyncSettingsRepository  syncSettingsRepository)
        {
            this._databaseContainer = databaseContainer;
            this._appDatabase = appDatabase;
            this._insightsService = insightsService;
            this._syncSettingsRepository = syncSettingsRepository;
        }
        /// <summary>
        /// Makes the model the current client: it splits AuthData on ':' into username and
        /// password, so "user:pw" gives "user" and "pw". It then writes the client's fields into
        /// preferences and reopens the shared connection on dbPath.
        /// </summary>
        public async Task SelectClient(UserHistory model, string dbPath)
        {
            try
            {
                var username = string.Empty;
                var password = string.Empty;
                string[] data = model.AuthData.Split(':');
                if (data is not null && data.Length > 0)
                {
                    DebugLog.WriteLine("Username is : " + data[0]);
                    username = data[0];
                    password = data[1];
                }
                // Spaces are removed and the result is lower-cased, so "North Shore" becomes
                // "northshore". DeleteClient builds database paths the same way from ClientName,
                // so the two must stay in step.
                var clientDBNameStr = model.ClientName.Replace(" ", "").ToLower();
                DebugLog.WriteLine("ClientDB name: " + clientDBNameStr);

                SettingService settingService = new ();
                settingService.SavePreferences(AppPreferences.ClientName.ToString(), model.ClientName);
                settingService.SavePreferences(AppPreferences.ClientURL.ToString(), model.ClientUrl);
                settingService.SavePreferences(AppPreferences.ClientAppVersion.ToString(), model.AppVersion.ToString());
                settingService.SavePreferences(AppPreferences.AccessCode.ToString(), model.AccessCode.ToString());
                settingService.SavePreferences(AppPreferences.Username.ToString(), username);
                settingService.SavePreferences(AppPreferences.Password.ToString(), password);
                settingService.SavePreferences(AppPreferences.ClientDBName.ToString(), clientDBNameStr);

                // The access code and username are joined with a slash, so access code 42 and
                // username "user" give "42/user".
                string fullUsername = $"{model.AccessCode}/{username}";
                settingService.SavePreferences(AppPreferences.FullUsername.ToString(), fullUsername);
                settingService.SavePreferences(AppPreferences.Password.ToString(), password);
                DebugLog.WriteLine("Client Name : " + model.ClientName);
                DebugLog.WriteLine("Client Url : " + model.ClientUrl);
                DebugLog.WriteLine("Client AppVersion : " + model.AppVersion.ToString());
                DebugLog.WriteLine("Client DB name : " + clientDBNameStr);
                DebugLog.WriteLine("Access Code : " + model.AccessCode);

                // The old connection is closed before dbPath is opened, so later repository calls
                // read the newly selected client's database. The path comes from the caller and is
                // not derived from clientDBNameStr here.
                _appDatabase.RemoveSQLiteConnection();

                await this._appDatabase.InitializeSQLiteAsync(dbPath);
            }
            catch (Exception ex)
            {
                // Errors are logged and reported but not rethrown, and any preferences written
                // before the failure stay written.
                DebugLog.WriteLine(ex.InnerException?.Message);
                DebugLog.WriteLine(ex.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Deletes the client's database file and every history entry with the same ClientName,
        /// then saves the shortened list. If entries remain, it selects a client and passes the
        /// list to callback. If none remain, it closes the connection, clears all preferences
        /// except DeviceId and passes null. When no history is stored at all, the callback is not
        /// called.
        /// </summary>
        public async Task DeleteClient(UserHistory model, Action<List<UserHistory>> callback)
        {
            try
            {
                _databaseContainer.DeleteDatabase(model?.ClientDBName);
               
                var jsonString = Preferences.Get(AppPreferences.UserHistory.ToString(), "");

                if (!string.IsNullOrEmpty(jsonString))
                {
                    var logonDetails = JsonConvert.DeserializeObject<List<UserHistory>>(jsonString);
                    // The match is on ClientName only, so every entry for that client is dropped,
                    // whatever its username.
                    logonDetails.RemoveAll(x => x.ClientName.Equals(model.ClientName));
                    // Save  UserHistory in preferences Start
                    string json = JsonConvert.SerializeObject(logonDetails);
                    Preferences.Set(AppPreferences.UserHistory.ToString(), json);
                    // Save  UserHistory in preferences End

                    if (logonDetails != null && logonDetails.Count > 0)
                    {
                        #region Check deleted client is same as current client ?????
                        // isSame records whether the deleted client was the current client, which
                        // decides which remaining entry is selected next.
                        var isSame = false;
                        var currentClient = Preferences.Get(AppPreferences.ClientName.ToString(), "");
                        if (currentClient.Equals(model.ClientName))
                        {
                            isSame = true;
                        }
                        #endregion
                        var dbPath = string.Empty;
                        if (isSame)
                        {
                            // The deleted client was current, so the first remaining entry becomes
                            // the new current client through SelectClient, which rewrites its
                            // preferences and reopens its database.
                            var clientModel = logonDetails[0];
                            dbPath = clientModel.ClientName.Replace(" ", "").ToLower();
                            await SelectClient(logonDetails[0], _databaseContainer.GetDatabasePath(dbPath));
                        }
                        else
                        {
                            // The current client was not deleted, so it is re-selected from the
                            // list. This reloads its preferences and reopens the connection on its
                            // own file.
                            var clientModel = logonDetails.Find(x => x.ClientName.Equals(currentClient));
                            dbPath = clientModel.ClientName.Replace(" ", "").ToLower();
                            await SelectClient(clientModel, _databaseContainer.GetDatabasePath(dbPath));
                        }
                        callback.Invoke(logonDetails);

                    }
                    else
                    {
                        // No client remains, so the connection is closed before the preferences
                        // that describe it are wiped.
                        _appDatabase.RemoveSQLiteConnection();
                        // DeviceId is read before Preferences.Clear and written back afterwards,
                        // so it survives the wipe.
                        string deviceId = Preferences.Get(AppPreferences.DeviceId.ToString(), "");

                        // remove all key from preferences
                        Preferences.Clear();

                        if (!string.IsNullOrEmpty(deviceId))
                        {
                            Preferences.Set(AppPreferences.DeviceId.ToString(), deviceId);

                        }
                        // No history present
                        // logonDetails is empty
                        callback.Invoke(null);

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }
        /// <summary>
        /// Deletes the sync table data in the model's database. If the model is not the current
        /// client, the connection is moved to the model's file, the data is deleted there, and the
        /// connection is moved back to the file named by the ClientDBName preference. Otherwise the
        /// data is deleted in the database that is already open. The callback gets the same model
        /// in both cases and is skipped if an exception is thrown.
        /// </summary>
        public async Task ResetClient(UserHistory model, Action<UserHistory> callback)
        {
             
            try
            {
                 var currentClientName = Preferences.Get(AppPreferences.ClientName.ToString(), "");
                 if (!currentClientName.Equals(model.ClientName))
                 {
                     _appDatabase.RemoveSQLiteConnection();
                     await Task.Delay(100);
                     await this._appDatabase.InitializeSQLiteAsync(_databaseContainer.GetDatabasePath(model.ClientDBName));
                     await Task.Delay(100);
                     // This deletion must run while the connection points at the model's file;
                     // running it after the switch back would clear the current client's data
                     // instead.
                     await this._appDatabase.DeleteAllSyncTableDataAsync();
                    

                     await Task.Delay(300);
                     _appDatabase.RemoveSQLiteConnection();
                     await Task.Delay(100);
                     // The path back comes from the ClientDBName preference that SelectClient
                     // writes, so the connection returns to the client that was last selected.
                     var clientDBName = Preferences.Get(AppPreferences.ClientDBName.ToString(), "");
                     await this._appDatabase.InitializeSQLiteAsync(_databaseContainer.GetDatabasePath(clientDBName));
                     await Task.Delay(100);
                     callback?.Invoke(model);
                 }
                 else
                 {
                     await this._appDatabase.DeleteAllSyncTableDataAsync();
                     callback?.Invoke(model);
                 }
                
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Among history entries that match both the client name and the username, keeps only the
        /// last one in list order and removes the rest. For example, matches at positions 0, 2 and
        /// 5 lose 0 and 2 and keep 5. Entries for other users of the same client are left alone,
        /// and preferences are only rewritten when there is more than one match.
        /// </summary>
        public void RemoveDuplicateClient(string currentUsername, string currentClientName)
        {
            try
            {

                List<UserHistory> logonDetails = new List<UserHistory>();
                //1. check in preferences
                var jsonString = Preferences.Get(AppPreferences.UserHistory.ToString(), "");

                if (!string.IsNullOrEmpty(jsonString))
                {
                    logonDetails = JsonConvert.DeserializeObject<List<UserHistory>>(jsonString);
                    if(logonDetails == null)
                    {
                        return;
                    }
                    // An empty list is returned when nothing matches, so clientList is never null
                    // here and the null check below never fires.
                    var clientList = logonDetails.FindAll(x => x.ClientName.Equals(currentClientName) && x.AuthData_Username.Equals(currentUsername));
                    if (clientList != null && clientList.Count > 1)
                    {
                        // duplicate clients present
                        // remove the  clients and keep latest 
                        // model in clientList is oldest to newest order 
                        DebugLog.WriteLine("Total loggedIn clients : " + logonDetails.Count);

                        // The loop stops before Count - 1, so the final match survives and each
                        // earlier one is removed from logonDetails.
                        for (int i = 0; i < clientList.Count - 1; i++)
                        {
                            logonDetails.Remove(clientList[i]);
                        }
                        // Save  UserHistory in preferences 
                        string json = JsonConvert.SerializeObject(logonDetails);
                        Preferences.Set(AppPreferences.UserHistory.ToString(), json);
                        DebugLog.WriteLine("After removing duplicate client - Total loggedIn clients : " + logonDetails.Count);

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
           
           
        }
        
        /// <summary>
        /// When more than one history entry shares currentClientName, finds the first one whose
        /// username differs from currentUsername, deletes its database file and drops it from
        /// history. Only one such entry is handled per call. If the whole list still has more than
        /// one entry, RemoveDuplicateClient then collapses the same-user duplicates.
        /// </summary>
        public void DeleteDatabaseIfNeeded(string currentUsername, string currentClientName)
        {
            try
            {
                List<UserHistory> logonDetails = new List<UserHistory>();
                //1. check in preferences
                var jsonString = Preferences.Get(AppPreferences.UserHistory.ToString(), "");

                if (!string.IsNullOrEmpty(jsonString))
                {
                    logonDetails = JsonConvert.DeserializeObject<List<UserHistory>>(jsonString);
                    var clientList = logonDetails.FindAll(x => x.ClientName.Equals(currentClientName));
                    if (clientList != null && clientList.Count > 1)
                    {
                        // duplicate clients present 
                        // check with username
                        var differentUserClientModel = clientList.Find(x => x.AuthData_Username != currentUsername);
                        if (differentUserClientModel != null)
                        {
                            DebugLog.WriteLine("Different user");
                            DebugLog.WriteLine("Previous logged Detail || Client Name : " +  differentUserClientModel.ClientName + " || Username: " + differentUserClientModel.AuthData_Username );
                            DebugLog.WriteLine("Current logged Detail || Client Name : " + currentClientName + " || Username: " + currentUsername);
                            // delete the previous user database 
                            _databaseContainer.DeleteDatabase(differentUserClientModel.ClientDBName);
                            // remove from history model
                            logonDetails.Remove(differentUserClientModel);
                            // Save  UserHistory in preferences 
                            string json = JsonConvert.SerializeObject(logonDetails);
                            Preferences.Set(AppPreferences.UserHistory.ToString(), json);
                           
                        }
                        // This counts the entire history, not just the entries for this client.
                        // RemoveDuplicateClient reads preferences again, so it sees the list saved
                        // just above.
                        if (logonDetails.Count > 1)
                        {
                            RemoveDuplicateClient(currentUsername, currentClientName);
                        }
                    }
                   
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Copies LastSyncedTime into SyncDisplayTime in the first sync settings row of each
        /// client's database. It starts with the database open at call time, then visits each other
        /// client in turn, and finally reopens the current client's file. There is no catch here,
        /// so exceptions go to the caller.
        /// </summary>
        public async Task UpdateSyncSettingsData()
        {
            List<UserHistory> logonDetails = new List<UserHistory>();
            //1. check in preferences
            var jsonString = Preferences.Get(AppPreferences.UserHistory.ToString(), "");
            if (!string.IsNullOrEmpty(jsonString))
            {
                logonDetails = JsonConvert.DeserializeObject<List<UserHistory>>(jsonString);
                // This first update acts on whatever database is open when the method is called,
                // before any switching happens.
                var syncSettingsModel = await _syncSettingsRepository.FirstOrDefaultAsync();
                if (syncSettingsModel != null)
                {
                    var syncDisplayTimeStr = syncSettingsModel.LastSyncedTime;
                    syncSettingsModel.SyncDisplayTime = syncDisplayTimeStr;
                    await _syncSettingsRepository.UpdateAsync(syncSettingsModel);
                }

                // With one entry or none, only the open database is updated and the connection is
                // never moved.
                if (logonDetails.Count > 1)
                {
                    var currentClientName = Preferences.Get(AppPreferences.ClientName.ToString(), "");
                    // The current client is looked up by the ClientName preference. Its
                    // ClientDBName is used after the loop to point the connection back.
                    var currentClient = logonDetails.Find(x => x.ClientName.Equals(currentClientName));

                    var otherClients = logonDetails.FindAll(x => !x.ClientName.Equals(currentClientName));
                    foreach (var client in otherClients)
                    {
                        // Each pass closes the connection and opens the other client's file, so
                        // the repository read and update below act on that client's database.
                        _appDatabase.RemoveSQLiteConnection();
                        await Task.Delay(200);
                        await this._appDatabase.InitializeSQLiteAsync(_databaseContainer.GetDatabasePath(client.ClientDBName));
                        await Task.Delay(200);
                        var otherSyncSettingsModel = await _syncSettingsRepository.FirstOrDefaultAsync();
                        if (otherSyncSettingsModel != null)
                        {
                            var syncDisplayTime = otherSyncSettingsModel.LastSyncedTime;
                            otherSyncSettingsModel.SyncDisplayTime = syncDisplayTime;
                            await _syncSettingsRepository.UpdateAsync(otherSyncSettingsModel);
                        }
                        await Task.Delay(300);
                    }

                    await Task.Delay(300);
                    // The connection is moved back to the current client so later callers read its
                    // data rather than that of the last client visited.
                    _appDatabase.RemoveSQLiteConnection();
                    await Task.Delay(100);
                    await this._appDatabase.InitializeSQLiteAsync(_databaseContainer.GetDatabasePath(currentClient.ClientDBName));
                    await Task.Delay(100);
                }

            }
        }
    }

}
