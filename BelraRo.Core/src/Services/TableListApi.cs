/*
 * Calls the backend's table-list endpoints through IBaseApi and deserializes the JSON replies with
 * Newtonsoft.Json. Neither method throws: failures are logged and turned into null for the lowest
 * row version, or into an empty list for the table list.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
	public class TableListApi : ITableListApi
	{
		private readonly IBaseApi _baseApi;

		public TableListApi(IBaseApi baseApi)
		{
			_baseApi = baseApi;
		}

		public async Task<byte[]> GetLowestRowVersion()
		{
			byte[] result;
			try
			{
				string url = URLHelper.GetTableListSyncLowestVersionUrl();

				//make call
				var response = await _baseApi.GetRequestAsync(url);

				//get content and deserialize it to strings
				var content = await response.Content.ReadAsStringAsync();
				// Json.NET reads a Base64 JSON string into a byte array.
				result = JsonConvert.DeserializeObject<byte[]>(content);
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
				result = null;
			}
			return result;
		}

		/// <summary>
		/// The rowVersion, 0 by default, is placed into the URL that URLHelper builds.
		/// </summary>
		public async Task<IList<Models.TableList>> GetAllTableListEntities(long rowVersion = 0)
		{
			IList<Models.TableList> result;
			try
			{
				//get url for table list
				string url = URLHelper.GetTableListUrl(rowVersion);

				//make call
				var response = await _baseApi.GetRequestAsync(url);

				//get content and deserialize it to strings
				var content = await response.Content.ReadAsStringAsync();
				// A "null" body becomes an empty list, so callers always get a list back.
				result = JsonConvert.DeserializeObject<IList<Models.TableList>>(content) ?? new List<Models.TableList>();
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
				result = new List<Models.TableList>();
			}
			return result;
		}
	}
}
