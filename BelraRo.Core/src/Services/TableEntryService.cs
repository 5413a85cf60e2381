/*
 * Pulls table data from a backend and writes it into the local database as raw SQL.
 * SyncAllTableEntryItems downloads one Base64 payload per active table, decodes it, and runs each
 * statement separated by the ##SQLEND## marker. SyncAllTableEntriesByRowVersion asks the sync
 * helper which active tables need work and hands each one to AddTableEntries. AddTableEntries
 * fetches rows newer than a known row version, stages them in a "<name>_temp" table, merges them
 * into the main table, stores the newest row version, and calls itself again while the server
 * reports remaining rows. The _rowVersion field carries the version between these steps, so
 * overlapping calls would share it; errors are logged and swallowed at each level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Interfaces;

namespace BelraRo.Core.Services
{
	public class TableEntryService : ServiceBase, ITableEntryService
	{
		private readonly IAppDatabase _appDatabase;
		private readonly ITableEntryApi _tableEntryApi;
		private readonly ISettingService _settingService;
		private readonly IInsightsService _insightsService;
		private readonly IRowVersionsRepository _rowVersionsRepository;
		private readonly ITableListRepository _tableListRepository;
		private readonly IImageContainer _imageContainer;
		private readonly IAppSyncHelper _appSyncHelper;
		/// <summary>
		/// Row version sent on the current AddTableEntries request, taken from the stored
		/// RowVersions record or from the server's lowest version. If neither source yields a
		/// value, the value left from the previous table is used.
		/// </summary>
		private long _rowVersion;


		public TableEntryService(IAppRepositoryManager appRepositoryManager,
			IAppDatabase appDatabase,
			IRowVersionsRepository rowVersionsRepository,
			ITableListRepository tableListRepository,
			ITableEntryApi tableEntryApi,
			ISettingService settingService,
			IImageContainer imageContainer,
			IInsightsService insightsService,
			IAppSyncHelper appSyncHelper) : base(appRepositoryManager)
		{
			_rowVersionsRepository = rowVersionsRepository;
			_tableListRepository = tableListRepository;
			_appDatabase = appDatabase;
			_tableEntryApi = tableEntryApi;
			_settingService = settingService;
			_imageContainer = imageContainer;
			_insightsService = insightsService;
			_appSyncHelper = appSyncHelper;
		}

		public async Task SyncAllTableEntryItems()
		{
			try
			{
				List<TableList> result = new List<TableList>();

				var activeAppPreference = Convert.ToInt32(_settingService?.GetPreferences(AppPreferences.ClientAppVersion));

				result = _tableListRepository.GetActiveTables();

				foreach (var table in result)
				{
					//make an api call to backend to get all the tableEntries
					var tableEntries = await _tableEntryApi.GetTableEntriesByTableName(table.Name);

					if (!string.IsNullOrEmpty(tableEntries))
					{
						// Convert.FromBase64String rejects quote characters, so any quotes in the
						// payload are removed before decoding.
						if (tableEntries.Contains("\""))
						{
							tableEntries = tableEntries.Replace("\"", "");
						}
						byte[] data = Convert.FromBase64String(tableEntries);
						tableEntries = _imageContainer.Base64ToString(data);

						//foreach table, split all the entries with ##SQLEND## and loop
						var tables = tableEntries.Split(new[] { "##SQLEND##" }, StringSplitOptions.RemoveEmptyEntries).Where(a => !string.IsNullOrEmpty(a));
						// Splitting drops empty chunks, so "A;##SQLEND##B;##SQLEND##" yields
						// exactly two statements.
						foreach (var singleTable in tables)
						{
							// Each statement has its own try, so one failing statement does not
							// stop the rest of the payload for that table.
							try
							{
								_appDatabase.ExecuteSql(singleTable);
							}
							catch (Exception ex)
							{
								DebugLog.WriteLine(ex.Message);
							}
						}

					}
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
			}
		}


		public async Task SyncAllTableEntriesByRowVersion(long rowVersion = 0, List<TableDataMaxRowVersion> response = null)
		{

			try
			{
				//get tables list
				List<TableList> tableList = _tableListRepository.GetActiveTables();
				List<TableDataMaxRowVersion> tableEntryPageableResponse = response;

				foreach (var table in tableList)
				{
					try
					{
						if (table != null)
						{
							// The break ends the whole loop, so tables after one with an empty
							// name are not synced in this pass. A null table is not caught here
							// and fails on table.Name below, which the inner catch logs.
							if (string.IsNullOrEmpty(table.Name))
							{
								break;
							}
						}
						// SyncTable compares the supplied max-row-version list against this table
						// to decide whether it needs fetching.
						if (await _appSyncHelper.SyncTable(tableEntryPageableResponse, table.Name))
						{
							await AddTableEntries(table);
						}
					}
					catch (Exception ex)
					{
						DebugLog.WriteLine(ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
			}
		}

		public async Task AddTableEntries(TableList table)
		{
			try
			{
				DebugLog.WriteLine("-------------------------------------------");
				DebugLog.WriteLine($"----------- {table.Name} -----------");
				DebugLog.WriteLine("-------------------------------------------");

				// A stored row version resumes from where the last sync of this table stopped;
				// without one, the server's lowest version is the starting point.
				var rowVersions = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals(table.Name));
				if (rowVersions != null)
				{
					DebugLog.WriteLine("Record | " + _rowVersion);
					_rowVersion = rowVersions.LastRwVersion;
				}
				else
				{
					var lowestRowVersion = await _tableEntryApi.GetLowestRowVersion(table.Name);
					if (lowestRowVersion != null)
					{
						// The server returns the version as bytes, and the first eight are read as
						// an Int64 in the machine's byte order.
						_rowVersion = BitConverter.ToInt64(lowestRowVersion, 0);
						DebugLog.WriteLine("lowestRowVersion | " + _rowVersion);
					}
				}
				DebugLog.WriteLine("TableList | ROW VERSION | FOR API CALL | " + _rowVersion);

				var entry = await _tableEntryApi.GetTableEntriesByRowVersion(table.Name, _rowVersion);
				// An empty insert query means nothing newer than _rowVersion exists. No row
				// version is saved and no further call is made for this table.
				if (string.IsNullOrEmpty(entry.InsertQuery))
				{
					DebugLog.WriteLine("TableList | NO RECORDS... SO GO FOR NEXT API CALL...");
					return;
				}

				#region Execute query to TABLE
				string finalQuery = string.Empty;
				finalQuery = entry.InsertQuery.Replace("\"", "");

				// Redirects every "INSERT INTO <name>" in the query to the staging table, so
				// "INSERT INTO Orders ..." becomes "INSERT INTO Orders_temp ...".
				var tempTable = $"{table.Name}_temp";
				var tempQuery = finalQuery.Replace("INSERT INTO " + table.Name, "INSERT INTO " + tempTable);


				// A failed staging insert is only logged, and the merge below then works with
				// whatever the temp table already holds.
				try
				{
					DebugLog.WriteLine("Inserting data to Temp Table " + tempTable);
					DebugLog.WriteLine("Query Executing insert data to temp table");
					await _appDatabase.ExecuteSqlQueryAsync(tempQuery);
				}
				catch (Exception ex)
				{
					DebugLog.WriteLine(ex.Message);
				}

				var countQuery = "Select Count(*) As Result From " + table.Name;
				DebugLog.WriteLine("Query Executing : " + countQuery);
				var count = await _appDatabase.ExecuteSqlQueryAsync<CountResult>(countQuery);
				DebugLog.WriteLine("Query Result Count : " + count.Count);


				// An empty main table takes the server query directly, and the temp table is
				// cleared afterwards.
				if (count != null && count[0].Result == 0)
				{
					try
					{
						DebugLog.WriteLine("Inserting data to Main Table " + table.Name);
						DebugLog.WriteLine("Query Executing insert data to main table");
						await _appDatabase.ExecuteSqlQueryAsync(finalQuery);
						var deleteQuery = "DELETE FROM " + tempTable;
						DebugLog.WriteLine("Query Executing : " + deleteQuery);
						await _appDatabase.ExecuteSqlQueryAsync(deleteQuery);
					}
					catch (Exception ex)
					{
						DebugLog.WriteLine(ex.Message);
					}
				}
				else
				{

					// Counts staged Ids that already exist in the main table; when there are none,
					// a plain insert is enough.
					var checkAndResolveQuery = "Select Count(*) As Result From " + table.Name + " where Id IN (Select Id from " + tempTable + ")";
					DebugLog.WriteLine("Query Executing : " + checkAndResolveQuery);
					var checkAndResolveQuerycount = await _appDatabase.ExecuteSqlQueryAsync<CountResult>(checkAndResolveQuery);
					if (checkAndResolveQuerycount != null && checkAndResolveQuerycount[0].Result == 0)
					{
						try
						{
							DebugLog.WriteLine("Inserting data to Main Table " + table.Name);
							DebugLog.WriteLine("Query Executing insert data to main table");
							await _appDatabase.ExecuteSqlQueryAsync(finalQuery);
							var deleteQuery = "DELETE FROM " + tempTable;
							DebugLog.WriteLine("Query Executing : " + deleteQuery);
							await _appDatabase.ExecuteSqlQueryAsync(deleteQuery);
						}
						catch (Exception ex)
						{
							DebugLog.WriteLine(ex.Message);
						}
					}
					else
					{
						try
						{
							// With overlapping Ids, the matching main-table rows are deleted and
							// the whole temp table is copied in, so incoming rows replace local
							// ones. "Select *" needs the temp and main tables to share column
							// order.
							var query = "SELECT Id As Result FROM " + tempTable + " WHERE Id IN (SELECT Id from " + table.Name + ")";
							DebugLog.WriteLine("Query Executing : " + query);
							var ids = await _appDatabase.ExecuteSqlQueryAsync<SqlQueryResult>(query);
							if (ids != null)
							{
								if (ids.Count > 0)
								{
									var deleteQuery = "DELETE FROM " + table.Name + " WHERE Id IN (SELECT Id from " + tempTable + ")";
									await _appDatabase.ExecuteSqlQueryAsync(deleteQuery);
								}
							}
							var insertQuery = "Insert into " + table.Name + " Select * from " + tempTable;
							DebugLog.WriteLine("Query : " + insertQuery);
							DebugLog.WriteLine("Query Executing : " + insertQuery);
							await _appDatabase.ExecuteSqlQueryAsync(insertQuery);

							// Clearing the staging table leaves it empty for the next page or the
							// next sync.
							var tempDeleteQueryt = "DELETE FROM " + tempTable;
							DebugLog.WriteLine("Query Executing : " + tempDeleteQueryt);
							await _appDatabase.ExecuteSqlQueryAsync(tempDeleteQueryt);
						}
						catch (Exception ex)
						{
							DebugLog.WriteLine(ex.Message);
						}
					}
				}

				#endregion



				var latestRowVersion = (long)0;
				// Reads every RwVersion and takes the last row returned as the newest version. The
				// query has no ORDER BY, so this depends on the order the database returns rows
				// in.
				var rowVersionQuery = "Select RwVersion As Result From " + table.Name;
				DebugLog.WriteLine("RowVersion Query | : " + rowVersionQuery);
				var rwVersionRes = await _appDatabase.ExecuteSqlQueryAsync<RowVersionResult>(rowVersionQuery);
				latestRowVersion = Convert.ToInt64(rwVersionRes[rwVersionRes.Count - 1].Result);
				DebugLog.WriteLine("TableList | Last Row Version | : " + latestRowVersion);

				// A zero result is not stored, so an earlier saved version is never overwritten
				// with zero.
				if (latestRowVersion != 0)
				{
					//add to RowVersions table, so that we can udpate in the future for rownwards syncing 
					await _rowVersionsRepository.AddOrUpdateRowVersion(table.Name, latestRowVersion);
				}

				//if API clal has more data, then call again for the same table until Remaining item is reached to ZERO
				if (entry.Remaining != 0 && latestRowVersion != _rowVersion)
				{
					//call method again to get the requied data
					await AddTableEntries(table);
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
			}
		}


		/// <summary>
		/// Deletes rows whose IsActive is '0' from every listed table, active or not. The catch
		/// sits outside the loop, so one failing table stops the rest.
		/// </summary>
		public async Task DeleteAllInActiveRecords()
		{
			try
			{
				var activeOrInactiveTables = await _tableListRepository.AllAsync();
				foreach (var table in activeOrInactiveTables)
				{
					if (table != null)
					{
						string temQuery = string.Empty;

						temQuery = "DELETE FROM " + table.Name + " WHERE IsActive = '0' ";
						DebugLog.WriteLine(temQuery);

						_appDatabase.ExecuteSql(temQuery);
					}
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Splits the comma-separated Fields into column names and passes them, with the job number
		/// and user id, to ExecuteLookupSql. The result is sorted with SqlQueryResult's default
		/// comparison. A null entity or any exception returns the list as it stands, empty when the
		/// lookup did not complete.
		/// </summary>
		public List<SqlQueryResult> GetTableItemsFromQuestionTableListEntity(QuestionTableList questionTableListEntity, string jobNumber, string userId)
		{
			List<SqlQueryResult> items = new List<SqlQueryResult>();
			try
			{
				if (questionTableListEntity != null)
				{
					DebugLog.WriteLine("Table Name : " + questionTableListEntity.Name);
					DebugLog.WriteLine("Question ID : " + questionTableListEntity.QuestionId);
					DebugLog.WriteLine("Fileds/Properties : " + questionTableListEntity.Fields);
					DebugLog.WriteLine("Job Number : " + jobNumber);
					DebugLog.WriteLine("User ID : " + userId);

					var fields = questionTableListEntity.Fields.Split(',');
					var tableName = questionTableListEntity.Name;
					items = _appDatabase.ExecuteLookupSql(tableName, fields.ToArray(), jobNumber, userId).ToList();
					items.Sort();
					return items;
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
			}
			return items;
		}
	}
}
