using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace BelraRo.Core.Services
{
    public class UserFormCategoryApi : IUserFormCategoryApi
    {
        private readonly IBaseApi _baseApi;

        public UserFormCategoryApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }


        /// <summary>
        /// On a request or parse failure the message is logged and an empty list returned. Callers
        /// never get null, but they cannot tell a failure from a form with no categories.
        /// </summary>
        public async Task<IList<UserFormCategory>> GetAllUserFormCategoriesByUserformServerId(int serverId)
        {
            try
            {
                var url = URLHelper.GetUserFormCategoryByUserFormIdUrl(serverId);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<IList<UserFormCategory>>(await response.Content.ReadAsStringAsync());

                return result ?? new List<UserFormCategory>();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return new List<UserFormCategory>();
        }

        /// <summary>
        ///  As per the client release notes, there will be one global category and global content for all existing users
        ///  so now not passing UFId while fetching the data
        ///  created new API to get user form category data
        /// </summary>
        /// <returns></returns>
        public async Task<IList<UserFormCategory>> GetAllUserFormCategory_V2()
        {
            // No user form id is sent here. A failure still gives an empty list rather than null.
            try
            {
                var url = URLHelper.GetAllUserFormCategoryUrl();
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<IList<UserFormCategory>>(await response.Content.ReadAsStringAsync());

                return result ?? new List<UserFormCategory>();
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return new List<UserFormCategory>();
        }
    }
}
