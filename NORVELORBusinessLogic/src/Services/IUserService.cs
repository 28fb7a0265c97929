/*
 * Holds the signed-in user's token, username, account number and location id; AuthenticateUser
 * supplies all four together, and ClearAuthentication is the counterpart for signing out.
 */
namespace NORVELOR.BusinessLogic.Services
{
    public interface IUserService
    {
        string Token { get; }
        string Username { get; }
        string AccountNo { get; }
        int LocationId { get; }

        void AuthenticateUser(string token, string username, string accountNo, int locationId);
        void ClearAuthentication();
    }
}
