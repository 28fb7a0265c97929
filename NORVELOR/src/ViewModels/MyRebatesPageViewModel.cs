/*
 * Loads the rebates for the account held by the user service on a background worker and turns them
 * into grouped list rows. The first group is a summary holding the expected total. Each rebate
 * then gets its own group with its status, value, serial and service type, plus one link row for
 * each receipt image. LoadData moves the shared visibility flags from LoadingViewModel through the
 * loading, content and retry states, and reports an empty result or a failure through
 * AlertPresenter. Clicking a receipt link fetches that image's address off the calling thread and
 * opens it with the system launcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using DryIoc;
using IContainer = DryIoc.IContainer;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Helpers;
using NLog;
using Xamarin.Essentials;

namespace NORVELOR.ViewModels
{
    public class MyRebatesPageViewModel : LoadingViewModel
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IUserService userService;
        private readonly IRebatesNetworkService rebatesNetworkService;
        private readonly IRebateImageNetworkService rebateImageNetworkService;
        private ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;
        /// <summary>
        /// Held weakly so the view model does not keep the page alive. The getter gives null once
        /// the target is collected, and it needs the setter to have run first because the field
        /// starts null.
        /// </summary>
        private WeakReference pagePresenter;
        private WeakReference alertPresenter;
        /// <summary>
        /// A new worker replaces this field on every LoadData call, so CancelLoadingData only
        /// reaches the most recent load.
        /// </summary>
        private BackgroundWorker dataLoadingWorker;

        public ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get => listGroupsViewModels;
            set => SetProperty(ref listGroupsViewModels, value);
        }

        public IPagePresenter PagePresenter
        {
            get { return (IPagePresenter)pagePresenter.Target; }
            set { pagePresenter = new WeakReference(value); }
        }

        public IAlertPresenter AlertPresenter
        {
            get { return (IAlertPresenter)alertPresenter.Target; }
            set { alertPresenter = new WeakReference(value); }
        }

        public AccountInfoNetworkModel AccountInfo { get; set; }

        public MyRebatesPageViewModel(IContainer diContainer)
        {
            userService = diContainer.Resolve<IUserService>(IfUnresolved.Throw);
            rebatesNetworkService = diContainer.Resolve<IRebatesNetworkService>(IfUnresolved.Throw);
            rebateImageNetworkService = diContainer.Resolve<IRebateImageNetworkService>(IfUnresolved.Throw);
        }

        /// <summary>
        /// Returns at once, and the results are applied later in RunWorkerCompleted. Calling
        /// CancelLoadingData first is what stops an earlier load.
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
                // An early return here leaves e.Result null. The completion handler never reads it
                // because it makes the same cancellation check.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    return;
                }

                Log.Info("Loading my rebates...");
                // Blocks this worker thread until the call finishes. The out result carries the
                // success flag and the user-facing error text.
                var rebates = rebatesNetworkService.GetMyRebates(userService.Token, userService.Username, userService.AccountNo, userService.LocationId, out NetworkServiceResult result);
                Log.Info($"Loading result: {result}");

                e.Result = (result, rebates);
            };
            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                // CancellationPending stays true after CancelAsync, so a cancelled load skips
                // every UI update and the loading indicator keeps its last state.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    return;
                }

                var (result, rebates) = ((NetworkServiceResult, IList<RebateNetworkModel>))e.Result;

                IsLoadingIndicatorVisible = false;

                if (result.Success)
                {
                    IsContentVisible = true;

                    ListGroupsViewModels = ListGroupsViewModelsForRebates(rebates);

                    // An empty result still shows the content, holding only the summary group with
                    // a zero total, along with the information alert.
                    if (rebates.Count == 0)
                    {
                        AlertPresenter.ShowAlert(new AlertParameters(
                            "Information",
                            "There are no rebates on record for this account",
                            "OK"));
                    }
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;
                    // Cleared so rows from an earlier successful load do not stay beside the retry
                    // button.
                    ListGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

                    AlertPresenter.ShowAlert(new AlertParameters(
                        "Error",
                        $"Unable to load rebates, please try again later ({result.UserErrorMessage})",
                        "OK"));
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }

        public void CancelLoadingData()
        {
            dataLoadingWorker?.CancelAsync();
        }

        /// <summary>
        /// The summary group is added first so it stays at the top, and its total row is added only
        /// after the loop has summed every amount. For rebates of 50 and 25.50, the summary shows
        /// 75.50 formatted with its currency code. An empty list gives only the summary, with a
        /// total of 0.
        /// </summary>
        private ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModelsForRebates(IList<RebateNetworkModel> rebates)
        {
            var groupsList = new ObservableCollection<GroupHeaderCellViewModel>();
            var rebatesOverviewGroup = new GroupHeaderCellViewModel("My Rebates Summary");
            groupsList.Add(rebatesOverviewGroup);

            var totalAmount = 0m;
            foreach (var rebate in rebates)
            {
                var groupModel = new GroupHeaderCellViewModel($"{rebate.Manufacturer.Capitalized()} ({rebate.Model})")
                {
                    new TitleValueCellViewModel
                    {
                        Title = "Status",
                        Value = rebate.Status,
                    },
                    new TitleValueCellViewModel
                    {
                        Title = "Value",
                        Value = MoneyFormatter.StringFromMoneyValue(rebate.Amount, prependedWithCurrencyCode: true),
                    },
                    new TitleValueCellViewModel
                    {
                        Title = "Serial #",
                        Value = rebate.Serial,
                    },
                    new TitleValueCellViewModel
                    {
                        Title = "Service Type",
                        Value = rebate.ServiceType,
                    },
                };

                // Numbering restarts at 1 for each rebate, so a rebate with three images shows
                // Receipt #1 to #3.
                var receiptNumber = 1;
                foreach (var image in rebate.RebatesImages)
                {
                    var linkViewModel = new TitleLinkCellViewModel
                    {
                        Title = $"Receipt #{receiptNumber}",
                        Link = image.FileName,
                    };
                    // The foreach variable is fresh on each iteration, so each link opens its own
                    // image. The Task from OpenRebateImage is discarded by this handler.
                    linkViewModel.LinkClickedEvent += (sender, args) => OpenRebateImage(image.FileName);
                    groupModel.Add(linkViewModel);

                    receiptNumber++;
                }

                groupsList.Add(groupModel);
                totalAmount += rebate.Amount;
            }

            rebatesOverviewGroup.Add(new TitleValueCellViewModel
            {
                Title = "Total Rebates Expected",
                Value = MoneyFormatter.StringFromMoneyValue(totalAmount, prependedWithCurrencyCode: true),
            });

            return groupsList;
        }

        /// <summary>
        /// Shows the loading indicator and fetches the image address on a thread-pool task. It then
        /// either opens the address with Launcher or shows an alert naming the file.
        /// </summary>
        private async Task OpenRebateImage(string filename)
        {
            IsLoadingIndicatorVisible = true;
            var imageResult = await Task.Run(() =>
            {
                Log.Info("Getting rebate image...");
                var image = rebateImageNetworkService.GetRebateImageAddress(userService.Token, userService.Username, userService.AccountNo, filename, out NetworkServiceResult result);
                Log.Info($"Image result: {result}");
                // Cleared before the outcome is checked, so the indicator goes away on both
                // success and failure.
                IsLoadingIndicatorVisible = false;

                if (result.Success == false)
                {
                    // Result<string, string> lets either the address or the error text leave the
                    // task as one value, which is checked after the await.
                    return Result<string, string>.Failure(result.UserErrorMessage);
                }

                return Result<string, string>.Success(image);
            });

            if (imageResult.IsSuccess)
            {
                await Launcher.OpenAsync(imageResult.Value);
            }
            else
            {
                await AlertPresenter.ShowAlert(new AlertParameters(
                    "Error",
                    $"Unable to open {filename} receipt, please try again later",
                    "OK"));
            }
        }
    }
}
