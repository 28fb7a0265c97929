/*
 * Content page whose XAML bindings target a view model built from the static container instance.
 */
using NORVELOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORVELOR.Pages
{
    public partial class LocationSelectorPage : ContentPage
    {
        public LocationSelectorPageViewModel ViewModel { get; set; } = new LocationSelectorPageViewModel(AppDIContainer.Instance.Container);

		public LocationSelectorPage()
		{
			InitializeComponent ();
            // The property initializer runs before this constructor body, so the view model
            // already exists here.
            BindingContext = ViewModel;
        }
    }
}
