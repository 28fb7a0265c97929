/*
 * Xamarin.Forms page that hands its work to a ConsumptionPageViewModel: the constructor passes
 * both presenters to the view model, and data loads whenever DidAppear or the retry handler runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORVELOR.Helpers;
using NORVELOR.BusinessLogic;
using NORVELOR.ViewModels;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionPage : ContentPage, IDisplayable
    {
        /// <summary>
        /// Has no backing field of its own and reads and writes the view model's presenter.
        /// </summary>
        public IAlertPresenter AlertPresenter
        {
            get => ViewModel.AlertPresenter;
            set => ViewModel.AlertPresenter = value;
        }

        /// <summary>
        /// Created by the initializer before the constructor body runs, so ViewModel is non-null
        /// when the presenters are assigned.
        /// </summary>
        public ConsumptionPageViewModel ViewModel { get; private set; } =
            new ConsumptionPageViewModel(AppDIContainer.Instance.Container);

        //
        //  Init
        //

        public ConsumptionPage(IAlertPresenter alertPresenter, IPagePresenter pagePresenter)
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
        }

        //
        //  Actions
        //

        void HandleRetryClicked(object sender, EventArgs e)
        {
            // Reloads through the same path as DidAppear.
            ViewModel.LoadData();
        }
    }
}
