/*
 * Backs the screen shown after a bill payment, which shows a fixed confirmation message, the
 * transaction details and a free-text survey box. The constructor resolves the survey and user
 * services from the container and splits the comma-separated transaction message into one line per
 * item. The submit command runs SubmitSurvey, which sends SurveyText together with the user's
 * token, username and account number. On success it shows the service's reply and then raises
 * CloseClickedEvent. On failure it shows an error and leaves the page open. The close command only
 * raises CloseClickedEvent, so whoever subscribes decides how the page closes.
 */
using DryIoc;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Helpers;
using NORVELOR.Helpers.StringValidation;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    public class BillPaymentSurveyPageViewModel : LoadingViewModel
    {
        private readonly ISendPaymentSurveyService sendPaymentSurveyService;
        private readonly IUserService userService;

        /// <summary>
        /// AlertPresenter must be assigned before SubmitSurvey reaches an alert, because until then
        /// this field is null and the getter throws.
        /// </summary>
        WeakReference alertPresenter; // prevents cycle reference which helps with garbage collection
        string contentText;
        public IAlertPresenter AlertPresenter
        {
            get { return (IAlertPresenter)alertPresenter.Target; }
            set { alertPresenter = new WeakReference(value); }
        }

        public ICommand CloseClickedCommand { get; private set; }
        public ICommand SubmitClickedCommand { get; private set; }

        public string ContentText
        {
            get { return contentText; }
            set { SetProperty(ref contentText, value); }
        }

        string transactionText;
        public string TransactionText
        {
            get { return transactionText; }
            set { SetProperty(ref transactionText, value); }
        }

        string surveyText;
        public string SurveyText
        {
            get { return surveyText; }
            set { SetProperty(ref surveyText, value); }
        }

        public event EventHandler CloseClickedEvent;

        /// <summary>
        /// transactionMessage must be non-null because Split is called on it directly.
        /// </summary>
        public BillPaymentSurveyPageViewModel(DryIoc.IContainer diContainer, string transactionMessage)
        {
            sendPaymentSurveyService = diContainer.Resolve<ISendPaymentSurveyService>();
            userService = diContainer.Resolve<IUserService>();

            // The indicator stays hidden until a submit starts.
            IsLoadingIndicatorVisible = false;

            // The event carries null args, and with no subscriber tapping Close does nothing.
            CloseClickedCommand = new Command((obj) =>
            {
                CloseClickedEvent?.Invoke(this, null);
            });
            SubmitClickedCommand = new Command((obj) =>
            {
                SubmitSurvey();
            });

            ContentText = "Your payment has been submitted successfully.\nThank you for letting us be your energy partner. We appreciate your business.\nAn email confirmation has been sent.";

            var parts = transactionMessage.Split(','); // we want each item on its own line
            // Trim drops the blanks left after each comma, so "Amount: 10, Ref: 77" becomes
            // "Amount: 10" and "Ref: 77" on separate lines.
            var trimmedParts = parts.Select(part => part.Trim());
            TransactionText = string.Join("\n", trimmedParts);
        }

        /// <summary>
        /// Started by the submit command without being awaited, so the command returns while the
        /// request is still in flight.
        /// </summary>
        private async void SubmitSurvey()
        {
            IsLoadingIndicatorVisible = true;

            // SendPaymentSurvey returns its value directly and reports status through an out
            // parameter, so the whole call runs inside Task.Run to keep it off the UI thread.
            var result = await Task.Run(() =>
            {
                Log.Info("Sending survey data...");
                var parameters = new SendPaymentSurveyService.Parameters
                {
                    token = userService.Token,
                    username = userService.Username,
                    accountNo = userService.AccountNo,
                    userMessage = SurveyText
                };
                var apiResult = sendPaymentSurveyService.SendPaymentSurvey(parameters, out NetworkServiceResult serviceResult);
                Log.Info($"Survey result: {serviceResult}");
                // Failure carries the service's user-facing error text, and Success carries the
                // string the API returned, which later becomes the alert message.
                if (!serviceResult.Success)
                {
                    return NORVELOR.BusinessLogic.Helpers.Result<string, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return NORVELOR.BusinessLogic.Helpers.Result<string, string>.Success(apiResult);
                }
            });

            // Cleared before either alert, so the spinner doesn't stay up behind the dialog.
            IsLoadingIndicatorVisible = false;

            if (result.IsSuccess)
            {
                // The page closes only after the user dismisses the alert, because the alert is
                // awaited first.
                await AlertPresenter.ShowAlert(new AlertParameters("Success", result.Value, "OK"));
                CloseClickedEvent?.Invoke(this, null);
            }
            else
            {
                // On error the page stays open with SurveyText kept, so the user can submit again.
                await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to send survey, please try again ({result.Error})", "OK"));
            }
        }

        /// <summary>
        /// Shared by all instances; the background task writes its progress here.
        /// </summary>
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
