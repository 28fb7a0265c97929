using NORVELOR.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR
{
    /// <summary>
    /// The application: sets up the dependency container, holds the shared resources and shows
    /// the master-detail home page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The page shown as MainPage; its side menu is opened through IsPresented.
        /// </summary>
        public MasterHomePage MasterHomePage { get; private set; }

        public App()
        {
            // Every page builds its view model from AppDIContainer.Instance while it is
            // constructed, so the container must exist before the first page.
            AppDIContainer.SetupContainer();

            InitializeComponent();

            MainPage = MasterHomePage = new MasterHomePage();
        }
    }
}
