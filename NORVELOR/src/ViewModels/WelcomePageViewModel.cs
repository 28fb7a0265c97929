/*
 * Loads one random tip of the day on a background worker and exposes it as Tip, built with the
 * default tips HTML transformer. LoadData first clears the old tip and shows the loading
 * indicator. The completion handler then shows the content or, on failure, the retry button and an
 * error alert through AlertPresenter. CancelLoadingData flags the latest worker so its result is
 * ignored.
 */
using System;
using System.ComponentModel;
using DryIoc;
using IContainer = DryIoc.IContainer;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.Helpers;
using NORVELOR.Views;
using NLog;

namespace NORVELOR.ViewModels
{
    public class WelcomePageViewModel : LoadingViewModel
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly ITipsNetworkService tipsNetworkService;
        /// <summary>
        /// A new worker replaces this field on each LoadData call, so cancelling reaches only the
        /// newest load.
        /// </summary>
        private BackgroundWorker dataLoadingWorker;
        private WeakReference alertPresenter;
        private TipItemViewModel tip;

        public IAlertPresenter AlertPresenter
        {
            get { return (IAlertPresenter)alertPresenter.Target; }
            set { alertPresenter = new WeakReference(value); }
        }

        public TipItemViewModel Tip
        {
            get => tip;
            set => SetProperty(ref tip, value);
        }

        public WelcomePageViewModel(IContainer diContainer)
        {
            tipsNetworkService = diContainer.Resolve<ITipsNetworkService>(IfUnresolved.Throw);
        }


        public void LoadData()
        {
            // Cleared up front so a tip from a previous load is not shown while the new one is
            // fetched.
            Tip = null;
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            dataLoadingWorker = new BackgroundWorker();
            dataLoadingWorker.WorkerSupportsCancellation = true;
            dataLoadingWorker.DoWork += (sender, e) =>
            {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Returning here leaves e.Result null. The completion handler repeats this
                    // check and returns before casting it.
                    return;
                }

                Log.Info("Loading tips...");
                var tipOfTheDay = tipsNetworkService.GetRandomTipOfTheDay(out NetworkServiceResult result);
                Log.Info($"Loading result: {result}");

                e.Result = (result, tipOfTheDay);
            };
            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                // This checks the worker flag rather than e.Cancelled, because DoWork never sets
                // e.Cancel. A load cancelled at any point, even after its request finished, is
                // dropped here.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    return;
                }

                var (result, tipOfTheDay) = ((NetworkServiceResult, TipNetworkModel))e.Result;

                IsLoadingIndicatorVisible = false;

                if (result.Success)
                {
                    IsContentVisible = true;

                    var transformer = HtmlContentTransformer.DefaultTipsTransformer();
                    Tip = new TipItemViewModel(tipOfTheDay, transformer);
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;
                    // Set to null so the view holds no tip while the retry button is shown.
                    this.Tip = null;

                    AlertPresenter.ShowAlert(new AlertParameters(
                                             "Error",
                                             $"Unable to load tips of the day, please try again later ({result.UserErrorMessage})",
                                             "OK"));
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }

        public void CancelLoadingData()
        {
            dataLoadingWorker?.CancelAsync();
        }
    }
}
