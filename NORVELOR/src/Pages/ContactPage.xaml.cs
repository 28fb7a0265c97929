namespace NORVELOR.Pages
{
    using System;
    using NORVELOR.Helpers;
    using NORVELOR.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Contact page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage, IDisplayable, IDisposable
    {
        /// <summary>
        /// Gets or sets the alert presenter.
        /// </summary>
        /// <value>The alert presenter.</value>
        public IAlertPresenter AlertPresenter { get => ViewModel.AlertPresenter; set => ViewModel.AlertPresenter = value; }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ContactPageViewModel ViewModel { get; set; } = new ContactPageViewModel(AppDIContainer.Instance.Container);

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactPage"/> class.
        /// </summary>
        public ContactPage(IAlertPresenter alertPresenter)
        {
            // Must run before AlertPresenter is set and before any binding is used, because the
            // XAML bindings reference this page by name to reach ViewModel.
            InitializeComponent();
            // Passes the presenter straight to the view model; the page keeps no copy of it.
            AlertPresenter = alertPresenter;
        }

        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        public void DidAppear()
        {
            ViewModel.LoadData();
        }

        /// <summary>
        /// Raises the disappearing event.
        /// </summary>
        public void WillDisappear()
        {
            // Stops loading while the page is hidden; DidAppear starts a new load when it is shown
            // again.
            ViewModel.CancelLoadingData();
        }

        /// <summary>
        /// Handle_s the item tapped.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e) => ViewModel.ItemTapped(sender, e);

        /// <summary>
        /// Handles the retry clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void HandleRetryClicked(object sender, EventArgs e)
        {
            // Cancels first so a load still in progress is stopped before the new one starts,
            // leaving only one load running at a time.
            ViewModel.CancelLoadingData();
            ViewModel.LoadData();
        }

        public void Dispose()
        {
            // Detaches the list from the view model's group collection before that view model is
            // disposed.
            this.ContactsListView.ItemsSource = null;
            Console.WriteLine("Contact xaml.cs disposing");
            ViewModel.Dispose();
        }
    }
}
