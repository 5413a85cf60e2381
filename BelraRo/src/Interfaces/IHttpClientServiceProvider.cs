/*
 * Single member that returns an HttpClient for callers to use.
 */
using System.Net.Http;

namespace BelraRo.Interfaces
{
    public interface IHttpClientServiceProvider
    {
        HttpClient GetHttpClientWithBypassIOSBackgroundSessionCheck();
    }
}
