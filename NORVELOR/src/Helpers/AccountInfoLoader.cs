/*
 * Wraps the account service's blocking GetAccountInfo call in a task and turns the status it
 * reports through its out parameter into a Result, so callers await a single value that holds
 * either the account model or an error text.
 */
using System.Threading.Tasks;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.Services;
using NLog;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Loads the signed-in user's account information off the UI thread.
    /// </summary>
    public class AccountInfoLoader
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IAccountService accountService;
        private readonly IUserService userService;

        public AccountInfoLoader(IAccountService accountService, IUserService userService)
        {
            this.accountService = accountService;
            this.userService = userService;
        }

        /// <summary>
        /// The session of the user service identifies the account; a failure carries the
        /// service's user-facing message.
        /// </summary>
        public Task<Result<AccountInfoNetworkModel, string>> LoadAccountInfo()
        {
            // Task.Run moves the blocking call onto a pool thread, and the lambda reads the user
            // service's token, username and account number when it runs, not when LoadAccountInfo
            // is called.
            return Task.Run(() =>
            {
                Log.Info("Loading account info...");
                var accountInfo = accountService.GetAccountInfo(userService.Token, userService.Username, userService.AccountNo, out NetworkServiceResult result);
                Log.Info($"Loading result: {result}");

                // On failure, whatever accountInfo holds is dropped; only the message reaches the
                // caller.
                if (!result.Success)
                {
                    return Result<AccountInfoNetworkModel, string>.Failure(result.UserErrorMessage);
                }

                return Result<AccountInfoNetworkModel, string>.Success(accountInfo);
            });
        }
    }
}
