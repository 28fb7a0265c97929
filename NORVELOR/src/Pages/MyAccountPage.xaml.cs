/*
 * Ties the page's lifecycle to its view model: appearing starts a data load, disappearing cancels
 * it, and retry cancels then reloads. The constructor passes both presenters into the view model.
 */
using System;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccountPage : IDisplayable
    {
        /// <summary>
        /// Has no storage of its own; it reads and writes the view model's presenter.
        /// </summary>
        public IAlertPresenter AlertPresenter
        {
            get => ViewModel.AlertPresenter;
            set => ViewModel.AlertPresenter = value;
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the view model exists when the
        /// presenters are assigned.
        /// </summary>
        public MyAccountPageViewModel ViewModel { get; private set; } =
            new MyAccountPageViewModel(AppDIContainer.Instance.Container);

        public MyAccountPage(IAlertPresenter alertPresenter, IPagePresenter pagePresenter)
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
