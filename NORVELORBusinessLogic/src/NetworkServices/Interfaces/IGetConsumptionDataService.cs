/*
 * Fetches usage data for one location as a GetConsumptionDataService.Result, with call status in
 * outResult.
 */
namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IGetConsumptionDataService
    {
        /// <summary>
        /// All of the responses
        /// </summary>
        GetConsumptionDataService.Result GetConsumptionData(string token, string username, string accountNo, int locationID, out NetworkServiceResult outResult);
       }
}
