/*
 * Collects a username and password, checks that both are filled in, then signs in over the network
 * on a BackgroundWorker. Meanwhile IsLoginAvailable and IsInProgress let the page disable input
 * and show progress. DoWork calls the auth service and packs the transport result and the reply
 * into a tuple. RunWorkerCompleted unpacks that tuple and resets the flags. It then either shows
 * an alert, or stores the reply's credentials in the user service and raises CloseScreen with
 * IsLoggedIn true. Login is reached through LoginClickedCommand.
 */
using System;
using System.ComponentModel;
using DryIoc;
using IContainer = DryIoc.IContainer;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.Helpers;
using NLog;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    /// <summary>
    /// View Model with data for LoginPage.
    /// </summary>
    public class LoginPageViewModel : BaseViewModel
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private IAlertPresenter alertPresenter;
        private IAuthNetworkService authNetworkService;
        private IUserService userService;
        private BackgroundWorker dataLoadingWorker;

        private string username;
        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        private bool isInProgress = false;
        public bool IsInProgress
        {
            get
            {
                return isInProgress;
            }
            set
            {
                SetProperty(ref isInProgress, value);
            }
        }

        private bool isLoginAvailable = true;
        public bool IsLoginAvailable
        {
            get
            {
                return isLoginAvailable;
            }
            set
            {
                SetProperty(ref isLoginAvailable, value);
            }
        }

        private Command<object> loginClickedCommand;
        public Command<object> LoginClickedCommand
        {
            get { return loginClickedCommand; }
            set { SetProperty(ref loginClickedCommand, value); }
        }

        public event EventHandler<CloseScreenEventArgs> CloseScreen;

        public class CloseScreenEventArgs : EventArgs
        {
            public bool IsLoggedIn { get; set; }
        }

        /// <summary>
        /// Both services are resolved from the container once here, while the alert presenter is
        /// passed in directly.
        /// </summary>
        public LoginPageViewModel(IContainer diContainer, IAlertPresenter alertPresenter)
        {
            authNetworkService = diContainer.Resolve<IAuthNetworkService>();
            userService = diContainer.Resolve<IUserService>();

            this.alertPresenter = alertPresenter;

            LoginClickedCommand = new Command<object>((obj) => {
                Login();
            });
        }

        /// <summary>
        /// Username is checked first, so when both fields are empty only the username alert
        /// appears. Only null or empty values fail; a whitespace-only value passes.
        /// </summary>
        public bool ValidateFields()
        {
            if (String.IsNullOrEmpty(Username))
            {
                alertPresenter.ShowAlert(new AlertParameters("Unable to login", "Username should not be empty", "OK"));
                return false;
            }
            if (String.IsNullOrEmpty(Password))
            {
                alertPresenter.ShowAlert(new AlertParameters("Unable to login", "Password should not be empty", "OK"));
                return false;
            }
            return true;
        }

        public void Login()
        {
            if (!ValidateFields())
            {
                return;
            }
            // Both flags are set before the worker starts and are reset only in the completion
            // handler, so the page can hold input back until the request finishes.
            IsLoginAvailable = false;
            IsInProgress = true;

            dataLoadingWorker = new BackgroundWorker();
            dataLoadingWorker.WorkerSupportsCancellation = true;
            dataLoadingWorker.DoWork += (sender, e) => {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Task has been cancelled. Do not proceed.
                    return;
                }
                Log.Info("Loggin in...");
                NetworkServiceResult result;
                var authReply = authNetworkService.Login(Username, Password, out result);
                Log.Info($"Loading result: {result}");
                // The two results travel together through e.Result as a tuple, which the
                // completion handler casts back using the same element order.
                e.Result = (result, authReply);
            };

            dataLoadingWorker.RunWorkerCompleted += (sender, e) => {
                // This check must stay ahead of the unpack below. When DoWork returned early on
                // cancellation, e.Result was never set, and casting it to the tuple would throw.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Task has been cancelled so the UI should not be updated anymore.
                    return;
                }

                var (result, authReply) = ((NetworkServiceResult, AuthLoginResult))e.Result;
                // The flags are reset before branching, so every outcome (both kinds of failure
                // and success) re-enables the login button.
                IsLoginAvailable = true;
                IsInProgress = false;
                // The transport result is checked before the server's reply, so authReply is only
                // read once the call itself went through.
                if (!result.Success)
                {
                    alertPresenter.ShowAlert(new AlertParameters("Error", "Unable to log in (" + result.UserErrorMessage + ")", "OK"));
                }
                else if (!authReply.Success)
                {
                    alertPresenter.ShowAlert(new AlertParameters("Error", "Unable to log in (" + authReply.Message + ")", "OK"));
                }
                else
                {
                    // The token, user name, account number and location from the reply go to the
                    // user service before the screen closes, so whatever opens next can read them.
                    userService.AuthenticateUser(
                        authReply.Token, authReply.UserName, authReply.AccountNo, authReply.LocationID);

                    CloseScreen?.Invoke(this, new CloseScreenEventArgs { IsLoggedIn = true });
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }
    }
}
