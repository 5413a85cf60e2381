/*
 * Enumerates 42 named app values, from client and login details to sync, authentication and UI
 * flags. No member has an explicit value, so each takes its position from 0 (ClientName is 0,
 * ClientURL is 2), and inserting or reordering members renumbers every later one.
 */
namespace BelraRo.Core.Enums
{
    public enum AppPreferences
    {
        ClientName,
        ClientDBName,
        ClientURL,
        ClientAppVersion,
        ClientIsActive,
        FullUsername,
        Username,
        Password,
        UserId,
        AccessCode,
        MinimumAppVersion,
        IsLoggedIn,
        IsFirstTimeLogIn,
        LastSyncDate,
        AppIsLocked,
        SortOption,
        UserHistory,
        IsFormSubmissionActive,
        IsSyncActive,
        SubmissionCount,
        LastUserName,
        LastPersonnelKeyPersonnel,
        LastPersonnelKeyTableEntry,
        AutoSyncSetting,
        DashboardTiles,
        SupportTileOrder,
        IsUpgradeDatabase,
        IsFingetAuthEnable,
        IsPinAuthEnable,
        DeviceId,
        IsInventorySyncActive,
        WebApiVersion,
        MinimumMobileAppVersion,
        IsAutoSyncRequested,
        PinAuthKey,
        AnyLinkedServerSelected,
        JobSortFilter,
        LoggedOutApp,
        ShowTutorial,
        IsDualPaymentEnable,
        IsClientConfigured,
        /// <summary>
        /// As the last member its implicit value is 41, so members appended after it leave all
        /// earlier values unchanged.
        /// </summary>
        sessionExpirationTime
    }
}
