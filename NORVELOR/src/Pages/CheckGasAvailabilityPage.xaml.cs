/*
 * A Xamarin.Forms page that builds its view model from the app's DI container and hands it the
 * alert and page presenters it receives.
 */
using System;
using Xamarin.Forms;
using NORVELOR.ViewModels;
using NORVELOR.Helpers;

namespace NORVELOR.Pages
{
    public partial class CheckGasAvailabilityPage : ContentPage
    {
        /// <summary>
        /// Holds no value of its own: both get and set go to the view model, so page and view model
        /// share one presenter.
        /// </summary>
        public IAlertPresenter AlertPresenter
        {
            get
            {
                return ViewModel.AlertPresenter;
            }
            set
            {
                ViewModel.AlertPresenter = value;
            }
        }

        /// <summary>
        /// The initializer runs before the constructor body, so ViewModel is set when the
        /// presenters are assigned.
        /// </summary>
        public CheckGasAvailabilityPageViewModel ViewModel { get; private set; } = new CheckGasAvailabilityPageViewModel(AppDIContainer.Instance.Container);

        public CheckGasAvailabilityPage(IAlertPresenter alertPresenter, IPagePresenter pagePresenter)
        {
            InitializeComponent();
            ViewModel.PagePresenter = pagePresenter;
            AlertPresenter = alertPresenter;
        }

        public void DidAppear()
        {

        }

        public void WillDisappear()
        {

        }

        void HandleRetryClicked(object sender, System.EventArgs e)
        {

        }
    }
}
