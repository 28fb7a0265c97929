/*
 * Page code-behind that passes appearance, tap and retry events to a view model built from the
 * shared DI container, and routes the alert presenter through to it.
 */
using System;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GasInfoPage : ContentPage, IDisplayable, IDisposable
    {
        public IAlertPresenter AlertPresenter
        {
            get => ViewModel.AlertPresenter;
            set => ViewModel.AlertPresenter = value;
        }

        /// <summary>
        /// The initializer runs before the constructor body, so ViewModel already exists when the
        /// constructor sets AlertPresenter through it; assigning a new ViewModel later drops that
        /// presenter.
        /// </summary>
        public GasInfoPageViewModel ViewModel { get; set; } = new GasInfoPageViewModel(AppDIContainer.Instance.Container);

        public GasInfoPage(IAlertPresenter alertPresenter)
        {
            InitializeComponent();
            AlertPresenter = alertPresenter;
        }

        public void DidAppear()
        {
            ViewModel.LoadData();
        }

        public void WillDisappear() => ViewModel.CancelLoadingData();

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e) => ViewModel.ItemTapped(sender, e);

        void HandleRetryClicked(object sender, System.EventArgs e)
        {
            // Cancelling before reloading keeps a retry in the same cancel-then-load order as
            // leaving and reappearing.
            ViewModel.CancelLoadingData();
            ViewModel.LoadData(); 
        }

        public void Dispose() => ViewModel.Dispose();
    }
}
