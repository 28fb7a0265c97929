/*
 * Holds the current session credentials in memory, loading them from AppSettings on construction.
 * After every change it writes all four values back and then raises AuthenticationChanged. Because
 * persistence happens before the event, handlers that read AppSettings see the new values.
 */
using System;

namespace NORVELOR.BusinessLogic.Services
{
    public class UserService : IUserService
    {
        public class UserServiceEventArgs : EventArgs
        {
            public bool IsAuthenticated { get; set; }
        }
        
        /// <summary>
        /// The user counts as authenticated only when the token, username and account number are
        /// all non-empty and LocationId is not -1. For example, a valid token with LocationId -1
        /// still counts as signed out.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(this.Token) && !string.IsNullOrEmpty(this.Username) && !string.IsNullOrEmpty(this.AccountNo) && this.LocationId != -1;

        public string Token
        {
            get; private set;
        }

        public string Username
        {
            get; private set;
        }

        public string AccountNo
        {
            get; private set;
        }

        public int LocationId
        {
            get; private set;
        }
        
        public event EventHandler<UserServiceEventArgs> AuthenticationChanged;

        public UserService()
        {
            this.Token = AppSettings.Token;
            this.Username = AppSettings.Username;
            this.AccountNo = AppSettings.AccountNo;
            this.LocationId = AppSettings.LocationId;
        }

        public void AuthenticateUser(string token, string username, string accountNo, int locationId)
        {
            this.Token = token;
            this.Username = username;
            this.AccountNo = accountNo;
            this.LocationId = locationId;

            this.UpdateAppSettings();
            
            // The event fires even when the new values leave the user unauthenticated, in which
            // case IsAuthenticated is false.
            this.AuthenticationChanged?.Invoke(this, new UserServiceEventArgs() { IsAuthenticated = this.IsAuthenticated });
        }

        public void ClearAuthentication()
        {
            this.Token = null;
            this.Username = null;
            this.AccountNo = null;
            // -1 matches both the AppSettings default and the IsAuthenticated check for "no
            // location".
            this.LocationId = -1;

            this.UpdateAppSettings();
            
            this.AuthenticationChanged?.Invoke(this, new UserServiceEventArgs() { IsAuthenticated = this.IsAuthenticated });
        }

        private void UpdateAppSettings()
        {
            AppSettings.Token = this.Token;
            AppSettings.Username = this.Username;
            AppSettings.AccountNo = this.AccountNo;
            AppSettings.LocationId = this.LocationId;
        }
    }
}
