/*
 * Turns a rebate image's file name into an address string for fetching it.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IRebateImageNetworkService
    {
        string GetRebateImageAddress(string token, string username, string accountNo, string imageFilename, out NetworkServiceResult outResult);
    }
}
