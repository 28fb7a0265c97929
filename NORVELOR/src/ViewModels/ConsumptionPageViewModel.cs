/*
 * Loads a user's consumption records and turns them into one grouped list for display, while
 * driving the inherited content, loading-indicator and retry flags. LoadData first awaits
 * AccountInfoLoader for the account's LocationID, then passes it to LoadConsumptionData, which
 * runs the blocking network call on a worker thread and wraps the outcome in a success or failure
 * result. A success is shaped by ListGroupsViewModelsForConsumptionData into a single
 * "Consumption" group. Either failure clears the list, shows the retry button and raises an alert
 * through AlertPresenter, which must be set before a failure occurs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using static NORVELOR.BusinessLogic.NetworkServices.GetConsumptionDataService;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Helpers;
using NLog;

namespace NORVELOR.ViewModels
{
    public class ConsumptionPageViewModel : LoadingViewModel
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IUserService userService;

        private readonly IGetConsumptionDataService getConsumptionDataService;

        private readonly IAccountService accountService;

        private readonly AccountInfoLoader accountInfoLoader;

        private ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;

        /// <summary>
        /// Held weakly so the view model does not keep the presenter alive; once the presenter is
        /// collected, the getter returns null.
        /// </summary>
        private WeakReference alertPresenter;

        private AccountInfoNetworkModel AccountInfo { get; set; }

        public ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get => listGroupsViewModels;

            set => this.SetProperty(ref listGroupsViewModels, value);
        }

        public IAlertPresenter AlertPresenter
        {
            get => (IAlertPresenter)alertPresenter.Target;

            set => alertPresenter = new WeakReference(value);
        }

        public IPagePresenter PagePresenter { get; set; }

        public ConsumptionPageViewModel(IContainer diContainer)
        {
            userService = diContainer.Resolve<IUserService>();

            getConsumptionDataService = diContainer.Resolve<IGetConsumptionDataService>();

            accountService = diContainer.Resolve<IAccountService>();

            // The loader gets its own resolution of IAccountService plus the same userService
            // instance this class reads the token, username and account number from.
            accountInfoLoader = new AccountInfoLoader(
                diContainer.Resolve<IAccountService>(),
                userService);
        }

        /// <summary>
        /// This is async void, so callers cannot await it and the flags are the only sign of
        /// progress; the first three assignments put the page in its loading state before any
        /// awaited work.
        /// </summary>
        public async void LoadData()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            var accountInfoResult = await accountInfoLoader.LoadAccountInfo();

            if (accountInfoResult.IsSuccess)
            {
                var result = await LoadConsumptionData(accountInfoResult.Value.LocationID);

                // The spinner is turned off only after the consumption request finishes, whatever
                // its outcome.
                IsLoadingIndicatorVisible = false;

                if (result.IsSuccess)
                {
                    IsContentVisible = true;

                    ListGroupsViewModels = ListGroupsViewModelsForConsumptionData(result.Value);
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;

                    // An empty collection rather than null, so a bound list shows no rows instead
                    // of the previous ones.
                    ListGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

                    await AlertPresenter.ShowAlert(new AlertParameters(
                        title: "Error",
                        message: $"Unable to load billing history, please try again later ({result.Error})",
                        cancelButtonTitle: "OK"));
                }
            }
            else
            {
                IsContentVisible = false;
                IsLoadingIndicatorVisible = false;
                IsRetryButtonVisible = true;

                ListGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

                await AlertPresenter.ShowAlert(new AlertParameters(
                    title: "Error",
                    message: $"Unable to load billing history, please try again later ({accountInfoResult.Error})",
                    cancelButtonTitle: "OK"));
            }
        }

        /// <summary>
        /// Task.Run moves the synchronous, out-parameter service call off the calling thread; a
        /// failed NetworkServiceResult becomes Failure carrying its UserErrorMessage, otherwise the
        /// returned data becomes Success.
        /// </summary>
        private async Task<Result<Result, string>> LoadConsumptionData(int locationID)
        {
            return await Task.Run(() =>
                {
                    Log.Info("Loading consumption data...");

                    var consumptionData = getConsumptionDataService.GetConsumptionData(
                        userService.Token,
                        userService.Username,
                        userService.AccountNo,
                        locationID,
                        out NetworkServiceResult result);

                    Log.Info($"Loading result: {result?.ToString()}");

                    if (!result.Success)
                    {
                        return Result<Result, string>.Failure(result.UserErrorMessage);
                    }

                    return Result<Result, string>.Success(consumptionData);
                });
        }

        /// <summary>
        /// Builds one "Consumption" group whose cells list the records in reverse of their received
        /// order; each cell's ConsumptionLineWidth is that record's ConsumptionData divided by
        /// MaxScaleValue, so a record equal to the scale maximum gets width 1.
        /// </summary>
        private ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModelsForConsumptionData(Result data)
        {
            var groups = new ObservableCollection<GroupHeaderCellViewModel>();

            var consumptionHeader = new GroupHeaderCellViewModel(header: "Consumption");

            foreach (var item in data.ConsumptionRecords.Reverse())
            {
                var consumptionViewCellViewModel = new ConsumptionViewCellViewModel
                {
                    DateText = $"{item.TranDate} -",
                    ConsumptionText = $"{item.ConsumptionData} therm(s)",
                    ConsumptionLineWidth = item.ConsumptionData / data.MaxScaleValue
                };

                consumptionHeader.Add(consumptionViewCellViewModel);
            }

            groups.Add(consumptionHeader);

            return groups;
        }
    }
}
