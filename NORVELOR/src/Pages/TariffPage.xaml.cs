using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    /// <summary>
    /// The tariff (rate schedule) PDF in a web view; the view model starts loading it when it is
    /// created.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TariffPage : ContentPage
    {
        public IAlertPresenter AlertPresenter
        {
            get => ViewModel.AlertPresenter;
            set => ViewModel.AlertPresenter = value;
        }

        public TariffPageViewModel ViewModel { get; private set; } = new TariffPageViewModel(AppDIContainer.Instance.Container);

        public TariffPage(IAlertPresenter alertPresenter)
        {
            InitializeComponent();
            // Goes through the property, which stores the presenter on the view model.
            AlertPresenter = alertPresenter;
        }
    }
}
