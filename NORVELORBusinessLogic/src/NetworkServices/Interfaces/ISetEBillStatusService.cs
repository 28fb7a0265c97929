/*
 * Contract for updating e-bill status; it returns a result-with-message model, and the call
 * outcome comes back through the out parameter.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface ISetEBillStatusService
    {
        ResultWithMessageNetworkModel UpdateEBillStatus(EBillStatusNetworkModel model, out NetworkServiceResult outResult);
    }
}
