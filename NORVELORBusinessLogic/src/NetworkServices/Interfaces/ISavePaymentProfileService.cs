/*
 * Contract for saving a payment method; the call outcome is returned separately through the out
 * parameter.
 */
namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface ISavePaymentProfileService
    {
        NetworkModels.ResultWithMessageNetworkModel SavePaymentMethod(NetworkModels.PaymentMethodNetworkModel model, out NetworkServiceResult outResult);
    }
}
