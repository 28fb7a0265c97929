/*
 * Shows a rebates screen whose state lives in a view model built from the app's DI container. The
 * constructor hands it the presenters, appearing or tapping retry starts a load, and disappearing
 * cancels it.
 */
using System;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyRebatesPage : ContentPage, IDisplayable
    {
        /// <summary>
        /// Stores nothing on the page; reads and writes go straight to the view model.
        /// </summary>
        public IAlertPresenter AlertPresenter 
        { 
            get => ViewModel.AlertPresenter; 
            set => ViewModel.AlertPresenter = value; 
        }

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor body assigns the
        /// presenters.
        /// </summary>
        public MyRebatesPageViewModel ViewModel { get; private set; } = new MyRebatesPageViewModel(AppDIContainer.Instance.Container);

        public MyRebatesPage(IAlertPresenter alertPresenter, IPagePresenter pagePresenter)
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

        private void HandleRetryClicked(object sender, EventArgs e)
        {
            ViewModel.LoadData();
        }
    }
}
