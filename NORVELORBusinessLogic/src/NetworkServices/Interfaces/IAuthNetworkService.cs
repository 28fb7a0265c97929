/*
 * Signs a user in with a username and password.
 */
namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IAuthNetworkService
    {
        AuthLoginResult Login(string username, string password, out NetworkServiceResult outResult);
    }
}
