/*
 * Profile page for Xamarin.Forms that hands its alert presenter to a view model built from the
 * app's DI container, and asks that view model to load data when the page appears or on retry.
 */
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : ContentPage, IDisplayable
    {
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
        /// Property initializers run before the constructor body, so the AlertPresenter setter
        /// there already finds this view model; assigning a new one afterwards loses the presenter.
        /// </summary>
        public MyProfilePageViewModel ViewModel { get; set; } = new MyProfilePageViewModel(AppDIContainer.Instance.Container);

        public MyProfilePage(IAlertPresenter alertPresenter)
        {
            InitializeComponent();

            AlertPresenter = alertPresenter;
        }

        public void DidAppear()
        {
            ViewModel.LoadDataAsync();
        }

        public void WillDisappear()
        {
        }


        /// <summary>
        /// Retry runs the same load as DidAppear.
        /// </summary>
        void HandleRetryClicked(object sender, EventArgs e) => ViewModel.LoadDataAsync();
    }
}
