/*
 * A Xamarin.Forms page for bill payment on one account that hands data loading and presenters to a
 * view model it creates itself. The constructor passes in the account info and presenters, and
 * both appearing and retry start the same load.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using NLog;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillPaymentPage : ContentPage, IDisplayable
    {
        #region Properties

        /// <summary>
        /// Holds no state of its own; it reads and writes the view model's presenter.
        /// </summary>
        public IAlertPresenter AlertPresenter {
            get {
                return this.ViewModel.AlertPresenter;
            }
            set {
                this.ViewModel.AlertPresenter = value;
            }
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the view model exists when the
        /// constructor assigns to it.
        /// </summary>
        public BillPaymentPageViewModel ViewModel { get; private set; } = new BillPaymentPageViewModel(AppDIContainer.Instance.Container);
        #endregion

        #region Constructor

        public BillPaymentPage(IAlertPresenter alertPresenter, IPagePresenter pagePresenter, AccountInfoNetworkModel accountInfo)
        {
			InitializeComponent();

			this.ViewModel.AccountInfo = accountInfo;

            this.ViewModel.PagePresenter = pagePresenter;
            AlertPresenter = alertPresenter;
        }
        #endregion

        #region Methods
        public void DidAppear () {
            // The call is not awaited, so each appearance starts a fresh load and returns at once.
            this.ViewModel.LoadDataAsync();
        }

        public void WillDisappear()
        {
        }

        void HandleRetryClicked(object sender, EventArgs e)
        {
            // Retry reruns the same load as appearing.
            this.ViewModel.LoadDataAsync();
        }
        #endregion
    }
}
