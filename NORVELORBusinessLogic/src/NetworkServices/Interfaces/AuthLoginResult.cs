/*
 * Login response: a success flag and message, plus the token, user name, account number and
 * location ID that later authenticated calls take.
 */
namespace NORVELOR.BusinessLogic.NetworkServices.Interfaces
{
    public class AuthLoginResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Token { get; set; }
        public string UserName { get; set; }
        public string AccountNo { get; set; }
        public int LocationID { get; set; }
    }
}
