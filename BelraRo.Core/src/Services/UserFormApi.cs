/*
 * Thin HTTP client for user forms. Each method builds a URL with URLHelper, sends a GET through
 * IBaseApi and deserializes the JSON body with Newtonsoft. On failure it returns null or an empty
 * list instead of throwing, so sync code can carry on.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class UserFormApi : IUserFormApi
    {
        private readonly IBaseApi _baseApi;

        public UserFormApi(IBaseApi baseApi)
        {
            _baseApi = baseApi;
        }

        public async Task<byte[]> GetLowestRowVersion()
        {
            try
            {
                var url = URLHelper.GetUserFormSyncLowestVersionUrl();
                var response = await _baseApi.GetRequestAsync(url);
                // Newtonsoft reads a base64 JSON string into the byte array; a JSON null body
                // yields null, the same result as the failure path.
                return JsonConvert.DeserializeObject<byte[]>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return null;
        }

        public async Task<IEnumerable<UserForm>> GetUserFormsByRowVersions(long rowVersion = 0)
        {
            try
            {
                // Row version 0 is passed into the URL like any other value; a null body or any
                // failure gives an empty list.
                var url = URLHelper.GetUserFormsByRowVersionUrl(rowVersion);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<IEnumerable<UserForm>>(await response.Content.ReadAsStringAsync());

                return result ?? new List<UserForm>(); ;
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }
            return new List<UserForm>();
        }

        public async Task<IEnumerable<UserForm>> GetUserForms(string userName)
        {
            try
            {
                var url = URLHelper.GetUserFormsByUsernameUrl(userName);
                var response = await _baseApi.GetRequestAsync(url);
                var result = JsonConvert.DeserializeObject<IEnumerable<UserForm>>(await response.Content.ReadAsStringAsync());

                return result ?? new List<UserForm>();
            }
            catch
            {
                // Unlike the other two methods, failures here are swallowed without being logged.
                return new List<UserForm>();
            }
        }
    }
}
