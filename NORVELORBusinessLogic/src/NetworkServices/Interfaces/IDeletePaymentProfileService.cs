/*
 * Removes one saved profile for a location, identified by both its payment profile ID and its
 * profile ID.
 */
namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public interface IDeletePaymentProfileService
    {
        /// <summary>
        /// Deletes a payment profile
        /// </summary>
        bool DeletePaymentProfile(string token, string username, string accountNo, int locationID, string paymentProfileId, string profileId, out NetworkServiceResult outResult);
    }
}
