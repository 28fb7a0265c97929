/*
 * Runs the login screen as a modal page whose view model gets the page as its alert presenter. The
 * view model's CloseScreen event dismisses the modal and raises UserLoggedInEvent only when the
 * login succeeded. Dialog results go back through the handlers in the parameter objects.
 */
using System;
using NORVELOR.Helpers;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Pages
{
    public partial class LoginPage : ContentPage, IAlertPresenter
    {
        public LoginPageViewModel ViewModel { get; set; }

        public event EventHandler UserLoggedInEvent;

        public LoginPage()
        {
            InitializeComponent();

            ViewModel = new LoginPageViewModel(AppDIContainer.Instance.Container, this);

            ViewModel.CloseScreen += (sender, e) =>
            {
                Navigation.PopModalAsync();
                if (e.IsLoggedIn)
                    UserLoggedInEvent?.Invoke(this, null);
            };

            BindingContext = ViewModel;
        }

        void CancelClicked(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync(); 
        }

        public async System.Threading.Tasks.Task ShowAlert(AlertParameters param)
        {
            // With no Accept button only Cancel is shown, so this stays true and the handler
            // always receives true.
            bool result = true;
            if (param.Accept == null)
            {
                await DisplayAlert(param.Title, param.Message, param.Cancel);
            }
            else
                result = await DisplayAlert(param.Title, param.Message, param.Accept, param.Cancel);

            param.Handler?.Invoke(result);
        }

        public async System.Threading.Tasks.Task ShowActionSheet(ActionSheetParameters param)
        {
            String result = await DisplayActionSheet(param.Title, param.Cancel, param.Destruction, param.InnerButtons);


            // The handler receives the text of the tapped button.
            param.InnerHandler?.Invoke(result);
        }
    }

}
