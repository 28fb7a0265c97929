using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    /// <summary>
    /// Shown full screen after a payment: the payment's confirmation and an optional comment for
    /// customer service. The presenter closes it on the view model's CloseClickedEvent.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillPaymentSurveyPage : ContentPage
    {
        public BillPaymentSurveyPageViewModel ViewModel { get; private set; }

        /// <summary>
        /// transactionMessage is the payment service's message; each comma-separated part is shown
        /// on its own line.
        /// </summary>
        public BillPaymentSurveyPage(IAlertPresenter alertPresenter, string transactionMessage)
        {
            ViewModel = new BillPaymentSurveyPageViewModel(AppDIContainer.Instance.Container, transactionMessage);
            // The view model shows its alerts through this presenter without a null check.
            ViewModel.AlertPresenter = alertPresenter;

            InitializeComponent();
        }
    }
}
