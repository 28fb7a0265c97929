/*
 * Submits a payment against a saved profile, returning a success flag and a message.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IPayBillWithProfileService
    {
        ResultWithMessageNetworkModel ProcessBillPayment(BillPaymentWithProfileNetworkModel model, out NetworkServiceResult outResult);
    }
}
