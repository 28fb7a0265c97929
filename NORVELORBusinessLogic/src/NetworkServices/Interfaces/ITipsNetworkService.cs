/*
 * Contract for fetching a random tip of the day; the call outcome comes back through the out
 * parameter.
 */
using NORVELOR.BusinessLogic.NetworkModels;

namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface ITipsNetworkService
    {
        TipNetworkModel GetRandomTipOfTheDay(out NetworkServiceResult outResult);
    }
}
