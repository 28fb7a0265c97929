/*
 * Routes side-menu selections to screens that are all shown inside one HomePage detail, and lets
 * child pages present and dismiss other pages through this shell. Most menu handlers first make
 * sure the detail is a HomePage, then build the target page with that HomePage (and often this
 * shell as presenter) and pass it to ShowCustomPage. Non-fullscreen "modal" pages are swapped into
 * the HomePage: presenting records its current page in ModalParentPage, and dismissing shows that
 * page again. Fullscreen pages use the navigation modal stack instead. Logout clears
 * authentication through the DI container and returns to the welcome screen.
 */
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Helpers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DryIoc;

namespace NORVELOR.Pages
{
    public partial class MasterHomePage : MasterDetailPage, IPagePresenter
    {
        /// <summary>
        /// Set only by a non-fullscreen PresentModalPage and overwritten on each one, so nested
        /// presents restore only the most recent parent. While it is null, a non-fullscreen dismiss
        /// does nothing.
        /// </summary>
        ContentPage ModalParentPage = null;

        public MainMenuPage MenuPage
        {
            // Yields null if Master is not a MainMenuPage; the constructor dereferences it, so the
            // XAML must set a MainMenuPage as Master.
            get { return Master as MainMenuPage; }
        }

        public ContentPage RootPage
        {
            // Yields null whenever Detail is not a ContentPage.
            get { return Detail as ContentPage; }
            set { Detail = value; }
        }

        public MasterHomePage()
        {
            // Must run before the menu subscription below, because Master is only assigned by the
            // XAML load.
            InitializeComponent();

            MenuPage.MenuItemSelected += (sender, e) =>
            {
                // Menu types without a case here only close the flyout.
                switch (e.Type)
                {
                    case MainMenuPage.MenuItemType.Home:
                        ShowHomePage();
                        break;
                    case MainMenuPage.MenuItemType.Login:
                        ShowLoginPage();
                        break;
                    case MainMenuPage.MenuItemType.MyAccount:
                        ShowMyAccountPage();
                        break;
                    case MainMenuPage.MenuItemType.Profile:
                        ShowProfilePage();
                        break;
                    case MainMenuPage.MenuItemType.BillingHistory:
                        ShowBillingHistoryPage();
                        break;
                    case MainMenuPage.MenuItemType.MyRebates:
                        ShowRebatesPage();
                        break;
                    case MainMenuPage.MenuItemType.Consumption:
                        ShowConsumptionPage();
                        break;
                    case MainMenuPage.MenuItemType.Tariff:
                        ShowTariffPage();
                        break;
                    case MainMenuPage.MenuItemType.CheckGasAvailability:
                        ShowGasAvailabilityPage();
                        break;
                    case MainMenuPage.MenuItemType.GasInfo:
                        ShowGasInfoPage();
                        break;
                    case MainMenuPage.MenuItemType.Logout:
                        LogUserOut();
                        break;
                }

                // Runs after every selection, including Login, whose modal opens on top of the
                // closed flyout.
                IsPresented = false;
            };
        }

        void ShowGasAvailabilityPage()
        {
            // The cast on the next line relies on this, since the detail may have been replaced by
            // something else.
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            CheckGasAvailabilityPage gasAvailabilityPage = new CheckGasAvailabilityPage(currentPage, this);
            currentPage.ShowCustomPage(gasAvailabilityPage, false);
        }

        void ShowConsumptionPage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            ConsumptionPage consumptionPage = new ConsumptionPage(currentPage, this);
            currentPage.ShowCustomPage(consumptionPage, false);
        }

        void ShowBillingHistoryPage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            BillingHistoryPage billingHistoryPage = new BillingHistoryPage(currentPage, this);
            currentPage.ShowCustomPage(billingHistoryPage, false);
        }

        void ShowRebatesPage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            MyRebatesPage rebatesPage = new MyRebatesPage(currentPage, this);
            currentPage.ShowCustomPage(rebatesPage, false);
        }

        void ShowTariffPage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            TariffPage tariffPage = new TariffPage(currentPage);
            currentPage.ShowCustomPage(tariffPage, false);
        }

        void ShowProfilePage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            MyProfilePage profilePage = new MyProfilePage(currentPage);
            currentPage.ShowCustomPage(profilePage, false);
        }

        void ShowMyAccountPage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            MyAccountPage accountPage = new MyAccountPage(currentPage, this);
            currentPage.ShowCustomPage(accountPage, false);
        }

        void ShowGasInfoPage()
        {
            MakeSureRootPageIsHomePage();

            HomePage currentPage = RootPage as HomePage;
            // Unlike the other screens, gas info is built and shown by HomePage itself.
            currentPage.ShowGasInfoPage();
        }

        void LogUserOut()
        {
            var userService = AppDIContainer.Instance.Container.Resolve<IUserService>();
            // Authentication is cleared before the welcome screen is shown, so that screen is
            // displayed after logout.
            userService.ClearAuthentication();

            ShowHomePage();
        }

        void ShowLoginPage()
        {
            var loginPage = new LoginPage();
            // The handler only switches the detail to the account screen underneath the login
            // modal.
            loginPage.UserLoggedInEvent += (sender, e) =>
            {
                ShowMyAccountPage();
            };

            // Not awaited, so the menu handler continues and closes the flyout right away.
            Navigation.PushModalAsync(loginPage, true);
        }

        void ShowHomePage()
        {
            MakeSureRootPageIsHomePage();

            HomePage homePage = RootPage as HomePage;
            homePage.ShowWelcomePage();
        }

        public async Task PresentModalPage(ContentPage page, bool isFullscreen = false)
        {
            if (isFullscreen)
            {
                await Navigation.PushModalAsync(page, true);
            }
            else
            {
                MakeSureRootPageIsHomePage();

                HomePage currentPage = RootPage as HomePage;
                // Captured before ShowCustomPage replaces the presented page, so it still refers
                // to the page being covered.
                ModalParentPage = currentPage.PresentedPage;

                (RootPage as HomePage).ShowCustomPage(page, false);
            }
        }

        public async Task DismissModalPage(bool isFullscreen = false)
        {
            if (isFullscreen)
            {
                // Pops only the top modal and leaves ModalParentPage as it is.
                await Navigation.PopModalAsync(true);
            }
            else if (ModalParentPage != null)
            {
                (RootPage as HomePage).ShowCustomPage(ModalParentPage, false);
            }
        }

        void MakeSureRootPageIsHomePage()
        {
            // Any other detail is discarded for a fresh HomePage, so nothing that detail held
            // survives the switch.
            if (!(RootPage is HomePage))
            {
                RootPage = new HomePage();
            }
        }
    }
}
