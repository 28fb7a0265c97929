/*
 * Lists the saved payment profiles for one location of an authenticated account.
 */
using NORVELOR.BusinessLogic.NetworkModels;
using System.Collections.Generic;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IGetPaymentProfilesService
    {
        List<PaymentProfileNetworkModel> GetPaymentProfiles(string token, string username, string accountNo, int locationID, out NetworkServiceResult outResult);
    }
}
