/*
 * Loads the signed-in user's account details in the background and turns them into grouped rows:
 * an optional e-billing alert, contact details and an account overview. LoadData drives the
 * LoadingViewModel visibility flags and keeps the fetched model in a field. That field later feeds
 * both the pay-bill modal and the e-billing update. Rows call back into this class: the refresh
 * row reloads, the pay row opens a modal through PagePresenter, and the e-billing alert starts a
 * second worker that updates the account and rebuilds the rows. AlertPresenter and PagePresenter
 * are set from outside before those paths run.
 */
using System;
using System.ComponentModel;
using DryIoc;
using IContainer = DryIoc.IContainer;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.Helpers;
using NORVELOR.Pages;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NLog;

namespace NORVELOR.ViewModels
{
    /// <summary>
    /// View Model with data for MyAccountPage.
    /// </summary>
    public class MyAccountPageViewModel : LoadingViewModel
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private BackgroundWorker dataLoadingWorker;
        private BackgroundWorker updateBillingStatusWorker;
        private IAccountService accountService;
        private IUserService userService;
        private ISetEBillStatusService setEBillStatusService;

        /// <summary>
        /// Holds the last successfully loaded account and stays null until a load succeeds. It is
        /// shared by the pay-bill page and the e-billing update.
        /// </summary>
        private AccountInfoNetworkModel accountInfo;

        private System.Collections.ObjectModel.ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;
        public System.Collections.ObjectModel.ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get
            {
                return listGroupsViewModels;
            }
            set
            {
                SetProperty(ref listGroupsViewModels, value);
            }
        }

        /// <summary>
        /// Held weakly, so this view model does not keep the presenter alive. The getter yields
        /// null once the presenter has been garbage-collected.
        /// </summary>
        System.WeakReference alertPresenter;
        public IAlertPresenter AlertPresenter
        {
            get
            {
                return (IAlertPresenter)alertPresenter.Target;
            }
            set
            {
                alertPresenter = new WeakReference(value);
            }
        }

        public IPagePresenter PagePresenter { get; set; }

        /// <summary>
        /// Only services are resolved here; nothing is loaded until LoadData is called.
        /// </summary>
        public MyAccountPageViewModel(IContainer diContainer)
        {
            userService = diContainer.Resolve<IUserService>();
            accountService = diContainer.Resolve<IAccountService>();
            setEBillStatusService = diContainer.Resolve<ISetEBillStatusService>();
        }

        /// <summary>
        /// Each call creates a new worker and replaces the stored reference, so CancelLoadingData
        /// acts only on the most recently started load.
        /// </summary>
        public void LoadData()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            dataLoadingWorker = new BackgroundWorker();
            dataLoadingWorker.WorkerSupportsCancellation = true;
            dataLoadingWorker.DoWork += (sender, e) => {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Task has been cancelled. Do not proceed.
                    return;
                }
                Log.Info("Loading account info...");
                NetworkServiceResult result;
                // Token, user name and account number are read from the user service on the worker
                // thread, at the moment the request is made.
                var accountInfo = accountService.GetAccountInfo(userService.Token, userService.Username, userService.AccountNo, out result);
                Log.Info($"Loading result: {result}");
                e.Result = (result, accountInfo);
            };
            dataLoadingWorker.RunWorkerCompleted += (sender, e) => {
                // This is checked before the cast below, because an early return in DoWork leaves
                // e.Result unset.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Task has been cancelled so the UI should not be updated anymore.
                    return;
                }
                var (opResult, accountInfo) = ((NetworkServiceResult, AccountInfoNetworkModel))e.Result;
                IsLoadingIndicatorVisible = false;

                if (opResult.Success)
                {
                    IsContentVisible = true;
                    // The lambda's local accountInfo shadows the field, which is why the explicit
                    // this. is needed to keep the loaded model.
                    this.accountInfo = accountInfo;
                    ListGroupsViewModels = ListGroupsViewModelsForAccountInfo(accountInfo);
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;
                    // On failure the rows are replaced with an empty collection and the retry
                    // button is shown, so data from an earlier load does not remain behind the
                    // error.
                    ListGroupsViewModels = new System.Collections.ObjectModel.ObservableCollection<GroupHeaderCellViewModel>();
                    AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to load account information, please try again later (" + opResult.UserErrorMessage + ")", "OK"));
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending. DoWork checks it once, before sending the
        /// request, so a request already in flight still completes. Its completion handler then
        /// skips every UI change.
        /// </summary>
        public void CancelLoadingData()
        {
            dataLoadingWorker?.CancelAsync();
            updateBillingStatusWorker?.CancelAsync();
        }

        /// <summary>
        /// Builds the groups in a fixed order: the e-billing alert group when one applies, then My
        /// Account, then Account Overview. Most null text fields are shown as empty strings. The
        /// whole list is rebuilt from scratch on every load and after each e-billing update.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModelsForAccountInfo(AccountInfoNetworkModel accountInfo)
        {
            var list = new System.Collections.ObjectModel.ObservableCollection<GroupHeaderCellViewModel>();

            bool showBillingAlert = false;
            var billingAlertType = BillingAlertCellViewModel.Type.AskAboutEBilling;

            // ShowEBillCampaign takes precedence over AskToChooseEbillOnly. When both are false,
            // no alert group is added and the initial type value goes unused.
            if (accountInfo.ShowEBillCampaign)
            {
                showBillingAlert = true;
                billingAlertType = BillingAlertCellViewModel.Type.AskAboutEBilling;
            }
            else if (accountInfo.AskToChooseEbillOnly)
            {
                showBillingAlert = true;
                billingAlertType = BillingAlertCellViewModel.Type.AskAboutPostalMail;
            }

            if (showBillingAlert)
            {
                var ebillingAlertGroup = new GroupHeaderCellViewModel("E-Billing Alert");
                var ebillingAlert = new BillingAlertCellViewModel(billingAlertType);
                ebillingAlert.UpdateEBillingClickedEvent += (sender, e) => {
                    UpdateEBillingStatus();
                };
                ebillingAlertGroup.Add(ebillingAlert);
                list.Add(ebillingAlertGroup);
            }

            var myAccountGroup = new GroupHeaderCellViewModel("My Account");

            // Middle and last names are appended with a leading space only when they are non-null.
            // For example, FName "First", MName null and LName "Last" gives "First Last". A null
            // FName concatenates as empty, which leaves a leading space.
            var name = accountInfo.FName + (accountInfo.MName != null ? " " + accountInfo.MName : "") + (accountInfo.LName != null ? " " + accountInfo.LName : "");
            var address = accountInfo.CustomerAdrs1 + (accountInfo.CustomerAdrs2 != null ? " " + accountInfo.CustomerAdrs2 : "");
            var payMyBill = new PayMyBillCellViewModel();
            // Refresh reruns LoadData, which fetches the account again and replaces this entire
            // list.
            payMyBill.RefreshSelected += (sender, e) =>
            {
                LoadData();
            };
            payMyBill.PayMyBillSelected += (sender, e) =>
            {
                PresentPayMyBillPage();
            };
            myAccountGroup.Add(payMyBill);
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "Address",
                Value = address
            });
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "City",
                Value = accountInfo.City ?? ""
            });
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "State",
                Value = accountInfo.State ?? ""
            });
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "Zip Code",
                Value = accountInfo.ZipCode ?? ""
            });
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "Name",
                Value = name
            });
            // The raw primary number is formatted by PhoneNumberHelper, with null treated as an
            // empty string.
            var phone = PhoneNumberHelper.FormatPhoneNumber(accountInfo?.PrimaryPhoneNumber ?? "");
            var phoneCell = new TitleValueCellViewModel
            {
                Title = "Phone",
                Value = phone
            };
            myAccountGroup.Add(phoneCell);
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "Email",
                Value = accountInfo.Email ?? ""
            });
            myAccountGroup.Add(new TitleValueCellViewModel
            {
                Title = "Company Name",
                Value = accountInfo.CompanyName ?? ""
            });
            list.Add(myAccountGroup);

            var accountOverviewGroup = new GroupHeaderCellViewModel("Account Overview");
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Status",
                Value = accountInfo.AccountStatus ?? ""
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Balance",
                Value = accountInfo.Balance ?? ""
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Due Date",
                Value = DateFormatter.StringFromDate(accountInfo.DueDate, "d")
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Past Due",
                Value = accountInfo.PastDue
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Last Bill Date",
                Value = DateFormatter.StringFromDate(accountInfo.LastBillDate, "d")
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Past Bill Amount",
                Value = accountInfo.LastBillAmount ?? ""
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Last Payment Date",
                Value = DateFormatter.StringFromDate(accountInfo.LastPaymentDate, "d")
            });
            accountOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Past Payment Amount",
                Value = accountInfo.LastPaymentAmount ?? ""
            });
            list.Add(accountOverviewGroup);

            return list;
        }

        /// <summary>
        /// The page receives both presenters and the current accountInfo. A successful payment only
        /// dismisses the modal and does not reload the account, so the figures shown here stay as
        /// loaded until a refresh.
        /// </summary>
        private void PresentPayMyBillPage()
        {
            var payMyBillPage = new BillPaymentPage(AlertPresenter, PagePresenter, accountInfo);
            
            payMyBillPage.ViewModel.PaymentSuccessEvent += (sender, e) =>
            {
                PagePresenter.DismissModalPage(false);
            };
            PagePresenter.PresentModalPage(payMyBillPage, false);
        }

        /// <summary>
        /// Only the loading indicator is switched on here; the current rows stay visible while the
        /// update runs.
        /// </summary>
        private void UpdateEBillingStatus()
        {
            IsLoadingIndicatorVisible = true;

            // The request is built on the calling thread before the worker starts, from the user
            // service and the last loaded account. eBillStatus is always sent as true.
            var setEBillStatusModel = new EBillStatusNetworkModel()
            {
                token = userService.Token,
                username = userService.Username,
                accountNo = userService.AccountNo,
                customerID = accountInfo.CustomerID,
                eBillStatus = true,
                locationNumber = accountInfo.LocationNumber,
                clientType = ClientTypeComposer.CurrentUserAgent()
            };

            updateBillingStatusWorker = new BackgroundWorker();
            updateBillingStatusWorker.WorkerSupportsCancellation = true;
            updateBillingStatusWorker.DoWork += (sender, e) => {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Task has been cancelled. Do not proceed.
                    return;
                }
                Log.Info("Setting EBilling status...");
                NetworkServiceResult result;
                var response = setEBillStatusService.UpdateEBillStatus(setEBillStatusModel, out result);
                Log.Info($"Setting result: {result}");
                e.Result = (result, response);
            };
            updateBillingStatusWorker.RunWorkerCompleted += (sender, e) => {
                // The same ordering rule applies as in LoadData: cancellation is checked before
                // e.Result is unpacked.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Task has been cancelled so the UI should not be updated anymore.
                    return;
                }
                var (opResult, response) = ((NetworkServiceResult, ResultWithMessageNetworkModel))e.Result;
                IsLoadingIndicatorVisible = false;

                // Both the transport result and the server response must report success for this
                // branch to run.
                if (opResult.Success && response.Success)
                {
                    // The local copy is patched instead of reloading from the server. Trace: with
                    // ShowEBillCampaign now false, the rebuild drops the alert group, unless
                    // AskToChooseEbillOnly is true, in which case the postal-mail prompt appears
                    // instead.
                    accountInfo.ShowEBillCampaign = false;
                    accountInfo.EletronicBill = true;
                    ListGroupsViewModels = ListGroupsViewModelsForAccountInfo(accountInfo);
                    
                    // A null server message shows as an empty alert body.
                    AlertPresenter.ShowAlert(new AlertParameters("Information", response.Message ?? "", "OK"));
                }
                else
                {
                    // When the transport succeeds but the server refuses, its Message is shown.
                    AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to update e-billing status, please try again later (" + (opResult.Success ? response.Message : opResult.UserErrorMessage) + ")", "OK"));
                }
            };
            updateBillingStatusWorker.RunWorkerAsync();
        }
    }
}
