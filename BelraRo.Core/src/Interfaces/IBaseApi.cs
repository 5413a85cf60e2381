using System.Net.Http;
using System.Threading.Tasks;
using BelraRo.Core.Models;

namespace BelraRo.Core.Interfaces
{
    /// <summary>
    /// IBase API interface that consists of methods for every api.
    /// </summary>
    public interface IBaseApi
    {
        /// <summary>
        /// Call the GET request
        /// </summary>
        /// <param name="uri">URI.</param>
        Task<HttpResponseMessage> GetRequestAsync(string uri);
        /// <summary>
        /// Call the POST request
        /// </summary>
        /// <returns>The request.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="strItems">String items.</param>
        Task<HttpResponseMessage> PostRequestAsync(string uri, string strItems);
        /// <summary>
        /// Call the PUT request.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="strItems">String items.</param>
        Task<HttpResponseMessage> PutRequestAsync(string uri, string strItems);
        /// <summary>
        /// Call the POST request
        /// </summary>
        /// <returns>The wait and retry asynchronous.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="strItems">String items.</param>
        Task<HttpResponseMessage> PostWaitAndRetryAsync(string uri, string strItems);

        /// <summary>
        /// Turns an access code into the client record holding its service address.
        /// </summary>
        Task<Client> GetClientUrl(string code);

        /// <summary>
        /// Result tells whether the client's service is reachable at all, regardless of
        /// credentials.
        /// </summary>
        Task<bool> IsClientAccessable();
        

        /// <summary>
        /// This checks client url if available using the VERSIONING endpoint
        /// </summary>
        Task<decimal> GetCurrentVersion();
    }
}
