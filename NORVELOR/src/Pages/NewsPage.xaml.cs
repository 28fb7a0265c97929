/*
 * Passes the page's lifecycle to its view model: DidAppear starts loading the news, WillDisappear
 * cancels the load, and retry cancels before loading again. The alert presenter is kept only on
 * the view model, and disposing the page disposes the view model.
 */
using System;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    /// <summary>
    /// NEWS tab: the latest news, each with its date and body.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage, IDisplayable, IDisposable
    {
        public IAlertPresenter AlertPresenter
        {
            get => ViewModel.AlertPresenter;
            set => ViewModel.AlertPresenter = value;
        }

        /// <summary>
        /// Set before the constructor body runs, so the AlertPresenter setter called there already
        /// has a view model.
        /// </summary>
        public NewsPageViewModel ViewModel { get; private set; } = new NewsPageViewModel(AppDIContainer.Instance.Container);

        public NewsPage(IAlertPresenter alertPresenter)
        {
            InitializeComponent();
            AlertPresenter = alertPresenter;
        }

        public void DidAppear()
        {
            ViewModel.LoadNewsData();
        }

        public void WillDisappear() => ViewModel.CancelLoadingData();

        void HandleRetryClicked(object sender, EventArgs e)
        {
            ViewModel.CancelLoadingData();
            ViewModel.LoadNewsData();
        }

        public void Dispose() => ViewModel.Dispose();
    }
}
