/*
 * Fetches the bill summary for one location of an authenticated account.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IGetBillForLocationService
    {
        BillNetworkModel GetBillForLocation(string token, string username, string accountNo, int locationID, out NetworkServiceResult outResult);
    }
}
