/*
 * Declares a synchronous login check that returns a bool for a username and password.
 */
namespace BelraRo.Core.Interfaces
{
    public interface ILoginService
    {
        bool Login(string userName, string password);
    }
}
