namespace NORVELOR.BusinessLogic.NetworkModels
{
    /// <summary>
    /// Base for request bodies that must carry the login token, user name and account number.
    /// </summary>
    public class AuthenticatedUserNetworkModel
    {
        /// <summary>
        /// Token obtained during Login
        /// </summary>
        public string token;

        public string username;

        public string accountNo;
    }
}
