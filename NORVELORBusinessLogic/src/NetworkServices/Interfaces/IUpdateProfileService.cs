/*
 * Contract for updating profile info; success comes back as a bool, and the call outcome through
 * the out parameter.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IUpdateProfileService
    {
        bool UpdateProfileInfo(UpdateProfileInfoNetworkModel model, out NetworkServiceResult outResult);
    }
}
