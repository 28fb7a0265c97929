/*
 * Loads the signed-in user's account information with a blocking network call on a worker thread.
 * From it, the code builds two groups of cells: read-only name fields, and editable address and
 * contact fields with a paperless-billing checkbox and an update button. It validates the edited
 * values and sends either a full profile update or a separate e-billing change. AccountInfo, the
 * Validation flags and the cell fields are shared by all methods. LoadDataAsync must succeed
 * before either update can run, and AlertPresenter must be set before any alert is shown.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using DryIoc;
using Xamarin.Forms;
using NLog;

using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Behaviors;
using NORVELOR.Helpers;
using NORVELOR.Helpers.StringValidation;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;

namespace NORVELOR.ViewModels
{
    public class MyProfilePageViewModel : LoadingViewModel
    {
        static Logger Log = LogManager.GetCurrentClassLogger();

        private IAccountService accountService;
        private IUserService userService;
        private IUpdateProfileService updateProfileService;
        private ISetEBillStatusService setEBillStatusService;

        /// <summary>
        /// Set only by a successful LoadDataAsync and read by the list builder and both update
        /// requests; a failed reload leaves the earlier value in place.
        /// </summary>
        private AccountInfoNetworkModel AccountInfo;

        /// <summary>
        /// Flags start true so no field is marked invalid on first display; they outlive list
        /// rebuilds, so after a reload each entry cell keeps its last validation marker.
        /// </summary>
        private class ValidationFields
        {
            public bool address = true;
            public bool city = true;
            public bool zip = true;
            public bool phone = true;
            public bool email = true;

            /// <summary>
            /// True only when all five flags passed the latest ValidateFields run.
            /// </summary>
            public bool IsAllValid => address && city && zip && phone && email;
        }
        private ValidationFields Validation = new ValidationFields();

        // ViewModels
        private TitleEntryCellViewModel addressVM;
        /// <summary>
        /// These fields point at the cells of the most recent list; each rebuild replaces them, and
        /// ValidateFields and the update requests read what the user typed into them.
        /// </summary>
        private TitleEntryCellViewModel cityVM;
        private TitleDropdownCellViewModel stateVM;
        private TitleEntryCellViewModel zipVM;        
        private TitleEntryCellViewModel phoneVM;
        private TitleEntryCellViewModel emailVM;
        private CheckboxCellViewModel paperlessBillingVM;

        private ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;
        /// <summary>
        /// Replaced as a whole collection rather than edited in place, so each rebuild reaches the
        /// view through SetProperty's change notification.
        /// </summary>
        public ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get => listGroupsViewModels;
            set => SetProperty(ref listGroupsViewModels, value);
        }

        /// <summary>
        /// Holds the presenter weakly so this view model does not keep it alive; the getter returns
        /// whatever Target still refers to.
        /// </summary>
        private WeakReference alertPresenter;
        public IAlertPresenter AlertPresenter
        {
            get => (IAlertPresenter)alertPresenter.Target;
            set => alertPresenter = new WeakReference(value);
        }

        /// <summary>
        /// Resolves the four services once; every later call goes through these instances.
        /// </summary>
        public MyProfilePageViewModel(IContainer diContainer)
        {
            userService = diContainer.Resolve<IUserService>();

            accountService = diContainer.Resolve<IAccountService>();
            updateProfileService = diContainer.Resolve<IUpdateProfileService>();
            setEBillStatusService = diContainer.Resolve<ISetEBillStatusService>();
        }

        /// <summary>
        /// Shows only the loading indicator while fetching, then shows either the rebuilt content
        /// or the retry button with an error alert.
        /// </summary>
        public async Task LoadDataAsync()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;
            IsRetryButtonVisible = false;

            // GetAccountInfo is synchronous and reports status through an out parameter, so it
            // runs on the thread pool to keep the UI thread free.
            var result = await Task.Run(() =>
            {
                Log.Info("Loading profile info...");
                var model = accountService.GetAccountInfo(userService.Token, userService.Username, userService.AccountNo, out NetworkServiceResult serviceResult);
                Log.Info($"Loading result: {serviceResult}");

                // On a failed call the returned model is ignored and only the user-facing message
                // is carried forward.
                if (!serviceResult.Success)
                {
                    return Result<AccountInfoNetworkModel, string>.Failure(serviceResult.UserErrorMessage);
                }

                return Result<AccountInfoNetworkModel, string>.Success(model);
            });

            IsLoadingIndicatorVisible = false;

            if (result.IsSuccess)
            {
                IsContentVisible = true;
                AccountInfo = result.Value;
                UpdateListView();
            }
            else
            {
                IsContentVisible = false;
                IsRetryButtonVisible = true;
                // An empty collection clears cells from an earlier successful load so stale values
                // are not left on screen.
                ListGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();
                await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to load account information, please try again later ({result.Error})", "OK"));
            }
        }

        private void UpdateListView()
        {
            ListGroupsViewModels = CreateListGroupsViewModels();
        }

        /// <summary>
        /// Builds fresh cells on every call and attaches new event handlers to them, so handlers
        /// from older cells are not reused; null AccountInfo members simply leave cells empty.
        /// </summary>
        private ObservableCollection<GroupHeaderCellViewModel> CreateListGroupsViewModels()
        {
            var listGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

            // Profile
            var profileGroupVM = new GroupHeaderCellViewModel("Profile")
            {
                new TitleValueCellViewModel { Title = "First", Value = AccountInfo?.DisplayFirstName },
                new TitleValueCellViewModel { Title = "Last", Value = AccountInfo?.DisplayLastName }
            };
            listGroupsViewModels.Add(profileGroupVM);

            // Address

            addressVM = new TitleEntryCellViewModel { Title = "Address", Value = AccountInfo?.CustomerAdrs1, IsInvalid = !Validation.address };
            cityVM = new TitleEntryCellViewModel { Title = "City", Value = AccountInfo?.City, IsInvalid = !Validation.city };
            // The dropdown's choices come from USAStates.All(), and the account's state string is
            // preselected.
            stateVM = new TitleDropdownCellViewModel { Title = "State", Items = USAStates.All(), SelectedItem = AccountInfo?.State };
            zipVM = new TitleEntryCellViewModel { Title = "Zip", Value = AccountInfo?.ZipCode, IsInvalid = !Validation.zip };

            // Passing an empty string when there is no phone number keeps null away from the
            // normalizer.
            var primaryNumber = PhoneNumberHelper.NormalizePhoneNumber(AccountInfo?.PrimaryPhoneNumber ?? "");
            phoneVM = new TitleEntryCellViewModel { Title = "Phone", Value = primaryNumber, Keyboard = Keyboard.Numeric, IsInvalid = !Validation.phone };

            // The mask has ten X placeholders; the masked text is what validation checks and what
            // the update request sends.
            phoneVM.Behavior = new MaskedBehavior { Mask = "(XXX)XXX-XXXX" };

            emailVM = new TitleEntryCellViewModel { Title = "Email", Value = AccountInfo?.Email, IsInvalid = !Validation.email };

            // A missing e-bill value shows as unchecked.
            paperlessBillingVM = new CheckboxCellViewModel { Text = "Paperless Billing", IsChecked = AccountInfo?.EletronicBill ?? false };
            // A toggle is sent at once as its own request, apart from the Update button; on
            // failure the page reloads, so the checkbox is rebuilt from the server's account data.
            paperlessBillingVM.ToggledEvent += async (sender, e) =>
            {
                IsLoadingIndicatorVisible = true;

                var result = await UpdateEBillingStatusSeparatelyAsync();

                IsLoadingIndicatorVisible = false;

                if (result.IsError)
                {
                    await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to update e-billing status, please try again later ({result.Error})", "OK"));
                    await LoadDataAsync();
                }
                else
                {
                    await AlertPresenter.ShowAlert(new AlertParameters("Success", $"E-billing status was updated", "OK"));
                }
            };

            // The colour is looked up by key in the application's resource dictionary each time
            // the list is built.
            var countryNote = new TextCellViewModel { Text = "** For non-US customers, please contact customer service at (555) 555-0100", TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MiddleGrayFontColor"], FontSize = 14 };

            var updateButtonCell = new ButtonCellViewModel { Text = "Update" };
            updateButtonCell.ButtonClickedEvent += async (sender, e) =>
            {
                await UpdateProfileButtonClickedAsync();
            };

            // Items appear in this order; Country is read-only and falls back to "US" when the
            // account has none.
            var addressGroupVM = new GroupHeaderCellViewModel("Address")
            {
                addressVM,
                cityVM,
                stateVM,
                new TitleValueCellViewModel { Title = "Country", Value = AccountInfo?.CountryName ?? "US" },
                zipVM,
                phoneVM,
                emailVM,
                paperlessBillingVM,
                countryNote,
                updateButtonCell
            };
            listGroupsViewModels.Add(addressGroupVM);

            return listGroupsViewModels;
        }

        /// <summary>
        /// Validation runs before any request, so invalid data never reaches the service; the
        /// loading indicator is hidden before every alert on both paths.
        /// </summary>
        private async Task UpdateProfileButtonClickedAsync()
        {
            ValidateFields();

            IsLoadingIndicatorVisible = true;

            if (Validation.IsAllValid)
            {
                var result = await UpdateProfileWithNewDataAsync();

                IsLoadingIndicatorVisible = false;

                if (result.IsSuccess)
                {
                    await AlertPresenter.ShowAlert(new AlertParameters("Success", $"Your profile was updated", "OK"));
                }
                else
                {
                    await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to update profile information, please try again later ({result.Error})", "OK"));
                }
            }
            else
            {
                IsLoadingIndicatorVisible = false;
                await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Please check entered data, some fields are incorrect", "OK"));
            }
        }

        /// <summary>
        /// Every flag is recomputed from the current cell values and pushed to its cell, so all bad
        /// fields are marked at once; for example, a blank city and a malformed zip mark both cells
        /// and make IsAllValid false.
        /// </summary>
        private void ValidateFields()
        {
            Validation.address = !string.IsNullOrWhiteSpace(addressVM.Value);
            addressVM.IsInvalid = !Validation.address;

            Validation.city = !string.IsNullOrWhiteSpace(cityVM.Value);
            cityVM.IsInvalid = !Validation.city;

            Validation.zip = AddressValidator.IsZipCodeValid(zipVM.Value);
            zipVM.IsInvalid = !Validation.zip;

            Validation.phone = PhoneNumberValidator.IsUSNumberValid(phoneVM.Value);
            phoneVM.IsInvalid = !Validation.phone;

            Validation.email = EmailValidator.IsEmailValid(emailVM.Value);
            emailVM.IsInvalid = !Validation.email;
        }

        private async Task<Result<ValueWrapper<bool>, string>> UpdateProfileWithNewDataAsync()
        {
            // Combines the values typed into the cells with data kept from the loaded account:
            // country and area code come from AccountInfo, address2 is always empty, and stateId
            // is the position of the selected state in USAStates.
            var updateProfileModel = new UpdateProfileInfoNetworkModel
            {
                token = userService.Token,
                username = userService.Username,
                accountNo = userService.AccountNo,
                address = addressVM.Value,
                address2 = "",
                city = cityVM.Value,
                state = stateVM.SelectedItem,
                zip = zipVM.Value,
                country = AccountInfo.CountryName ?? "",
                areacode = AccountInfo.PrimaryPhoneAreaCode ?? "",
                phone = phoneVM.Value,
                email = emailVM.Value,
                clientType = ClientTypeComposer.CurrentUserAgent(),
                eletronicBill = paperlessBillingVM.IsChecked,
                stateId = USAStates.IndexOfState(stateVM.SelectedItem)
            };

            // Runs the synchronous service call off the UI thread, as loading does.
            return await Task.Run(() =>
            {
                Log.Info($"Updating profile info...");
                var isSuccess = updateProfileService.UpdateProfileInfo(updateProfileModel, out NetworkServiceResult serviceResult);
                Log.Info($"Updating result: {serviceResult}");

                // A delivered reply with a false flag fails too, with no error text of its own.
                if (!serviceResult.Success || !isSuccess)
                {
                    return Result<ValueWrapper<bool>, string>.Failure(serviceResult.UserErrorMessage);
                }

                // The wrapped value is always true here, because a false flag takes the failure
                // branch above.
                return Result<ValueWrapper<bool>, string>.Success(new ValueWrapper<bool>(isSuccess));
            });
        }

        /// <summary>
        /// Sends only the checkbox state, which already reflects the user's toggle, together with
        /// the customer and location identifiers from the loaded account.
        /// </summary>
        private async Task<Result<ValueWrapper<bool>, string>> UpdateEBillingStatusSeparatelyAsync()
        {
            var setEBillStatusModel = new EBillStatusNetworkModel
            {
                token = userService.Token,
                username = userService.Username,
                accountNo = userService.AccountNo,
                customerID = AccountInfo.CustomerID,
                eBillStatus = paperlessBillingVM.IsChecked,
                locationNumber = AccountInfo.LocationNumber,
                clientType = ClientTypeComposer.CurrentUserAgent()
            };

            return await Task.Run(() =>
            {
                Log.Info($"Updating eBilling status...");
                var model = setEBillStatusService.UpdateEBillStatus(setEBillStatusModel, out NetworkServiceResult serviceResult);
                Log.Info($"Updating result: {serviceResult}");

                // Failure has two sources: the transport result, or a delivered reply whose own
                // Success is false.
                if (!serviceResult.Success || !model.Success)
                {
                    // If the call went through but the reply says no, the reply's Message is
                    // shown; if the call itself failed, the service's user error message is shown
                    // instead.
                    return Result<ValueWrapper<bool>, string>.Failure(serviceResult.Success ? model.Message : serviceResult.UserErrorMessage);
                }

                // Success carries a fixed true, since the reply itself has no value beyond its
                // Success flag.
                return Result<ValueWrapper<bool>, string>.Success(new ValueWrapper<bool>(true));
            });
        }
    }
}
