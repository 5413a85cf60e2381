/*
 * Declares one factory method that returns an HttpClient instance.
 */
using System.Net.Http;

namespace BelraRo.Core.Interfaces.Helpers
{
    public interface IHttpClientHelper
    {
        HttpClient GetHttpClientWithBypassIOSBackgroundSessionCheck();
    }
}
