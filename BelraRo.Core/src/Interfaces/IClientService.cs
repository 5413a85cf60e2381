/*
 * Declares client login steps: finding a client by access code, validating that code against a
 * UserAuth, checking for a first login and storing client data.
 */
using BelraRo.Core.Models;
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces
{
    public interface IClientService
    {
        Task<Client> GetClientUrl(string accessCode);
        bool IsFirstTimeLogIn();
        void ManageClientData(UserAuth userAuth, Client client);
        Task<bool> IsAccessCodeValid(UserAuth userAuth, Client client);
        Task<Client> AccessCodeValidation(UserAuth userAuth);

    }
}
