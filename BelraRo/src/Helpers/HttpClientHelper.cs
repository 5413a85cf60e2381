/*
 * Hands out an HttpClient that bypasses the iOS background-session check, fetching the platform's
 * registered IHttpClientServiceProvider through the Xamarin.Forms DependencyService on each call.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using BelraRo.Core;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Interfaces;
using Xamarin.Forms;

[assembly: InternalsVisibleTo("BelraRo.Core.UnitTests")]
namespace BelraRo.Helpers
{
    public class HttpClientHelper : IHttpClientHelper
    {
        public HttpClientHelper()
        {
        }

        public HttpClient GetHttpClientWithBypassIOSBackgroundSessionCheck()
        {
            return DependencyService.Get<IHttpClientServiceProvider>().GetHttpClientWithBypassIOSBackgroundSessionCheck();
        }
    }
}
