/*
 * Loads FAQs off the UI thread with a BackgroundWorker and shows them as one group of collapsed
 * expandable rows, with the loading, content and retry flags driving the page. LoadData resets the
 * flags and starts a new worker whose DoWork calls the service synchronously. RunWorkerCompleted
 * unpacks the (result, faqs) tuple, ignores cancelled runs, and then either publishes the group on
 * the main thread or empties the list and queues an error alert. ItemTapped expands or collapses
 * one row by swapping in a copy, and Dispose cancels the current worker before resetting the list
 * and flags.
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
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Helpers;
using NLog;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    /// <summary>
    /// Loads FAQs on a BackgroundWorker and shows them as one "FAQs" group of collapsed expandable
    /// rows.
    /// </summary>
    public class GasInfoPageViewModel : LoadingViewModel, IDisposable
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reports status through its out NetworkServiceResult: Success chooses the branch and
        /// UserErrorMessage fills the alert text.
        /// </summary>
        private readonly IFAQsNetworkService faqsNetworkService;

        /// <summary>
        /// Replaced on every LoadData call, so CancelLoadingData and Dispose reach only the most
        /// recently started worker.
        /// </summary>
        private BackgroundWorker dataLoadingWorker;

        /// <summary>
        /// A weak reference, so the page behind the presenter can be collected while this view
        /// model still exists.
        /// </summary>
        private WeakReference alertPresenter;

        private ObservableCollection<GroupHeaderCellViewModel> groupHeaderCellViewModels;

        public IAlertPresenter AlertPresenter
        {
            get => (IAlertPresenter)alertPresenter.Target;

            set => alertPresenter = new WeakReference(value);
        }

        public ObservableCollection<GroupHeaderCellViewModel> GroupHeaderCellViewModels
        {
            get => groupHeaderCellViewModels;

            set => this.SetProperty(ref groupHeaderCellViewModels, value);
        }

        public GasInfoPageViewModel(IContainer diContainer)
        {
            faqsNetworkService = diContainer.Resolve<IFAQsNetworkService>();
        }

        public void LoadData()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            // A fresh worker per load means a retry never restarts one that has already completed
            // or been cancelled.
            dataLoadingWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
            };

            dataLoadingWorker.DoWork += (sender, e) =>
            {
                // Skips the network call if cancellation was requested before the worker started.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Log.Info("Loading FAQs...");

                var faqs = faqsNetworkService.GetAllFAQs(out NetworkServiceResult result);

                Log.Info($"Loading result: {result?.ToString()}");

                e.Result = (result, faqs);
                // Set after the call so a result that comes back after CancelAsync is discarded
                // rather than shown.
                e.Cancel = (sender as BackgroundWorker).CancellationPending;
            };

            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                // Returning before e.Result is read matters, because
                // RunWorkerCompletedEventArgs.Result throws InvalidOperationException when the run
                // was cancelled.
                if (e.Cancelled)
                {
                    return;
                }

                (NetworkServiceResult result, IList<FAQNetworkModel> faqs) = ((NetworkServiceResult, IList<FAQNetworkModel>))e.Result;

                // Cleared ahead of the branch so both success and failure finish with the
                // indicator hidden.
                IsLoadingIndicatorVisible = false;

                if (result.Success)
                {
                    IsContentVisible = true;

                    // The group is built here, off the bound property, and only handed to the UI
                    // inside the main-thread callback.
                    var faqGroupHeader = new GroupHeaderCellViewModel(header: "FAQs");

                    // Rows keep the service's order, each titled by Title with Body as its HTML
                    // and starting collapsed.
                    faqGroupHeader.AddItems(faqs.Select(model => new ExpandableCellViewModel(
                        title: model.Title,
                        htmlText: model.Body,
                        isContentVisible: false,
                        HtmlContentTransformer.DefaultFAQTransformer()
                        )));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GroupHeaderCellViewModels = new ObservableCollection<GroupHeaderCellViewModel>
                        {
                            faqGroupHeader
                        };
                    });
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;

                    // Emptied at once, before the queued alert shows, so the page never pairs the
                    // error with earlier content.
                    GroupHeaderCellViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The value ShowAlert returns is not awaited, so the callback ends without
                        // waiting for the alert to close.
                        AlertPresenter.ShowAlert(new AlertParameters(
                            title: "Error",
                            message: $"Unable to load FAQs, please try again later ({result.UserErrorMessage})",
                            cancelButtonTitle: "OK"));
                    });
                }
            };

            dataLoadingWorker.RunWorkerAsync();
        }

        public void CancelLoadingData()
        {
            // Only raises CancellationPending; a GetAllFAQs call already running carries on, and
            // its result is then marked cancelled. Before the first load the null-conditional
            // makes this do nothing.
            dataLoadingWorker?.CancelAsync();
        }

        /// <summary>
        /// Toggles a tapped FAQ by replacing it with a copy whose visibility is flipped; a new
        /// outer collection is assigned so the change notification fires.
        /// </summary>
        public void ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is ExpandableCellViewModel tappedItem))
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;

            // Only the outer collection is new; the group objects are the same instances, changed
            // in place below.
            var collection = new ObservableCollection<GroupHeaderCellViewModel>();

            // The copy is a separate object, so the tapped row's slot gets a new item: a collapsed
            // row comes back as a copy with IsContentVisible true.
            var toggledItem = tappedItem.Copy();
            toggledItem.IsContentVisible = !toggledItem.IsContentVisible;

            foreach (var group in GroupHeaderCellViewModels)
            {
                // Returns -1 for groups that lack the row, so only the group holding it has a slot
                // replaced.
                var idx = group.IndexOf(tappedItem);

                if (idx != -1)
                {
                    group[idx] = toggledItem;
                }
                collection.Add(group);
            }

            // Assigning the new collection raises one change notification for the whole list.
            GroupHeaderCellViewModels = collection;
        }

        /// <summary>
        /// Cancels loading before clearing so a late completion cannot repopulate the list.
        /// </summary>
        public void Dispose()
        {
            CancelLoadingData();

            GroupHeaderCellViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

            IsContentVisible = false;
            IsRetryButtonVisible = false;
            IsLoadingIndicatorVisible = false;
        }
    }
}
