/*
 * Hosts one child page at a time inside this page by taking over that page's Content view, and
 * marks which of the news, contact or gas-info buttons is active. Every navigation path goes
 * through UpdatePresentedPage, which runs the outgoing page's disappear and dispose hooks before
 * showing the new content. The Show methods skip reloading when a page of the same type is already
 * presented. Alerts and action sheets are shown on this page, and the user's answer is passed back
 * through a callback.
 */
using System;
using System.Threading.Tasks;
using NORVELOR.Helpers;
using NORVELOR.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage, IAlertPresenter, ICardscanServiceDelegate
    {
        public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(ContentPage));
        public static readonly BindableProperty OldContentProperty = BindableProperty.Create(nameof(OldContent), typeof(View), typeof(ContentPage));

        ContentPage presentedPage;
        public ContentPage PresentedPage => presentedPage;
        /// <summary>
        /// Notifies and disposes the outgoing page before replacing it, then calls DidAppear on the
        /// new one. Only the page's Content view is shown; with mainContent false, OldContent is
        /// hidden and the new view goes into MainContent.
        /// </summary>
        public void UpdatePresentedPage(ContentPage newPage) {
            (presentedPage as IDisplayable)?.WillDisappear();
            (presentedPage as IDisposable)?.Dispose();
            presentedPage = newPage;
            if (mainContent) {
                if (OldContent != null) OldContent.IsVisible = true;
                if (MainContent != null) MainContent.IsVisible = false;
                OldContent = presentedPage?.Content;
            }
            else {
                if (OldContent != null) OldContent.IsVisible = false;
                if (MainContent != null) MainContent.IsVisible = true;
                MainContent = presentedPage?.Content;
            }
            (presentedPage as IDisplayable)?.DidAppear();
        }

        bool mainContent = false;

        public View MainContent { get { return (View)GetValue(MainContentProperty); } set { SetValue(MainContentProperty, value); } }
        public View OldContent { get { return (View)GetValue(OldContentProperty); } set { SetValue(OldContentProperty, value); } }

        public HomePage()
        {
            // InitializeComponent must run first, because InitializeUI and ShowWelcomePage use
            // TopRow and the button marks created from XAML.
            InitializeComponent();
            InitializeUI();
            // Presents the first page, so PresentedPage is non-null once construction ends, which
            // ShowCustomPage relies on.
            ShowWelcomePage();
            // Makes bindings resolve against this page's own properties, such as MainContent.
            BindingContext = this;
        }

        void InitializeUI()
        {
            // Sets the top row to 20 units on iOS and to 0 on other platforms.
            TopRow.Height = Device.RuntimePlatform == Device.iOS ? 20 : 0;
        }

        void MenuButtonClicked(object sender, EventArgs e)
        {
            ((Application.Current as App).MasterHomePage).IsPresented = true;
        }

        void HomeButtonClicked(object sender, EventArgs e)
        {
            ShowWelcomePage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void NewsButtonClicked(object sender, EventArgs e)
        {
            // Returns early so a tap on the active tab does not rebuild and re-dispose the page.
            if (PresentedPage is NewsPage) return;
            UpdatePresentedPage(new NewsPage(this));
            NewsButtonMark.IsVisible = true;
            ContactButtonMark.IsVisible = false;
            GasInfoButtonMark.IsVisible = false;
        }

        // MARK: ICardscanServiceDelegate
        public void UserDidCancel()
        {
            
        }

        public void UserDidScanCard(CardscanCreditCard creditCard)
        {
        }

        void GasInfoButtonClicked(object sender, EventArgs e)
        {
            ShowGasInfoPage();
        }

        void ContactButtonClicked(object sender, EventArgs e)
        {
            if (PresentedPage is ContactPage) return;
            UpdatePresentedPage(new ContactPage(this));
            NewsButtonMark.IsVisible = false;
            ContactButtonMark.IsVisible = true;
            GasInfoButtonMark.IsVisible = false;
        }

        public void ShowGasInfoPage()
        {
            if (PresentedPage is GasInfoPage) return;
            UpdatePresentedPage(new GasInfoPage(this));
            NewsButtonMark.IsVisible = false;
            ContactButtonMark.IsVisible = false;
            GasInfoButtonMark.IsVisible = true;
        }

        public void ShowWelcomePage()
        {
            if (PresentedPage is WelcomePage) return;
            UpdatePresentedPage(new WelcomePage(this));
            // The welcome page has no button of its own, so all three marks are cleared.
            NewsButtonMark.IsVisible = false;
            ContactButtonMark.IsVisible = false;
            GasInfoButtonMark.IsVisible = false;
        }

        public void ShowCustomPage(ContentPage page, bool forceReload = false)
        {
            // Compares runtime types only, so a different instance of the same page class is
            // ignored unless forceReload is true.
            if (!forceReload && PresentedPage.GetType() == page.GetType()) return; // Dont present the same page twice in a row
            UpdatePresentedPage(page);
            NewsButtonMark.IsVisible = false;
            ContactButtonMark.IsVisible = false;
            GasInfoButtonMark.IsVisible = false;
        }

        public async Task ShowAlert(AlertParameters param)
        {
            // Starts as true, so a single-button alert (Accept null) always reports true to the
            // handler.
            bool result = true;
            if (param.Accept == null)
            {
                await DisplayAlert(param.Title, param.Message, param.Cancel);
            }
            else
            {
                // Returns true if the user picks Accept and false if they pick Cancel.
                result = await DisplayAlert(param.Title, param.Message, param.Accept, param.Cancel);
            }
            param.Handler?.Invoke(result);
        }

        public async Task ShowActionSheet(ActionSheetParameters param)
        {
            string action = await DisplayActionSheet(param.Title, param.Cancel, param.Destruction, param.InnerButtons);
            // Passes the text of the button the user chose to the handler.
            param.InnerHandler?.Invoke(action);
        }
	}
}
