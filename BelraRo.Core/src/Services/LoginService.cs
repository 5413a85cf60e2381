using System.Threading.Tasks;
using BelraRo.Core.Interfaces;

namespace BelraRo.Core.Services
{
    public class LoginService : ILoginService
    {
        private readonly IAccountService _accountService;

        public LoginService(IAccountService accountService)
        {
            _accountService = accountService;
        }

        /// <summary>
        /// Blocks until the server has checked the credentials; runs off the caller's context.
        /// </summary>
        public bool Login(string userName, string password)
        {
            return Task.Run(() => _accountService.AreUserCredentialsValid(userName, password)).Result;
        }
    }
}
