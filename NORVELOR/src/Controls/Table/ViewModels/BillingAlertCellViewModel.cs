using System;
using System.Windows.Input;
using NORVELOR.ViewModels;
using Xamarin.Forms;

namespace NORVELOR.Controls.Table.ViewModels
{
    /// <summary>
    /// The e-billing banner of My Account (BillingAlertCell). Its wording follows the Type; its
    /// button raises UpdateEBillingClickedEvent, after which the page turns e-billing on.
    /// </summary>
    public class BillingAlertCellViewModel : BaseViewModel
    {
        public enum Type
        {
            /// <summary>
            /// The e-billing campaign: the customer is asked to switch to e-billing.
            /// </summary>
            AskAboutEBilling,

            /// <summary>
            /// The customer still gets bills by postal mail and is asked to choose e-bills only.
            /// </summary>
            AskAboutPostalMail,
        }

        public string Message { get; }

        public string ButtonTitle { get; }

        public ICommand UpdateEBillingClickedCommand { get; }

        public event EventHandler UpdateEBillingClickedEvent;

        public BillingAlertCellViewModel(Type type)
        {
            if (type == Type.AskAboutEBilling)
            {
                Message = "Go paperless! Switch to e-billing and get your bills by e-mail.";
                ButtonTitle = "Switch to e-billing";
            }
            else
            {
                Message = "Your bills are still sent by postal mail. Would you like to get them by e-mail only?";
                ButtonTitle = "E-bills only";
            }
            UpdateEBillingClickedCommand = new Command(() => UpdateEBillingClickedEvent?.Invoke(this, EventArgs.Empty));
        }
    }
}
