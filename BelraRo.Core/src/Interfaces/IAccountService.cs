/*
 * Contract for validating stored or supplied credentials; CheckUserAuthorization returns an HTTP
 * status code and defaults both arguments to empty strings.
 */
using System.Net;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IAccountService
    {
        Task<bool> AreStoredCredentialsValid();

        Task<bool> AreUserCredentialsValid(string userName, string password);

        Task<HttpStatusCode> CheckUserAuthorization(string userName = "", string password = "");
    }
}
