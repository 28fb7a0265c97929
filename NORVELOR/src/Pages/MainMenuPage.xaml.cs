/*
 * Builds the app's side menu and reports taps to whoever subscribes. The constructor resolves the
 * user service from the container, fills the list for the current login state, and rebuilds it
 * each time the service raises its authentication change event. Tapping a row raises
 * MenuItemSelected with that row's type, then clears the selection so the same row can be tapped
 * again. Rows store only a type, and their visible title is derived from it.
 */
using System;
using System.Collections.Generic;
using NORVELOR.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFGloss;
using NORVELOR.BusinessLogic.Services;
using DryIoc;
using Xamarin.Essentials;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage
    {
        public event EventHandler<MenuItemEventArgs> MenuItemSelected;

        private UserService userService;

        public MainMenuPage()
        {
            InitializeComponent();

            // The resolved IUserService is cast to the concrete UserService, so registering a
            // different implementation makes this cast throw InvalidCastException.
            userService = (UserService)AppDIContainer.Instance.Container.Resolve<IUserService>();

            // initial display
            UpdateListOfItems(userService.IsAuthenticated);

            // Keeps the menu in step with later logins and logouts; the event arguments carry the
            // new state, so the service is not queried again.
            userService.AuthenticationChanged += (sender, e) =>
            {
                UpdateListOfItems(e.IsAuthenticated);
            };

            AppVersionLabel.Text = AppInfo.VersionString;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuItem;
            // Clearing SelectedItem below fires this handler again with a null selection, and this
            // check ends that second call.
            if (item == null)
                return;

            // With no subscriber, the null-conditional call does nothing, and the selection is
            // still cleared.
            MenuItemSelected?.Invoke(this, new MenuItemEventArgs { Type = item.Type });

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Rebuilds a fresh list on every call rather than editing the old one. Logged in gives
        /// ten rows: Home, five account rows, three public rows, Logout; logged out gives five:
        /// Home, Login, three public rows.
        /// </summary>
        public void UpdateListOfItems(bool isLoggedIn = false)
        {
            var items = new List<MenuItem>();

            items.Add(new MenuItem { Type = MenuItemType.Home });

            if (isLoggedIn)
            {
                items.Add(new MenuItem { Type = MenuItemType.MyAccount });
                items.Add(new MenuItem { Type = MenuItemType.Profile });
                items.Add(new MenuItem { Type = MenuItemType.BillingHistory });
                items.Add(new MenuItem { Type = MenuItemType.MyRebates });
                items.Add(new MenuItem { Type = MenuItemType.Consumption });

            }
            else
            {
                items.Add(new MenuItem { Type = MenuItemType.Login });
            }
            items.Add(new MenuItem { Type = MenuItemType.Tariff });
            items.Add(new MenuItem { Type = MenuItemType.CheckGasAvailability });
            items.Add(new MenuItem { Type = MenuItemType.GasInfo });


            if (isLoggedIn)
                items.Add(new MenuItem { Type = MenuItemType.Logout });

            // A plain List does not report changes to the view, so assigning a new list is what
            // refreshes the rows.
            ItemList.ItemsSource = items;
        }

        private class MenuItem
        {
            public MenuItemType Type { get; set; }

            /// <summary>
            /// Every member of MenuItemType currently has a case, so the empty default only shows
            /// for a value outside the enum; a new member needs a case here or its row appears
            /// blank.
            /// </summary>
            public string Title
            {
                get
                {
                    switch (Type)
                    {
                        case MenuItemType.Tariff:
                            return "Tariff";
                        case MenuItemType.Home:
                            return "Home";
                        case MenuItemType.Login:
                            return "Log In";
                        case MenuItemType.Logout:
                            return "Log Out";
                        case MenuItemType.MyAccount:
                            return "My Account";
                        case MenuItemType.Profile:
                            return "Profile";
                        case MenuItemType.BillingHistory:
                            return "Billing History";
                        case MenuItemType.MyRebates:
                            return "My Rebates";
                        case MenuItemType.Consumption:
                            return "Consumption";
                        case MenuItemType.CheckGasAvailability:
                            return "Check gas availability";
                        case MenuItemType.GasInfo:
                            return "Gas Info";
                        default:
                            return "";
                    }
                }
            }
        }

        /// <summary>
        /// The declared order does not set the menu order; UpdateListOfItems adds rows in its own
        /// order.
        /// </summary>
        public enum MenuItemType
        {
            Home,
            Login,
            MyAccount,
            Profile,
            BillingHistory,
            MyRebates,
            Consumption,
            Tariff,
            CheckGasAvailability,
            GasInfo,
            Logout
        }

        /// <summary>
        /// Carries only the tapped row's type; deciding what to open is left to the subscriber.
        /// </summary>
        public class MenuItemEventArgs : EventArgs
        {
            public MenuItemType Type { get; set; }
        }
    }

}
