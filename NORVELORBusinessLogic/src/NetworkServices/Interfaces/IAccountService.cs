/*
 * Fetches account details for one user; call status is returned through outResult.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IAccountService
    {
        AccountInfoNetworkModel GetAccountInfo(string token, string username, string accountNo, out NetworkServiceResult outResult);
    }
}
