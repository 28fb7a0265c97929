/*
 * Loads a user's billing history on a BackgroundWorker and turns it into a single list group of
 * cell view models. Tapping a record cell that has a statement ID fetches a PDF link and opens it,
 * and the pay-my-bill cell fetches account info before showing a payment page. Each service call
 * passes the user service's token, username and account number and returns its outcome through an
 * out result. DoWork hands back a (result, data) tuple, and RunWorkerCompleted uses it to update
 * the visibility flags or show an alert. CancelLoadingData cancels whichever workers the fields
 * currently hold.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Net.Mail;

using NLog;

using DryIoc;
using IContainer = DryIoc.IContainer;

using Xamarin.Forms;

using NORVELOR.Pages;
using NORVELOR.Helpers;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.Services;

#endregion

namespace NORVELOR.ViewModels
{
    public partial class BillingHistoryPageViewModel : LoadingViewModel
    {
        #region Static Fields

        static NLog.Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private Fields

        private IContainer diContainer = null;
        /// <summary>
        /// These hold the most recently started workers so CancelLoadingData can reach them. Each
        /// request creates a new worker and overwrites the field.
        /// </summary>
        private BackgroundWorker dataLoadingWorker = null;
        private BackgroundWorker pdfLinkLoadingWorker = null;

        private ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;
        public ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get => listGroupsViewModels;
            set => SetProperty(ref listGroupsViewModels, value);
        }

        private object selectedItem;
        public object SelectedItem
        {
            get => selectedItem;
            // A non-null value is passed to OnItemSelected and then reset to null. This clears the
            // list selection so the same cell can be tapped again. The nested null assignment
            // stops there because the null check fails.
            set
            {
                SetProperty(ref selectedItem, value);
                if (selectedItem != null)
                {
                    OnItemSelected(selectedItem);
                    SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Held weakly so this view model does not keep the presenter alive. Target is null once
        /// the presenter is collected, and reading AlertPresenter before it is ever set throws
        /// because the WeakReference field is still null.
        /// </summary>
        private WeakReference alertPresenter;
        public IAlertPresenter AlertPresenter
        {
            get => (IAlertPresenter)alertPresenter.Target;
            set => alertPresenter = new WeakReference(value);
        }
        public IPagePresenter PagePresenter { get; set; }

        #endregion

        #region Services

        private IBillingHistoryService billingHistoryService;
        private IUserService userService;
        private IGetBillingStatementPDFService getBillingStatementPDFService;
        private IAccountService accountService;

        #endregion
    }

    //
    // Data loading
    //
    public partial class BillingHistoryPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// The four services are resolved once here. Every later request uses these instances
        /// together with the user service's current credentials.
        /// </summary>
        public BillingHistoryPageViewModel(IContainer diContainer)
        {
            this.diContainer = diContainer;
            userService = diContainer.Resolve<IUserService>();
            billingHistoryService = diContainer.Resolve<IBillingHistoryService>();
            getBillingStatementPDFService = diContainer.Resolve<IGetBillingStatementPDFService>();
            accountService = diContainer.Resolve<IAccountService>();
        }

        /// <summary>
        /// Hides the content and retry button and shows the indicator, then runs a new worker. It
        /// is also called from the pay-my-bill cell's refresh event.
        /// </summary>
        public void LoadData()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            dataLoadingWorker = new BackgroundWorker();
            dataLoadingWorker.WorkerSupportsCancellation = true;
            dataLoadingWorker.DoWork += (sender, e) =>
            {
                // Cancellation is only checked before the network call and again on completion.
                // CancelAsync cannot interrupt a request that is already running.
                if ((sender as BackgroundWorker).CancellationPending) 
                    return;
                
                Log.Info("Loading billing history info...");
                var billingHistory = billingHistoryService.GetBillingHistory(userService.Token, userService.Username, userService.AccountNo, out var gettingBillingHistoryResult);
                Log.Info("Loading result: " + gettingBillingHistoryResult?.ToString());

                // The service result and the data travel together as a tuple so the completion
                // handler, which runs after DoWork, gets both.
                e.Result = (gettingBillingHistoryResult, billingHistory);
            };
            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                // CancellationPending stays set after CancelAsync, so a cancelled load leaves the
                // UI untouched, including the visible indicator. This also skips the cast below
                // when DoWork returned early without a result.
                if ((sender as BackgroundWorker).CancellationPending)
                    return;
                
                var (loadingResult, billingHistory) = ((NetworkServiceResult, IList<BillingHistoryRecordNetworkModel>))e.Result;

                IsLoadingIndicatorVisible = false;
                
                if (loadingResult.Success)
                {
                    IsContentVisible = true;
                    ListGroupsViewModels = ListGroupsViewModelsForBillingHistory(billingHistory);
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;
                    // Replacing the list with an empty one removes rows left over from an earlier
                    // successful load.
                    ListGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();
                    // The service's UserErrorMessage is appended in parentheses to the generic
                    // message.
                    AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to load billing history, please try again later (" + loadingResult.UserErrorMessage + ")", "OK"));
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }

        public void CancelLoadingData()
        {
            dataLoadingWorker?.CancelAsync();
            pdfLinkLoadingWorker?.CancelAsync();
        }

        /// <summary>
        /// Builds one group titled "Billing History". Its first cell is the pay-my-bill cell,
        /// followed by one record cell per record in the order given. An empty list yields a group
        /// holding only the pay-my-bill cell.
        /// </summary>
        private ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModelsForBillingHistory(IList<BillingHistoryRecordNetworkModel> records)
        {
            var groups = new ObservableCollection<GroupHeaderCellViewModel>();
            
            var billingHistoryGroupViewModel = new GroupHeaderCellViewModel("Billing History");

            var payMyBillSelectableCellViewModel = new PayMyBillCellViewModel();
            payMyBillSelectableCellViewModel.PayMyBillSelected += (sender, e) =>
            {
                PresentPayMyBillPage();
            };
            payMyBillSelectableCellViewModel.RefreshSelected += (sender, e) =>
            {
                LoadData();
            };
            billingHistoryGroupViewModel.Add(payMyBillSelectableCellViewModel);
            
            // One transformer instance is shared by every record cell in the group.
            var htmlTransformer = HtmlContentTransformer.DefaultContactsTransformer();
            
            foreach(var record in records)
            {
                // The date uses the current culture's short date pattern ("d"), and Amount and
                // Balance use their default string form. A record of type Payment therefore reads
                // as a bold "Payment" followed by " on <date> of <amount> with Balance of
                // <balance>".
                var description = "<p>" + "<b>" + record.Type + "</b>" + " on " + record.TransactionDate.ToString("d") + " of " + record.Amount + " with Balance of " + record.Balance + "</p>";
                // A StatementID of 0 means there is no PDF to open, so that cell is built as not
                // selectable.
                var isSelectable = (record.StatementID != 0);
                var recordCellViewModel = new BillingHistoryRecordCellViewModel(description, htmlTransformer, isSelectable)
                {
                    PDFStatementID = record.StatementID,
                };
                billingHistoryGroupViewModel.Add(recordCellViewModel);
            }
            
            groups.Add(billingHistoryGroupViewModel);
            
            return groups;
        }
    }

    //
    // User interactions
    //
    public partial class BillingHistoryPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// Taps on any other cell type, including the pay-my-bill cell, are ignored here. The
        /// pay-my-bill cell reports through its own events instead.
        /// </summary>
        private void OnItemSelected(object item)
        {
            if (!(item is BillingHistoryRecordCellViewModel))
                return;
            
            var cellViewModel = (item as BillingHistoryRecordCellViewModel);
            // The zero check is repeated here, so selecting a cell with no statement never starts
            // a PDF request.
            if (cellViewModel.PDFStatementID != 0)
            {
                LoadAndOpenPDFLink(cellViewModel.PDFStatementID);
            }
        }
    }

    //
    // Opening Pay My Bill page
    //
    public partial class BillingHistoryPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// Fetches account info before showing the payment page, because the page is constructed
        /// with it. Only the loading indicator is toggled here; the content and retry flags keep
        /// their state.
        /// </summary>
        private void PresentPayMyBillPage()
        {
            IsLoadingIndicatorVisible = true;

            // This worker is stored in the same field as LoadData's, so CancelLoadingData cancels
            // whichever of the two was started last.
            dataLoadingWorker = new BackgroundWorker();
            dataLoadingWorker.WorkerSupportsCancellation = true;
            dataLoadingWorker.DoWork += (sender, e) =>
            {
                if ((sender as BackgroundWorker).CancellationPending) 
                    return;
                
                Log.Info("Loading account info...");
                var accountInfo = accountService.GetAccountInfo(userService.Token, userService.Username, userService.AccountNo, out var gettingAccountInfoResult);
                Log.Info("Loading result: " + gettingAccountInfoResult?.ToString());

                e.Result = (gettingAccountInfoResult, accountInfo);
            };
            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                if ((sender as BackgroundWorker).CancellationPending)
                    return;
                
                // On success, accountInfo is passed directly to the payment page below.
                var (loadingResult, accountInfo) = ((NetworkServiceResult, AccountInfoNetworkModel))e.Result;

                IsLoadingIndicatorVisible = false;

                if (loadingResult.Success)
                {
                    var payMyBillPage = new BillPaymentPage(AlertPresenter, PagePresenter, accountInfo);
                    // After a successful payment the page shown in place (not full screen) closes,
                    // matching how it was opened.
                    payMyBillPage.ViewModel.PaymentSuccessEvent += (s2, e2) =>
                    {
                        PagePresenter.DismissModalPage(isFullscreen: false);
                    };
                    // The page opens with the same presenters this view model holds, so it can
                    // raise its own alerts and navigation.
                    PagePresenter.PresentModalPage(payMyBillPage, isFullscreen: false);
                }
                else
                {
                    AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to load account information, please try again later (" + loadingResult.UserErrorMessage + ")", "OK"));
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }
    }

    //
    // Loading PDF Link
    //
    public partial class BillingHistoryPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// This request uses its own worker field, so it can run while a billing history load is
        /// still in progress. A second tap replaces the field with a new worker.
        /// </summary>
        private void LoadAndOpenPDFLink(int statementID)
        {
            IsLoadingIndicatorVisible = true;

            pdfLinkLoadingWorker = new BackgroundWorker();
            pdfLinkLoadingWorker.WorkerSupportsCancellation = true;
            pdfLinkLoadingWorker.DoWork += (sender, e) =>
            {
                if ((sender as BackgroundWorker).CancellationPending) 
                    return;
                
                Log.Info("Loading PDF statement info...");
                var pdfStatementLink = getBillingStatementPDFService.GetBillingStatementPDFUri(userService.Token, userService.Username, userService.AccountNo, statementID, out var gettingPDFUriResult);
                Log.Info("Loading result: " + gettingPDFUriResult?.ToString());

                e.Result = (gettingPDFUriResult, pdfStatementLink);
            };
            pdfLinkLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                if ((sender as BackgroundWorker).CancellationPending)
                    return;
                
                var (loadingResult, pdfStatementLink) = ((NetworkServiceResult, Uri))e.Result;

                IsLoadingIndicatorVisible = false;

                if (loadingResult.Success)
                {
                    // A successful result with no link only hides the indicator; nothing is opened
                    // and no alert is shown.
                    if (pdfStatementLink != null)
                    {
                        // Device.OpenUri hands the link to the platform, which opens it in an
                        // external app such as a browser.
                        Device.OpenUri(pdfStatementLink);
                    }
                }
                else
                {
                    // As with the other failures, the service's UserErrorMessage is appended in
                    // parentheses to the alert text.
                    AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to load PDF statement, please try again later (" + loadingResult.UserErrorMessage + ")", "OK"));
                }
            };
            pdfLinkLoadingWorker.RunWorkerAsync();
        }
    }
}
