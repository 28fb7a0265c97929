/*
 * Fetches the latest news on a background worker and keeps at most the first twenty items. Each
 * item becomes a NewsItemViewModel built with the default news HTML transformer, and the shared
 * loading, content and retry flags are toggled around the request. A cancellation is marked on the
 * worker's result so the completion handler can skip it. The list update and the error alert are
 * posted to the main thread. Dispose cancels any load and resets the page to an empty, hidden
 * state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DryIoc;
using IContainer = DryIoc.IContainer;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.Helpers;
using NORVELOR.Views;
using NLog;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    public class NewsPageViewModel : LoadingViewModel, IDisposable
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly INewsNetworkService newsNetworkService;
        private BackgroundWorker dataLoadingWorker;
        private WeakReference alertPresenter;
        private ObservableCollection<NewsItemViewModel> newsItems = new ObservableCollection<NewsItemViewModel>();

        public IAlertPresenter AlertPresenter
        {
            get => (IAlertPresenter)alertPresenter.Target;
            set => alertPresenter = new WeakReference(value);
        }
        public ObservableCollection<NewsItemViewModel> NewsItems
        {
            get => newsItems;
            set => SetProperty(ref newsItems, value);
        }

        public NewsPageViewModel(IContainer diContainer)
        {
            newsNetworkService = diContainer.Resolve<INewsNetworkService>(IfUnresolved.Throw);
        }

        public void LoadNewsData()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            dataLoadingWorker = new BackgroundWorker();
            dataLoadingWorker.WorkerSupportsCancellation = true;
            dataLoadingWorker.DoWork += (sender, e) =>
            {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    // Setting e.Cancel makes e.Cancelled true in the completion handler, which
                    // then returns before touching e.Result.
                    e.Cancel = true;
                    return;
                }

                Log.Info("Loading news...");
                var news = newsNetworkService.GetLatestNews(out NetworkServiceResult result);
                Log.Info($"Loading result: {result}");

                e.Result = (result, news);
                // A cancellation requested while the request was running is also reported here, so
                // a late result is dropped rather than shown.
                e.Cancel = (sender as BackgroundWorker).CancellationPending;
            };
            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                // This check must come first, because BackgroundWorker throws when e.Result is
                // read after a cancelled run.
                if (e.Cancelled)
                {
                    return;
                }

                var (result, news) = ((NetworkServiceResult, IList<NewsNetworkModel>))e.Result;

                IsLoadingIndicatorVisible = false;

                if (result.Success)
                {
                    IsContentVisible = true;

                    // One transformer instance is shared by every item of this load.
                    var transformer = HtmlContentTransformer.DefaultNewsTransformer();
                    // Posted to the main thread so the collection swap, raised through
                    // SetProperty, reaches the bound views on that thread. A list shorter than
                    // twenty passes through Take unchanged.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // hard limit of 20 news
                        this.NewsItems = new ObservableCollection<NewsItemViewModel>(
                            news.Take(20).Select(model => new NewsItemViewModel(model, transformer)).ToList()
                        );
                    });
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;
                    this.NewsItems = new ObservableCollection<NewsItemViewModel>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AlertPresenter.ShowAlert(new AlertParameters(
                                                 "Error",
                                                 $"Unable to load news, please try again later ({result.UserErrorMessage})",
                                                 "OK"));
                    });
                }
            };
            dataLoadingWorker.RunWorkerAsync();
        }

        public void CancelLoadingData()
        {
            dataLoadingWorker?.CancelAsync();
        }

        /// <summary>
        /// Resets the view model to the flags it has before any load. The network service is kept,
        /// so LoadNewsData can run again afterwards.
        /// </summary>
        public void Dispose()
        {
            this.CancelLoadingData();
            this.NewsItems = new ObservableCollection<NewsItemViewModel>();
            this.IsContentVisible = false;
            this.IsRetryButtonVisible = false;
            this.IsLoadingIndicatorVisible = false;
        }
    }
}
