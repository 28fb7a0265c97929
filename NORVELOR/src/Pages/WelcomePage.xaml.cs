/*
 * Passes the page's lifecycle to its view model: DidAppear starts loading the tip, WillDisappear
 * cancels the load, and retry cancels before loading again. The alert presenter is kept only on
 * the view model.
 */
using System;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    /// <summary>
    /// Home content: the tip of the day.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage, IDisplayable
    {
        public IAlertPresenter AlertPresenter
        {
            get => ViewModel.AlertPresenter;
            set => ViewModel.AlertPresenter = value;
        }

        public WelcomePageViewModel ViewModel { get; private set; } = new WelcomePageViewModel(AppDIContainer.Instance.Container);

        public WelcomePage(IAlertPresenter alertPresenter)
        {
            InitializeComponent();
            AlertPresenter = alertPresenter;
        }

        public void DidAppear()
        {
            ViewModel.LoadData();
        }

        public void WillDisappear() => ViewModel.CancelLoadingData();

        void HandleRetryClicked(object sender, EventArgs e)
        {
            // Cancelling first stops any load still in progress before the new one starts.
            ViewModel.CancelLoadingData();
            ViewModel.LoadData();
        }
    }
}
