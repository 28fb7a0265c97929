/*
 * Shows billing history by passing its lifecycle to a view model built from the app container:
 * appearing starts a load, disappearing cancels it, and retry does both in turn. The presenters
 * given to the constructor are stored on the view model.
 */
using System;

using NORVELOR.Helpers;
using NORVELOR.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillingHistoryPage : ContentPage, IDisplayable
    {
        /// <summary>
        /// Reads and writes straight through to the view model, so the page holds no copy.
        /// </summary>
        public IAlertPresenter AlertPresenter { get => ViewModel.AlertPresenter; set => ViewModel.AlertPresenter = value; }

        public BillingHistoryPageViewModel ViewModel { get; private set; } = new BillingHistoryPageViewModel(AppDIContainer.Instance.Container);

        public BillingHistoryPage(IAlertPresenter alertPresenter, IPagePresenter pagePresenter)
        {
            InitializeComponent();

            ViewModel.PagePresenter = pagePresenter;
            AlertPresenter = alertPresenter;
        }

        public void DidAppear()
        {
            ViewModel.LoadData();
        }

        public void WillDisappear()
        {
            ViewModel.CancelLoadingData();
        }

        void HandleRetryClicked(object sender, EventArgs e)
        {
            // Cancels any load in progress before starting a new one.
            ViewModel.CancelLoadingData();
            ViewModel.LoadData();
        }
    }
}
