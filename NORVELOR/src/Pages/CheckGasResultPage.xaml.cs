/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and binds it to a view model
 * created with the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORVELOR.ViewModels;

namespace NORVELOR.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckGasResultPage : ContentPage
    {
        /// <summary>
        /// Initialized before the constructor body runs, so it is already non-null when assigned as
        /// BindingContext.
        /// </summary>
        public CheckGasResultPageViewModel ViewModel { get; private set; } = new CheckGasResultPageViewModel();

        public CheckGasResultPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }
    }
}
