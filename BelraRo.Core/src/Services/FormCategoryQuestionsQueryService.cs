/*
 * Keeps local tables of per-question queries, settings, user route groups and route groups in step
 * with server APIs. It also runs a question's stored query against the local database to produce
 * cascade lists, default values and grid queries. The row-version sync asks only for records newer
 * than the stored version, upserts them by id, saves the last version seen, and calls itself again
 * while the server returns more than one record. The other sync methods clear their table and
 * reload it in full; settings are cleared only when rows came back. Exceptions are logged and
 * swallowed, and lookups then return null or an empty string.
 */
namespace BelraRo.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BelraRo.Core.Interfaces;
    using BelraRo.Core.Interfaces.Api;
    using BelraRo.Core.Interfaces.Helpers;
    using BelraRo.Core.Interfaces.Repository;
    using BelraRo.Core.Interfaces.Services;
    using BelraRo.Core.Models;
    using BelraRo.Interfaces;
    using Newtonsoft.Json;

    public class FormCategoryQuestionsQueryService : ServiceBase, IFormCategoryQuestionsQueryService
    {
        private readonly IFormCategoryQuestionsQueryApi _formCategoryQuestionsQueryApi;
        private readonly IRouteGroupApi _routeGroupApi;
        private readonly IInsightsService _insightsService;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormCategoryQuestionsQueryRepository _formCategoryQuestionsQueryRepository;
        private readonly IFormCategoryRepository _formCategoryRepository;
        private readonly ISettingsRepository _settingsRepository;
        private readonly IUserRouteGroupRepository _userRouteGroupRepository;
        private readonly IRouteGroupRepository _routeGroupRepository;
        private readonly IDatabaseOperation _databaseOperation;
        private readonly IAppDatabase _appDatabase;
        /// <summary>
        /// Shared between a call and the recursive calls it makes, and kept across calls on the
        /// same instance. It is set true when more than one record comes back. It is set false only
        /// when exactly one record comes back whose version equals the one requested. In every
        /// other case it keeps its earlier value.
        /// </summary>
        private bool repeatCall;
        /// <summary>
        /// Version sent to the API in the current call; each call, recursive ones included,
        /// overwrites it.
        /// </summary>
        private long _rowVersion;

        public FormCategoryQuestionsQueryService(
                            IAppRepositoryManager appRepositoryManager,
                            IRowVersionsRepository rowVersionsRepository,
                            IFormCategoryQuestionsQueryRepository formCategoryQuestionsQueryRepository,
                            IFormCategoryRepository formCategoryRepository,
                            ISettingsRepository settingsRepository,
                            IUserRouteGroupRepository userRouteGroupRepository,
                            IRouteGroupRepository routeGroupRepository,
                            IDatabaseOperation databaseOperation,
                            IFormCategoryQuestionsQueryApi formCategoryQuestionsQueryApi,
                            IInsightsService insightsService,
                            IRouteGroupApi routeGroupApi,
                            IAppDatabase appDatabase) : base(appRepositoryManager)
        {
            this._rowVersionsRepository = rowVersionsRepository;
            this._formCategoryQuestionsQueryRepository = formCategoryQuestionsQueryRepository;
            this._formCategoryRepository = formCategoryRepository;
            this._settingsRepository = settingsRepository;
            _userRouteGroupRepository = userRouteGroupRepository;
            _routeGroupRepository = routeGroupRepository;
            _formCategoryQuestionsQueryApi = formCategoryQuestionsQueryApi;
            _insightsService = insightsService;
            _routeGroupApi = routeGroupApi;
            _databaseOperation = databaseOperation;
            _appDatabase = appDatabase;
        }

        /// <summary>
        /// The argument only works as a flag: when it is nonzero and a stored version row exists,
        /// the stored LastRwVersion is requested, not the argument itself. The default of 0 forces
        /// a full fetch, which replaces the whole table if any records come back. Recursive calls
        /// pass the version that was just saved, so the stored value and the argument agree.
        /// </summary>
        public async Task SyncFormCategoryQuestionsQueryByRowVersion(long rowVersion = 0)
        {
            try
            {
                // Versions are stored one row per table, keyed by the table name.
                var datamodel = await this._rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("FormCategoryQuestionsQuery"));
                if (datamodel != null && rowVersion != 0)
                {
                    _rowVersion = datamodel.LastRwVersion;
                }
                else
                {
                    _rowVersion = 0;
                }

                DebugLog.WriteLine("FormCategoryQuestionsQuery | ROW VERSION | FOR API CALL | " + this._rowVersion.ToString());
                var formCategoryQuestionsQueries = await this._formCategoryQuestionsQueryApi.GetFormCategoryQuestionsQueryByRowVersion(this._rowVersion);
                // Exactly one record carrying the requested version means the server only echoed
                // the boundary record, so there is nothing newer to page through. The byte array
                // is read as Int64 with BitConverter, which uses the machine's byte order.
                if (formCategoryQuestionsQueries != null && formCategoryQuestionsQueries.Count() == 1)
                {
                    if (BitConverter.ToInt64(formCategoryQuestionsQueries.FirstOrDefault().RwVersion, 0) == this._rowVersion)
                    {
                        repeatCall = false;
                    }
                }
                else if (formCategoryQuestionsQueries != null && formCategoryQuestionsQueries.Count() > 1)
                {
                    // More than one record may mean more pages remain, so a follow-up call is
                    // allowed at the end.
                    repeatCall = true;
                }

                List<long> rwVersions = new List<long>();
                // A full fetch clears the table only after rows arrive, so an empty or failed
                // response does not wipe local data.
                if (_rowVersion == 0 && formCategoryQuestionsQueries != null && formCategoryQuestionsQueries.Any())
                {
                    await this._formCategoryQuestionsQueryRepository.DeleteAllAsync();
                }

                // Returns before any version is saved, so the stored version stays as it was.
                if (formCategoryQuestionsQueries == null || (formCategoryQuestionsQueries != null && !formCategoryQuestionsQueries.Any()))
                {
                    DebugLog.WriteLine("FormCategoryQuestionsQuery | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("FormCategoryQuestionsQuery | TOTAL COUNT | " + formCategoryQuestionsQueries.Count().ToString());
                // All local rows are loaded once and matched in memory with List.Find, not queried
                // once per record.
                var formCategoryQuestionsQueryData = await this._formCategoryQuestionsQueryRepository.AllAsync();
                foreach (var ex in formCategoryQuestionsQueries)
                {
                    try
                    {
                        var questionQueryModel = new FormCategoryQuestionsQuery
                        {
                            FormCategoryQuestionQueryId = ex.FormCategoryQuestionQueryId,
                            FormCategoryQuestionsId = ex.FormCategoryQuestionsId,
                            FormCategoryQuestion = ex.FormCategoryQuestion,
                            Query = ex.Query,
                            DefaultInd = ex.DefaultInd == null ? false : ex.DefaultInd,
                            RwVersion = ex.RwVersion
                        };

                        var existData = formCategoryQuestionsQueryData.Find(x => x.FormCategoryQuestionQueryId == questionQueryModel.FormCategoryQuestionQueryId);
                        if (existData != null)
                        {
                            // If either version is null, the existing row is left unchanged. This
                            // covers rows inserted by SyncData, which carry no version.
                            if (existData.RwVersion != null && questionQueryModel.RwVersion != null)
                            {
                                var rwVersionValueNew = BitConverter.ToInt64(questionQueryModel.RwVersion, 0);
                                var rwVersionValue = BitConverter.ToInt64(existData.RwVersion, 0);
                                // Rows whose version has not changed are skipped, so re-fetching
                                // the boundary record writes nothing.
                                if (rwVersionValueNew != rwVersionValue)
                                {
                                    await _formCategoryQuestionsQueryRepository.UpdateAsync(questionQueryModel);
                                }
                            }
                        }
                        else
                        {
                            await _formCategoryQuestionsQueryRepository.InsertAsync(questionQueryModel);
                        }

                        // Versions are kept in API order and never sorted, so the last record's
                        // version becomes the saved one. For example, records at 10, 12 and 15
                        // save 15, and the next request starts from 15.
                        if (questionQueryModel.RwVersion != null)
                        {
                            var time = BitConverter.ToInt64(questionQueryModel.RwVersion, 0);
                            rwVersions.Add(time);
                        }
                    }
                    catch (Exception ex2)
                    {
                        // A failed record is logged and skipped. Its version is not collected if
                        // the failure came before this point.
                        DebugLog.WriteLine(ex2.Message);
                    }
                }

                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("FormCategoryQuestionsQuery | Last Row Version | : " + lastRwVersion.ToString());
                }

                // Zero means no version was collected, and the stored version is left alone.
                if (lastRwVersion != 0)
                {
                    await this._rowVersionsRepository.AddOrUpdateRowVersion("FormCategoryQuestionsQuery", lastRwVersion);
                }

                rwVersions.Clear();
                rwVersions = null;

                // Example: a request from 0 returns three records up to 15, so it recurses. The
                // next request, from 15, returns only record 15, which sets repeatCall false and
                // ends the chain. The inequality check also stops recursion if repeatCall stays
                // true but no newer version arrived.
                if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                {
                    await this.SyncFormCategoryQuestionsQueryByRowVersion(lastRwVersion);
                }
            }
            catch (Exception ex)
            {
                // The inner exception message is logged too, and the exception is reported. The
                // method then returns normally, so callers cannot tell that it failed.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the table from scratch, one API call per local category using its ServerId.
        /// RwVersion is not copied, so these rows have a null version and are never updated by the
        /// row-version sync. The stored row version is not touched. If a later category fails, the
        /// categories loaded before it stay, and the rest are missing.
        /// </summary>
        public async Task SyncData()
        {
            try
            {
                await this._formCategoryQuestionsQueryRepository.DeleteAllAsync();
                var categories = await _formCategoryRepository.AllAsync();
                foreach (var item in categories)
                {
                    var questionQueryData = await _formCategoryQuestionsQueryApi.GetFormCategoryQuestionsQuery(item.ServerId);
                    if (questionQueryData != null && questionQueryData.Any())
                    {
                        await this._formCategoryQuestionsQueryRepository.InsertAllAsync(questionQueryData.Select(formCategoryQuestionsQuery => new FormCategoryQuestionsQuery
                        {
                            FormCategoryQuestionQueryId = formCategoryQuestionsQuery.FormCategoryQuestionQueryId,
                            FormCategoryQuestionsId = formCategoryQuestionsQuery.FormCategoryQuestionsId,
                            FormCategoryQuestion = formCategoryQuestionsQuery.FormCategoryQuestion,
                            Query = formCategoryQuestionsQuery.Query,
                            DefaultInd = formCategoryQuestionsQuery.DefaultInd == null ? false : formCategoryQuestionsQuery.DefaultInd
                        }));
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// Takes the first row for the question whatever its DefaultInd. Returns an empty string
        /// when no row exists or the lookup throws.
        /// </summary>
        public async Task<string> GetQueryForResultData(int QuestionId)
        {
            string Query = string.Empty;
            try
            {
                var questionQueryData = await _formCategoryQuestionsQueryRepository.FirstOrDefaultAsync(x => x.FormCategoryQuestionsId == QuestionId);
                Query = questionQueryData != null ? questionQueryData.Query : string.Empty;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }

            return Query;
        }

        /// <summary>
        /// Uses only rows with DefaultInd false. The stored query text is filled in from the form,
        /// category and sort order by GetFormattedExecutableQuery and then run on the local
        /// database. Returns null when the form is null, no query is stored, or anything throws.
        /// </summary>
        public async Task<List<SqlQueryResult>> GetCascadeValues(FormSubmission form, FormSubmissionCategory submissionCategory, int questionId, int sortOrder = 0)
        {
            try
            {
                if (form == null)
                {
                    return null;
                }

                List<SqlQueryResult> queryResults = null;
                // Takes the first matching row only; any further non-default queries for the same
                // question are ignored.
                var questionQueryData = await _formCategoryQuestionsQueryRepository.FirstOrDefaultAsync(x => x.FormCategoryQuestionsId == questionId && x.DefaultInd == false);
                if (questionQueryData != null && !string.IsNullOrEmpty(questionQueryData.Query))
                {
                    var queryForConversion = questionQueryData.Query;
                    DebugLog.WriteLine("[QUERY] is | " + queryForConversion);

                    var queryForResult = await _databaseOperation.GetFormattedExecutableQuery(form, submissionCategory, queryForConversion, sortOrder);
                    queryResults = _appDatabase.ExecuteSql<SqlQueryResult>(queryForResult);
                }
                else
                {
                    DebugLog.WriteLine("[QUERY] is null or empty");
                }

                return queryResults;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Mirror of GetCascadeValues for rows with DefaultInd true. Only the Result column of the
        /// first result row is kept. Every failure path gives an empty string.
        /// </summary>
        public async Task<string> GetDefaultValue(FormSubmission form, FormSubmissionCategory submissionCategory, int questionId, int sortOrder = 0)
        {
            try
            {
                if (form == null)
                {
                    return string.Empty;
                }

                string defaultResult = string.Empty;
                var questionQueryData = await _formCategoryQuestionsQueryRepository.FirstOrDefaultAsync(x => x.FormCategoryQuestionsId == questionId && x.DefaultInd == true);
                if (questionQueryData != null && !string.IsNullOrEmpty(questionQueryData.Query))
                {
                    var queryForConversion = questionQueryData.Query;
                    var queryForResult = await _databaseOperation.GetFormattedExecutableQuery(form, submissionCategory, queryForConversion, sortOrder);
                    var queryResults = _appDatabase.ExecuteSql<SqlQueryResult>(queryForResult);
                    // An empty result set leaves the default as an empty string, not null.
                    if (queryResults != null && queryResults.Count > 0)
                    {
                        defaultResult = queryResults[0].Result;
                        DebugLog.WriteLine("Default Value is | " + defaultResult);
                    }
                }

                return defaultResult;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Fetches the query through GetQueryForResultData, which ignores DefaultInd, and formats
        /// it with the grid formatter instead of the executable one. An empty query is returned
        /// unformatted. Exceptions from the formatter are not caught here.
        /// </summary>
        public async Task<string> GetFormCategoryQuestionsQuery(FormSubmission form, FormSubmissionCategory formCategory, int questionId)
        {
            string sqlQuery = await GetQueryForResultData(questionId);
            if (!string.IsNullOrEmpty(sqlQuery))
            {
                sqlQuery = _databaseOperation.GetFormattedGridQuestionQuery(form, formCategory, sqlQuery);
                DebugLog.WriteLine("DataGrid Query : " + sqlQuery);
            }

            return sqlQuery;
        }

        public async Task SyncSettingsData()
        {
            try
            {
                // The SQL text is sent to the server API and not run locally. Only these four keys
                // are stored.
                var sqlQuery = "Select [Key],[Value] " +
                               "from Settings s " +
                               "WHERE s.[Key] in " +
                               "('FormStripJob', " +
                                "'InvMobileAllowCounts', " +
                                "'InvMobileAllowPickTickets', " +
                                "'DuplicateCategoryCaption')";

                var settingsData = await _formCategoryQuestionsQueryApi.GetSettingsTableDataAsync(sqlQuery);
                // A failed fetch returns an empty list, so the settings are cleared only when rows
                // came back.
                if (settingsData.Count == 0)
                {
                    return;
                }
                // Rows are inserted one by one after the clear, so a failed insert drops just that
                // key.
                await _settingsRepository.DeleteAllAsync();

                foreach (var item in settingsData)
                {
                    try
                    {
                        var settingsModel = new Settings
                        {
                            Key = item.Key,
                            Value = item.Value
                        };

                        await _settingsRepository.InsertAsync(settingsModel);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        public async Task SyncUserRouteGroupData()
        {
            try
            {
                // The local table is cleared before the fetch, so a failed API call or
                // deserialization leaves it empty. Unlike the other syncs, failures here are only
                // logged, not reported.
                await _userRouteGroupRepository.DeleteAllAsync();
                string queryForResult = "SELECT * FROM UserRouteGroup";
                var result = await _formCategoryQuestionsQueryApi.GetFormCategoryQuestionsQueryResultData(queryForResult);
                // The API returns a JSON string. A null list from deserialization throws in the
                // loop and is caught below.
                var userRouteGroup = JsonConvert.DeserializeObject<List<UserRouteGroup>>(result);

                foreach (var item in userRouteGroup)
                {
                    try
                    {
                        // Only UserId and Name are copied into the new row.
                        var userRouteGroupModel = new UserRouteGroup
                        {
                            UserId = item.UserId,
                            Name = item.Name
                        };

                        await _userRouteGroupRepository.InsertAsync(userRouteGroupModel);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
            }
        }

        public async Task SyncRouteGroupData()
        {
            try
            {
                // Cleared before the fetch, so a failed fetch leaves the table empty. Only Name,
                // CompanyId and FormsId are copied for each group.
                await _routeGroupRepository.DeleteAllAsync();
                var routeGroupData = await _routeGroupApi.GetAllRouteGroupAsync(0);
                foreach (var item in routeGroupData)
                {
                    try
                    {
                        var routeGroupModel = new RouteGroup
                        {
                            Name = item.Name,
                            CompanyId = item.CompanyId,
                            FormsId = item.FormsId
                        };

                        await _routeGroupRepository.InsertAsync(routeGroupModel);
                    }
                    catch (Exception ex)
                    {
                        // A failed insert drops that group and the loop moves on.
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // As in SyncUserRouteGroupData, the error is only logged and not reported.
                DebugLog.WriteLine(ex.Message);
                DebugLog.WriteLine(ex.InnerException?.Message);
            }
        }
    }
}
