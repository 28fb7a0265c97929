/*
 * Submits a payment with card or bank details, returning a success flag and a message.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IPayBillService
    {
        ResultWithMessageNetworkModel ProcessBillPayment(BillPaymentNetworkModel model, out NetworkServiceResult outResult);
    }
}
