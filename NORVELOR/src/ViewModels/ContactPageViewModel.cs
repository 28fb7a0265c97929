/*
 * Loads contact information on a BackgroundWorker and presents it as four expandable groups, using
 * the inherited flags to switch between loading, content and retry states. LoadData starts the
 * worker, and DoWork fetches all contacts and hands back the network result and list as a tuple.
 * RunWorkerCompleted either builds the groups on the main thread or clears them and raises an
 * alert. CancelLoadingData and Dispose cut a pending load short so its completion handler returns
 * without touching state. ItemTapped opens or closes an expandable cell by swapping in a flipped
 * copy.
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
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Helpers;
using NLog;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    public class ContactPageViewModel : LoadingViewModel, IDisposable
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IContactsNetworkService contactsNetworkService;

        /// <summary>
        /// Replaced on every LoadData call, so CancelLoadingData reaches only the most recent load.
        /// </summary>
        private BackgroundWorker dataLoadingWorker;

        private WeakReference alertPresenter;

        private ObservableCollection<GroupHeaderCellViewModel> groupHeaderCellViewModels;
        
        private Object selectedItem;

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

        /// <summary>
        /// The setter stores the value and then passes null to SetProperty, so the field is left
        /// null after every assignment and a bound list keeps no selected item.
        /// </summary>
        public Object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                this.selectedItem = value;
                this.SetProperty(ref selectedItem, null);
            }
        }

        public ContactPageViewModel(IContainer diContainer)
        {
            contactsNetworkService = diContainer.Resolve<IContactsNetworkService>();
        }

        public void LoadData()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            dataLoadingWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
            };

            dataLoadingWorker.DoWork += (sender, e) =>
            {
                // Checked before the request so a load cancelled before the worker starts skips
                // the network call entirely.
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Log.Info("Loading Contacts...");

                var contacts = contactsNetworkService.GetAllContacts(out NetworkServiceResult result);

                Log.Info($"Loading result: {result?.ToString()}");

                e.Result = (result, contacts);
                // If cancellation is requested during the request, the run is marked cancelled and
                // the completion handler discards the fetched data.
                e.Cancel = (sender as BackgroundWorker).CancellationPending;
            };

            dataLoadingWorker.RunWorkerCompleted += (sender, e) =>
            {
                // Returning here also matters because reading e.Result on a cancelled run throws
                // InvalidOperationException.
                if (e.Cancelled)
                {
                    return;
                }

                (NetworkServiceResult result, IList<ContactNetworkModel> contactNetworkModels) = ((NetworkServiceResult, IList<ContactNetworkModel>))e.Result;

                IsLoadingIndicatorVisible = false;

                if (result.Success)
                {
                    IsContentVisible = true;

                    // The new collection is assigned on the main thread so the list binding
                    // updates from the UI thread, while the flags above are set directly from the
                    // completion handler.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GroupHeaderCellViewModels = new ObservableCollection<GroupHeaderCellViewModel>(GroupHeadersFromContacts(contactNetworkModels));
                    });
                }
                else
                {
                    IsContentVisible = false;
                    IsRetryButtonVisible = true;

                    GroupHeaderCellViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AlertPresenter.ShowAlert(new AlertParameters(
                            title: "Error",
                            message: $"Unable to load FAQs, please try again later ({result.UserErrorMessage})",
                            cancelButtonTitle: "OK"));
                    });
                }
            };

            dataLoadingWorker.RunWorkerAsync();
        }

        /// <summary>
        /// CancelAsync only raises CancellationPending; an in-flight GetAllContacts call runs to
        /// completion and its result is dropped. Does nothing if LoadData has never run.
        /// </summary>
        public void CancelLoadingData()
        {
            dataLoadingWorker?.CancelAsync();
        }

        /// <summary>
        /// A tap on anything other than an ExpandableCellViewModel is ignored; clearing the
        /// ListView selection lets the same row be tapped again without staying highlighted.
        /// </summary>
        public void ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is ExpandableCellViewModel tappedItem))
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;

            var collection = new ObservableCollection<GroupHeaderCellViewModel>();

            // The tapped cell is replaced by a copy with IsContentVisible flipped, and every group
            // is moved into a fresh outer collection so the GroupHeaderCellViewModels setter
            // receives a new reference. A group holding the tapped item gets the copy in that
            // slot, and the others are added unchanged.
            var toggledItem = tappedItem.Copy();
            toggledItem.IsContentVisible = !toggledItem.IsContentVisible;

            foreach (var group in GroupHeaderCellViewModels)
            {
                var idx = group.IndexOf(tappedItem);

                if (idx != -1)
                {
                    group[idx] = toggledItem;
                }
                collection.Add(group);
            }

            GroupHeaderCellViewModels = collection;
        }

        /// <summary>
        /// Returns the groups in a fixed order: Contact, Office Locations, Services, then Emails,
        /// all four created however many models the composer yields. DefaultContactsTransformer is
        /// called once per cell, and the Emails group holds a single SimpleCellViewModel built from
        /// the composer's combined email HTML.
        /// </summary>
        private IEnumerable<GroupHeaderCellViewModel> GroupHeadersFromContacts(IList<ContactNetworkModel> contactNetworkModels)
        {
            var contactContentComposer = new ContactContentComposer(contactNetworkModels);

            var contactHeader = new GroupHeaderCellViewModel(header: "Contact");

            contactHeader.AddItems(contactContentComposer.ContactsModels()
                .Select(model => new ExpandableCellViewModel(
                    title: model.name,
                    htmlText: model.htmlText,
                    htmlContentTransformer: HtmlContentTransformer.DefaultContactsTransformer()
                    )));

            var officeLocationHeader = new GroupHeaderCellViewModel(header: "Office Locations");

            officeLocationHeader.AddItems(contactContentComposer.OfficeLocationsModels()
                .Select(model => new ExpandableCellViewModel(
                    title: model.name,
                    htmlText: model.htmlText,
                    htmlContentTransformer: HtmlContentTransformer.DefaultContactsTransformer()
                    )));

            var servicesHeader = new GroupHeaderCellViewModel(header: "Services");

            servicesHeader.AddItems(contactContentComposer.ServicesModels()
                .Select(model => new ExpandableCellViewModel(
                    title: model.name,
                    htmlText: model.htmlText,
                    htmlContentTransformer: HtmlContentTransformer.DefaultContactsTransformer()
                    )));

            var emailHeader = new GroupHeaderCellViewModel(header: "Emails");

            emailHeader.Add(new SimpleCellViewModel(
                contactContentComposer.EmailsHtml(),
                HtmlContentTransformer.DefaultContactsTransformer()));

            return new List<GroupHeaderCellViewModel>
            {
                contactHeader,
                officeLocationHeader,
                servicesHeader,
                emailHeader
            };
        }

        /// <summary>
        /// Cancels any pending load, empties the list and sets all three flags false, so the page
        /// shows neither spinner nor retry button until LoadData runs again.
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
