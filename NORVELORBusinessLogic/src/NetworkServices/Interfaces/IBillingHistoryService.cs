/*
 * Lists an account's billing history for an authenticated user, reporting call status through
 * outResult.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IBillingHistoryService
    {
        IList<BillingHistoryRecordNetworkModel> GetBillingHistory(string token, string username, string accountNo, out NetworkServiceResult outResult);
    }
}
