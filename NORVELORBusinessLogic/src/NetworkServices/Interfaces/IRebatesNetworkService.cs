/*
 * Lists the rebate claims tied to one location of an authenticated account.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IRebatesNetworkService
    {
        IList<RebateNetworkModel> GetMyRebates(string token, string username, string accountNo, int locationId, out NetworkServiceResult outResult);
    }
}
