/*
 * Drives a bill payment page. LoadDataAsync fetches the saved payment profiles and then the bill
 * for the account's location. It builds a grouped list of cell view models, validates what the
 * user entered, and asks for confirmation before sending the payment through one of two pay
 * services. If the user chose to, it then saves a new payment method, and it presents a survey
 * page. AccountInfo, AlertPresenter and PagePresenter must be set before LoadDataAsync or the
 * payment flow runs. The cell view model fields and selectedPaymentMethod are the shared state:
 * the list builder writes them, and the validation, request-building and card-scan code read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Helpers;
using NORVELOR.Helpers.StringValidation;
using NORVELOR.Pages;
using NORVELOR.Services;
using NLog;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    /// <summary>
    /// Implements ICardscanServiceDelegate so the card scanner opened by ShowCardScanningScreen
    /// reports back through UserDidScanCard or UserDidCancel.
    /// </summary>
    public class BillPaymentPageViewModel : LoadingViewModel, ICardscanServiceDelegate
    {
        /// <summary>
        /// Service fields are assigned once in the constructor. Each blocking call on them is
        /// wrapped in Task.Run and turned into a Result.
        /// </summary>
        private IUserService userService;
        private IPayBillService payBillService;
        private IPayBillWithProfileService payBillWithProfileService;
        private IGetPaymentProfilesService getPaymentProfilesService;
        private IGetBillForLocationService getBillForLocationService;
        private ISavePaymentProfileService savePaymentProfileService;
        private IPlatformActionsService platformActionsService;
        private IDeletePaymentProfileService deletePaymentProfileService;

        /// <summary>
        /// Set from CurrentLocationBill.IsAutoPay after every successful bill load, and cleared by
        /// CloseNotificationCommand.
        /// </summary>
        public bool IsAutoPayNotificationVisible
        {
            get => isAutoPayNotificationVisible;
            set { SetProperty(ref isAutoPayNotificationVisible, value); }
        } private bool isAutoPayNotificationVisible;

        public ICommand CloseNotificationCommand
        {
            get => closeNotificationCommand;
            set { SetProperty(ref closeNotificationCommand, value); }
        } private ICommand closeNotificationCommand;

        public ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get => listGroupsViewModels;
            set { SetProperty(ref listGroupsViewModels, value); }
        } private ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;

        private WeakReference pagePresenter; // CODE SMELL: yes, explicit setter/getters, won't work with Binding
        /// <summary>
        /// Held through a WeakReference so the view model does not keep the page alive. The setter
        /// must run before the first get, because the getter dereferences the reference field. Once
        /// the target has been collected, the getter returns null.
        /// </summary>
        public IPagePresenter PagePresenter
        {
            get => (IPagePresenter) pagePresenter.Target;
            set => pagePresenter = new WeakReference(value);
        }

        private WeakReference alertPresenter; // CODE SMELL: yes, explicit setter/getters, won't work with Binding
        /// <summary>
        /// Same weak-reference pattern as PagePresenter. Every error, confirmation and save-method
        /// dialog goes through this presenter.
        /// </summary>
        public IAlertPresenter AlertPresenter
        {
            get => (IAlertPresenter) alertPresenter.Target;
            set => alertPresenter = new WeakReference(value);
        }


        /// <summary>
        /// Must be set before LoadDataAsync, which reads LocationID. Most request builders return
        /// early or fail when it is null.
        /// </summary>
        public AccountInfoNetworkModel AccountInfo { get; set; }
        /// <summary>
        /// Locations and CurrentLocationBill are replaced together on each successful
        /// GetBillForLocationAsync, because Locations comes from the bill's AvailableLocations.
        /// </summary>
        public BillNetworkModel CurrentLocationBill { get; set; }
        public List<LocationNetworkModel> Locations { get; set; }
        public LocationNetworkModel SelectedLocation { get; set; }

        /// <summary>
        /// Raised with null event args only after the survey page shown for a completed payment is
        /// dismissed, not at the moment the payment succeeds.
        /// </summary>
        public event EventHandler PaymentSuccessEvent;

        private enum PaymentMethodType
        {
            Unselected,
            CreditCard,
            BankAccount,
            SavedProfile
        }

        /// <summary>
        /// One entry in the payment method dropdown. A saved profile carries its Profile; the other
        /// types leave it null.
        /// </summary>
        private class PaymentMethod
        {
            public PaymentMethodType Type;
            public PaymentProfileNetworkModel Profile;


            /// <summary>
            /// Profiles are compared by reference, so two SavedProfile entries are equal only when
            /// they hold the same profile object.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is PaymentMethod)) return false;
                var second = (PaymentMethod) obj;
                return Type == second.Type && Profile == second.Profile;
            }

            /// <summary>
            /// A constant hash stays consistent with Equals, since equal instances always produce
            /// the same value.
            /// </summary>
            public override int GetHashCode() => 0;

            /// <summary>
            /// The returned text is both the dropdown label and the key PaymentMethodForString uses
            /// to map a selection back to its entry.
            /// </summary>
            public override string ToString()
            {
                switch (Type)
                {
                    case PaymentMethodType.Unselected:
                        return "<Select Method>";
                    case PaymentMethodType.CreditCard:
                        return "New Credit Card";
                    case PaymentMethodType.BankAccount:
                        return "New Checking Bank Account";
                    case PaymentMethodType.SavedProfile:
                        // The card number is checked first, so a profile holding both a card and a
                        // bank account is labelled as a card.
                        if (!string.IsNullOrEmpty(Profile?.CCNumber))
                            return $"Saved Card - {Profile?.CCNumber}";
                        if (!string.IsNullOrEmpty(Profile?.BankAcctNum))
                            return $"Saved {Profile?.BankName} - {Profile?.BankAcctNum}";
                        return $"ID: {Profile?.PaymentProfileID ?? "unknown"}";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Starts as Unselected, so the details section is left out until the user picks a method.
        /// It is reset to Unselected after a profile is deleted.
        /// </summary>
        private PaymentMethod selectedPaymentMethod = new PaymentMethod { Type = PaymentMethodType.Unselected };

        /// <summary>
        /// Keeps the dropdown entries and their labels in the same order so a selected label can be
        /// turned back into a PaymentMethod.
        /// </summary>
        private class PaymentMethodsHelper
        {
            public List<PaymentProfileNetworkModel> PaymentProfiles { get; set; }
            public List<PaymentMethod> PaymentMethods { get; set; }

            public List<string> PaymentMethodsStrings() => PaymentMethods.Select(m => m.ToString()).ToList();

            /// <summary>
            /// Looks up the label's position in the label list. A label that is not present gives
            /// null. If two entries share a label, the first one is returned.
            /// </summary>
            public PaymentMethod PaymentMethodForString(string paymentMethodString)
            {
                var index = PaymentMethodsStrings().IndexOf(paymentMethodString);
                
                if (index < 0)
                    return null;

                return PaymentMethods[index];
            }

            /// <summary>
            /// The three fixed entries always take indexes 0 to 2, and each profile follows in the
            /// order it was received. For example, two profiles give five entries, with the
            /// profiles at indexes 3 and 4.
            /// </summary>
            public void UpdatePaymentMethods(List<PaymentProfileNetworkModel> paymentProfiles)
            {
                PaymentProfiles = paymentProfiles;

                var newPaymentMethods = new List<PaymentMethod>
                {
                    new PaymentMethod { Type = PaymentMethodType.Unselected },
                    new PaymentMethod { Type = PaymentMethodType.CreditCard },
                    new PaymentMethod { Type = PaymentMethodType.BankAccount }
                };
                paymentProfiles.ForEach(profile => newPaymentMethods.Add(new PaymentMethod
                    {Type = PaymentMethodType.SavedProfile, Profile = profile}));

                PaymentMethods = newPaymentMethods;
            }
        }

        /// <summary>
        /// PaymentMethods stays null until UpdatePaymentMethods runs. LoadDataAsync builds the list
        /// only after the profiles have loaded successfully.
        /// </summary>
        private PaymentMethodsHelper paymentMethodsHelper = new PaymentMethodsHelper();

        /// <summary>
        /// These cell fields are assigned by CreateListGroupsViewModels. ValidatePaymentDetails,
        /// the request builders and UserDidScanCard read them.
        /// </summary>
        TitleDropdownCellViewModel locationVM;
        TitleDropdownCellViewModel paymentMethodVM;

        /// <summary>
        /// The amount entry and the name, address, city and zip entries are created only once and
        /// reused on every rebuild, so typed text survives a change of method or location. The
        /// dropdowns are recreated each time.
        /// </summary>
        TitleEntryCellViewModel amountVM;
        TitleEntryCellViewModel firstNameVM;
        TitleEntryCellViewModel lastNameVM;
        TitleEntryCellViewModel addressVM;
        TitleEntryCellViewModel cityVM;
        TitleDropdownCellViewModel stateVM;
        TitleEntryCellViewModel zipVM;

        /// <summary>
        /// The card and bank cells are recreated whenever their section is built. Fields of the
        /// type not currently shown keep the last instance built, and they stay null if that type
        /// was never chosen.
        /// </summary>
        TitleDropdownCellViewModel cardTypeVM;
        TitleEntryCellViewModel cardNumberVM;
        TitleDropdownCellViewModel cardExpirationMonthVM;
        TitleDropdownCellViewModel cardExpirationYearVM;
        TitleEntryCellViewModel cardCodeVM;
        TitleSwitchCellViewModel savePaymentMethodVM;

        TitleEntryCellViewModel bankRoutingNumberVM;
        TitleEntryCellViewModel bankAccountNumberVM;
        TitleDropdownCellViewModel bankAccountTypeVM;
        TitleEntryCellViewModel bankNameVM;
        TitleEntryCellViewModel bankNameInAccountVM;

        TextCellViewModel autoPayWarningVM;

        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Most services come from the DryIoc container. The platform actions service comes from
        /// Xamarin's DependencyService.
        /// </summary>
        public BillPaymentPageViewModel(IContainer diContainer)
        {
            userService = diContainer.Resolve<IUserService>();
            payBillService = diContainer.Resolve<IPayBillService>();
            getPaymentProfilesService = diContainer.Resolve<IGetPaymentProfilesService>();
            payBillWithProfileService = diContainer.Resolve<IPayBillWithProfileService>();
            getBillForLocationService = diContainer.Resolve<IGetBillForLocationService>();
            savePaymentProfileService = diContainer.Resolve<ISavePaymentProfileService>();
            deletePaymentProfileService = diContainer.Resolve<IDeletePaymentProfileService>();
            platformActionsService = DependencyService.Get<IPlatformActionsService>();

            CloseNotificationCommand = new Command((obj) => { IsAutoPayNotificationVisible = false; });
        }


        /// <summary>
        /// Declared async void, so callers start the load but cannot await it. Profiles are loaded
        /// before the bill. If either step fails, the later steps are skipped, content stays hidden
        /// and the retry button is shown. It runs again after a successful profile deletion.
        /// </summary>
        public async void LoadDataAsync()
        {
            IsContentVisible = false;
            IsLoadingIndicatorVisible = true;

            var success = false;
            if (await PreloadPaymentProfilesAsync())
            {
                if (await GetBillForLocationAsync(AccountInfo.LocationID))
                {
                    IsContentVisible = true;
                    IsLoadingIndicatorVisible = false;

                    // The first returned location becomes the selection, whichever location
                    // AccountInfo.LocationID named.
                    SelectedLocation = Locations.FirstOrDefault();

                    UpdateListItems();
                    success = true;
                }
            }

            // Every path ends here, so the loading indicator is always hidden and the retry button
            // shows exactly when a step failed.
            IsLoadingIndicatorVisible = false;
            IsRetryButtonVisible = !success;
        }

        /// <summary>
        /// Runs the blocking profile request on a worker thread. The alert and the helper update
        /// happen after the await, on the calling context. Returns false on a service failure, and
        /// LoadDataAsync then stops loading.
        /// </summary>
        private async Task<bool> PreloadPaymentProfilesAsync()
        {
            var result = await Task.Run(() =>
            {
                Log.Info("Loading payment profiles data...");

                var model = getPaymentProfilesService.GetPaymentProfiles(userService.Token, userService.Username, userService.AccountNo, AccountInfo.LocationID, out var serviceResult);

                Log.Info($"Loading result: {serviceResult}");
                if (!serviceResult.Success)
                {
                    return Result<List<PaymentProfileNetworkModel>, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return Result<List<PaymentProfileNetworkModel>, string>.Success(model);
                }
            });

            if (result.IsSuccess)
            {
                paymentMethodsHelper.UpdatePaymentMethods(result.Value);
            }
            else
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to load payment profiles, your saved payment methods will not be available ({result.Error})"));
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Used both for the first load and for a location change. On success it replaces the bill,
        /// the location list and the auto-pay notice flag. On failure it shows an alert and leaves
        /// the earlier values untouched.
        /// </summary>
        private async Task<bool> GetBillForLocationAsync(int locationID)
        {
            var result = await Task.Run(() =>
            {
                Log.Info("Loading bill for location...");

                var bill = getBillForLocationService.GetBillForLocation(userService.Token, userService.Username, userService.AccountNo, locationID, out var serviceResult);

                Log.Info($"Loading result: {serviceResult}");
                if (!serviceResult.Success)
                {
                    return Result<BillNetworkModel, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return Result<BillNetworkModel, string>.Success(bill);
                }
            });

            if (result.IsSuccess)
            {
                CurrentLocationBill = result.Value;
                Locations = result.Value.AvailableLocations;
                IsAutoPayNotificationVisible = CurrentLocationBill.IsAutoPay;
            }
            else
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to get bill payment data, please try again later ({result.Error})"));
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Replaces the whole collection rather than editing it, so the bound list redraws from the
        /// new groups.
        /// </summary>
        private void UpdateListItems()
        {
            ListGroupsViewModels = CreateListGroupsViewModels();
            IsContentVisible = true;
            IsLoadingIndicatorVisible = false;
        }


        /// <summary>
        /// Rebuilds only when the choice really changes. Picking the same entry again leaves the
        /// freshly recreated card or bank fields alone, which would otherwise lose what was typed
        /// into them.
        /// </summary>
        private void UpdateSelectedPaymentMethod(PaymentMethod newPaymentMethod)
        {
            if (selectedPaymentMethod == null || !selectedPaymentMethod.Equals(newPaymentMethod))
            {
                selectedPaymentMethod = newPaymentMethod;
                UpdateListItems();
            }
        }

        /// <summary>
        /// Produces up to three groups. The submit button is appended to the first group, after the
        /// amount. It needs Locations, SelectedLocation, the helper's PaymentMethods and
        /// AccountInfo to be set.
        /// </summary>
        private ObservableCollection<GroupHeaderCellViewModel> CreateListGroupsViewModels()
        {
            var viewModels = new ObservableCollection<GroupHeaderCellViewModel>();
            
            // Section 1: Location & Payment method
            var generalSection = new GroupHeaderCellViewModel("Location & Payment method");

            locationVM = new TitleDropdownCellViewModel
            {
                Title = "Location",
                Items = Locations.Select((LocationNetworkModel loc) => loc.Address).ToList(),
                SelectedItem = SelectedLocation.Address,
            };
            // Locations are matched by address text, so when two locations share an address the
            // first one is used.
            locationVM.SelectedItemChangedEvent += async (sender, e) =>
            {
                var selectedLocation = Locations.First(loc => loc.Address == locationVM.SelectedItem);
                if (selectedLocation != null)
                    await UpdateSelectedLocationAsync(selectedLocation);
            };

            paymentMethodVM = new TitleDropdownCellViewModel
            {
                Title = "Payment Method",
                Items = paymentMethodsHelper.PaymentMethodsStrings(),
                SelectedItem = selectedPaymentMethod.ToString(),
            };
            // A label with no matching entry gives null and is ignored, which leaves the current
            // selection in place.
            paymentMethodVM.SelectedItemChangedEvent += (sender, e) =>
            {
                var paymentMethod = paymentMethodsHelper.PaymentMethodForString(paymentMethodVM.SelectedItem);
                if (paymentMethod != null)
                    UpdateSelectedPaymentMethod(paymentMethod);
            };

            // A missing or zero balance prefills an empty field instead of zero. Grouping is
            // turned off so the prefilled text has no thousands separators.
            var amount = (CurrentLocationBill?.Balance ?? 0m) == 0m ? "" : MoneyFormatter.StringFromMoneyValue(CurrentLocationBill?.Balance ?? 0m, useGrouping: false);
            // Because the existing instance is kept, the amount is prefilled from the first loaded
            // bill only. A later location change does not refresh it.
            amountVM = amountVM ?? new TitleEntryCellViewModel { Title = "Amount, $", Value = amount, };

            generalSection.Add(locationVM);
            generalSection.Add(paymentMethodVM);
            generalSection.Add(amountVM);



            // Section 2: Billing address
            var billingAddressSection = new GroupHeaderCellViewModel("Billing Address");

            firstNameVM = firstNameVM ?? new TitleEntryCellViewModel { Title = "First Name", Value = AccountInfo.DisplayFirstName, };
            lastNameVM = lastNameVM ?? new TitleEntryCellViewModel { Title = "Last Name", Value = AccountInfo.DisplayLastName, };
            addressVM = addressVM ?? new TitleEntryCellViewModel { Title = "Address", Value = AccountInfo.CustomerAdrs1, };
            cityVM = cityVM ?? new TitleEntryCellViewModel { Title = "City", Value = AccountInfo.City, };
            // The state dropdown is recreated from AccountInfo.State on every rebuild, so a state
            // the user picked returns to the account's state when the list is rebuilt.
            stateVM = new TitleDropdownCellViewModel { Title = "State", Items = USAStates.All(), SelectedItem = AccountInfo.State, };
            zipVM = zipVM ?? new TitleEntryCellViewModel { Title = "Zip", Value = AccountInfo.ZipCode, };

            billingAddressSection.Add(firstNameVM);
            billingAddressSection.Add(lastNameVM);
            billingAddressSection.Add(addressVM);
            billingAddressSection.Add(cityVM);
            billingAddressSection.Add(stateVM);
            billingAddressSection.Add(zipVM);


            // Section 3: Payment method details
            GroupHeaderCellViewModel paymentMethodSection = null;
            // A SavedProfile selection with a null Profile matches no branch, and the list is then
            // built with no details section.
            if (selectedPaymentMethod != null && selectedPaymentMethod.Type != PaymentMethodType.Unselected)
            {
                if (selectedPaymentMethod.Type == PaymentMethodType.CreditCard)
                {
                    // The scanner's result arrives in UserDidScanCard, which writes into the card
                    // cells created just below.
                    var scanCardCommand = new Command<object>((_) => { ShowCardScanningScreen(); });
                    paymentMethodSection = new GroupHeaderCellViewModel("Card Info", "Scan credit card", scanCardCommand);


                    var cardTypes = CardTypes();
                    cardTypeVM = new TitleDropdownCellViewModel { Title = "Card Type", Items = cardTypes, SelectedItem = cardTypes[0], };
                    cardNumberVM = new TitleEntryCellViewModel { Title = "Card Number", Value = "", Keyboard = Keyboard.Numeric, };

                    var cardExpirationMonths = CardExpirationMonths();
                    // The placeholder takes index 0, so each month's number equals its index. For
                    // example, "03 - March" sits at index 3. Validation and UserDidScanCard both
                    // rely on this.
                    cardExpirationMonths.Insert(0, "<select month>");
                    cardExpirationMonthVM = new TitleDropdownCellViewModel { Title = "Expiration Month", Items = cardExpirationMonths, SelectedItem = cardExpirationMonths[0], };
                    var cardExpirationYears = CardExpirationYears();
                    // The placeholder takes index 0. The conversion back to a year subtracts
                    // nothing, because it searches the list without the placeholder.
                    cardExpirationYears.Insert(0, "<select year>");
                    cardExpirationYearVM = new TitleDropdownCellViewModel { Title = "Expiration Year", Items = cardExpirationYears, SelectedItem = cardExpirationYears[0], };

                    cardCodeVM = new TitleEntryCellViewModel { Title = "Card Code", Value = "", Keyboard = Keyboard.Numeric, };
                    // The switch is reset to off on every rebuild of this section. The payment
                    // flow reads it to decide whether to ask about saving.
                    savePaymentMethodVM = new TitleSwitchCellViewModel { Title = "Save this payment method", Value = false, };

                    paymentMethodSection.Add(cardTypeVM);
                    paymentMethodSection.Add(cardNumberVM);
                    paymentMethodSection.Add(cardExpirationMonthVM);
                    paymentMethodSection.Add(cardExpirationYearVM);
                    paymentMethodSection.Add(cardCodeVM);
                    paymentMethodSection.Add(savePaymentMethodVM);
                }
                else if (selectedPaymentMethod.Type == PaymentMethodType.BankAccount)
                {
                    paymentMethodSection = new GroupHeaderCellViewModel("Bank Account Info");

                    bankRoutingNumberVM = new TitleEntryCellViewModel { Title = "Routing Number", Value = "", };
                    bankAccountNumberVM = new TitleEntryCellViewModel { Title = "Account Number", Value = "", };
                    var bankAccountTypes = BankAccountTypes();
                    bankAccountTypeVM = new TitleDropdownCellViewModel { Title = "Account Type", Items = bankAccountTypes, SelectedItem = bankAccountTypes[0], };
                    bankNameVM = new TitleEntryCellViewModel { Title = "Bank Name", Value = "", };
                    bankNameInAccountVM = new TitleEntryCellViewModel { Title = "Name in Account", Value = "", };
                    savePaymentMethodVM = new TitleSwitchCellViewModel { Title = "Save this payment method", Value = false, };

                    paymentMethodSection.Add(bankRoutingNumberVM);
                    paymentMethodSection.Add(bankAccountNumberVM);
                    paymentMethodSection.Add(bankAccountTypeVM);
                    paymentMethodSection.Add(bankNameVM);
                    paymentMethodSection.Add(bankNameInAccountVM);
                    paymentMethodSection.Add(savePaymentMethodVM);
                }
                else if (selectedPaymentMethod.Type == PaymentMethodType.SavedProfile && selectedPaymentMethod.Profile != null)
                {
                    paymentMethodSection = new GroupHeaderCellViewModel("Payment Method Info");

                    // A card profile shows only its number, and a bank profile shows three fields.
                    // A profile with neither shows only the remove button.
                    if (!string.IsNullOrEmpty(selectedPaymentMethod.Profile.CCNumber))
                        paymentMethodSection.Add(new TitleValueCellViewModel { Title = "Card Number", Value = selectedPaymentMethod.Profile.CCNumber, });
                    else if (!string.IsNullOrEmpty(selectedPaymentMethod.Profile.BankAcctNum))
                    {
                        paymentMethodSection.Add(new TitleValueCellViewModel { Title = "Account Number", Value = selectedPaymentMethod.Profile.BankAcctNum, });
                        paymentMethodSection.Add(new TitleValueCellViewModel { Title = "Bank Name", Value = selectedPaymentMethod.Profile.BankName, });
                        paymentMethodSection.Add(new TitleValueCellViewModel { Title = "Name in Account", Value = selectedPaymentMethod.Profile.NameInTheAccount, });
                    }

                    var deleteButton = new ButtonCellViewModel { Text = "Remove this Payment Method", };
                    deleteButton.Color = Color.Red;
                    deleteButton.BorderColor = Color.Red;
                    // The handler reads the selectedPaymentMethod field when clicked, not the
                    // value it held when the button was built.
                    deleteButton.ButtonClickedEvent += async (sender, e) => { await ProcessDeletePaymentMethodButtonClick(selectedPaymentMethod.Profile.PaymentProfileID, selectedPaymentMethod.Profile.ProfileID); };
                    paymentMethodSection.Add(deleteButton);
                }
            }

            // Section 4: Payment button
            var paymentButtonVM = new ButtonCellViewModel { Text = "Submit Payment", };
            // Every rebuild creates a new button and handler, and the old ones go away with the
            // replaced collection.
            paymentButtonVM.ButtonClickedEvent += async (sender, e) => { await ProcessPaymentButtonClick(); };
            generalSection.Add(paymentButtonVM);

            viewModels.Add(generalSection);
            viewModels.Add(billingAddressSection);
            if (paymentMethodSection != null)
                viewModels.Add(paymentMethodSection);

            return viewModels;
        }

        /// <summary>
        /// Names come in CreditCardHelper.All order. The first name is the default selection in the
        /// card type dropdown.
        /// </summary>
        private List<string> CardTypes()
        {
            return CreditCardHelper.All().Select(CreditCardHelper.CardNameForType).ToList();
        }

        /// <summary>
        /// Only the month of each date is used, to get its name in the current culture. For
        /// example, month 3 gives "03 - March" under an English culture.
        /// </summary>
        private List<string> CardExpirationMonths()
        {
            var months = new List<string>();

            for (var month = 1; month <= 12; month++)
            {
                var date = new DateTime(2000, month, 1);

                months.Add($"{month:00} - {date.ToString("MMMM")}");
            }

            return months;
        }

        /// <summary>
        /// Nine entries, from the current year through eight years ahead. A year's index is its
        /// offset from the current year.
        /// </summary>
        private List<string> CardExpirationYears()
        {
            var years = new List<string>();

            var year = DateTime.Now.Year;
            while (year <= DateTime.Now.Year + 8)
            {
                years.Add($"{year}");
                ++year;
            }

            return years;
        }

        /// <summary>
        /// The first type is the default selection in the account type dropdown.
        /// </summary>
        private List<string> BankAccountTypes()
        {
            return new List<string> { "Checking", "Business", "Savings" };
        }

        private void ShowCardScanningScreen()
        {
            DependencyService.Get<ICardscanService>().ShowCardscanPicker(this);
        }

        /// <summary>
        /// Assumes the card section has been built, because it writes straight into the card cells.
        /// An unrecognised number falls back to the card type with value 0.
        /// </summary>
        public void UserDidScanCard(CardscanCreditCard creditCard)
        {
            cardNumberVM.Value = creditCard.Number;

            var cardType = CreditCardHelper.TypeForCreditCardNumber(creditCard.Number) ?? 0;
            cardTypeVM.SelectedItem = CreditCardHelper.CardNameForType(cardType);

            var month = creditCard.ExpiryMonth;
            if (!string.IsNullOrEmpty(month))
            {
                // Spaces and leading zeros are stripped before parsing. For example, " 03" becomes
                // "3", which is index 3, "03 - March". Text that fails to parse, such as "00"
                // trimmed to empty, leaves 0 and selects the placeholder.
                month = month.Trim(' ').TrimStart('0');
                int.TryParse(month, out var monthIndex);
                cardExpirationMonthVM.SelectedItem = cardExpirationMonthVM.Items[monthIndex];
            }
            else
            {
                cardExpirationMonthVM.SelectedItem = cardExpirationMonthVM.Items[0];
            }

            var year = creditCard.ExpiryYear;
            if (!string.IsNullOrEmpty(year))
            {
                // A two-digit year is prefixed with "20" so it matches the four-digit entries in
                // the year list.
                if (year.Length == 2) year = $"20{year}";
                cardExpirationYearVM.SelectedItem = year;
            }
            else
            {
                cardExpirationYearVM.SelectedItem = cardExpirationYearVM.Items[0];
            }
        }

        /// <summary>
        /// Cancelling the scanner leaves the card fields as they were.
        /// </summary>
        public void UserDidCancel()
        {
            // do nothing
        }

        /// <summary>
        /// Runs validation, the save question, payment, an optional save and then the survey, in
        /// that order. Each step runs only if the steps before it allowed the flow to continue.
        /// </summary>
        private async Task ProcessPaymentButtonClick()
        {
            platformActionsService.DismissKeyboard();


            // 1. Validate input data
            if (!ValidatePaymentDetails(out string errorMessage))
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Error", errorMessage));
                return;
            }


            // 2. Ask whether to save payment method
            var savePaymentMethod = false;
            // Skipped for saved profiles, which are already stored. When the switch is on, the
            // user is not asked again.
            if (selectedPaymentMethod != null && selectedPaymentMethod.Type != PaymentMethodType.SavedProfile && savePaymentMethodVM != null)
            {
                if (savePaymentMethodVM.Value)
                {
                    savePaymentMethod = true;
                }
                else
                {
                    // The alert callback sets the flag. The answer is collected before payment,
                    // but the method is saved only after the payment succeeds.
                    await AlertPresenter.ShowAlert(new AlertParameters("Save payment method", "Do you want to save this payment method for future purchases?", "No", "Yes", value => savePaymentMethod = value));
                }
            }


            // 3. Ask to process payment
            var paymentResult = await ProcessPaymentAsync();
            // A null error means the user cancelled the confirmation, so the flow ends without an
            // alert.
            if (paymentResult.IsError)
            {
                if (paymentResult.Error != null)
                    await AlertPresenter.ShowAlert(new AlertParameters("Error", paymentResult.Error));
                return;
            }


            // 4. Optionally save payment method
            if (savePaymentMethod)
            {
                // The payment has already gone through at this point, so a failed save is only
                // logged and the flow continues.
                if (await SavePaymentMethod())
                {
                    Log.Info("Payment method saved successfully");
                }
                else
                {
                    Log.Info("Payment method save failed, ignoring");
                }
            }

            // 5. Show survey
            var surveyPage = new BillPaymentSurveyPage(AlertPresenter, paymentResult.Value);
            // PaymentSuccessEvent fires only after the modal survey page has been dismissed.
            surveyPage.ViewModel.CloseClickedEvent += async (sender, e) =>
            {
                await PagePresenter.DismissModalPage(true);
                PaymentSuccessEvent?.Invoke(this, null);
            };
            PagePresenter.PresentModalPage(surveyPage, true);

        }

        /// <summary>
        /// Every check runs so that all bad fields are marked red at once. errorMessage keeps the
        /// generic text unless an amount check replaces it.
        /// </summary>
        private bool ValidatePaymentDetails(out string errorMessage)
        {
            errorMessage = "Incorrect fields are marked with red";

            var isValid = true;


            // 1. Validate amount
            if (!decimal.TryParse(amountVM.Value, NumberStyles.Currency, new CultureInfo("en-US"), out decimal amount))
            {
                errorMessage = "Payment amount is not correct";
                isValid = false;
            }

            if (amount <= 0)
            {
                errorMessage = "Payment amount should be greater than zero";
                isValid = false;
            }


            // isValid has been changed only by the amount checks so far, so this flag covers the
            // amount alone.
            amountVM.IsInvalid = !isValid;


            // 2. Validate billing address
            firstNameVM.IsInvalid = string.IsNullOrWhiteSpace(firstNameVM.Value);
            lastNameVM.IsInvalid = string.IsNullOrWhiteSpace(lastNameVM.Value);
            addressVM.IsInvalid = string.IsNullOrWhiteSpace(addressVM.Value);
            cityVM.IsInvalid = string.IsNullOrWhiteSpace(cityVM.Value);
            zipVM.IsInvalid = !AddressValidator.IsZipCodeValid(zipVM.Value);

            var billingAddressValid = !firstNameVM.IsInvalid && !lastNameVM.IsInvalid &&
                                      !addressVM.IsInvalid && !cityVM.IsInvalid && !zipVM.IsInvalid;


            // 3. Validate payment method data
            var paymentMethodValid = true;

            // Cleared first so that a red mark from an earlier attempt goes away once a method is
            // chosen.
            paymentMethodVM.IsInvalid = false;

            if (selectedPaymentMethod == null || selectedPaymentMethod.Type == PaymentMethodType.Unselected)
            {
                paymentMethodValid = false;
                paymentMethodVM.IsInvalid = true;
            }
            else
            {
                switch (selectedPaymentMethod.Type)
                {
                    case PaymentMethodType.SavedProfile:
                        break;

                    case PaymentMethodType.CreditCard:
                        {
                            // If the selected name maps to no card type, the number and code are
                            // not checked. The expiry checks still run.
                            var cardType = CreditCardHelper.TypeForName(cardTypeVM.SelectedItem);
                            if (cardType != null)
                            {
                                cardNumberVM.IsInvalid = !CreditCardValidator.IsCardNumberValid(cardType.Value, cardNumberVM.Value);
                                cardCodeVM.IsInvalid = !CreditCardValidator.IsCVVCodeValid(cardType.Value, cardCodeVM.Value);

                                paymentMethodValid = !cardNumberVM.IsInvalid && !cardCodeVM.IsInvalid;
                            }


                            // Index 0 is the placeholder, so it counts as "not chosen".
                            cardExpirationMonthVM.IsInvalid = cardExpirationMonthVM.Items.IndexOf(cardExpirationMonthVM.SelectedItem) == 0;
                            paymentMethodValid = paymentMethodValid && !cardExpirationMonthVM.IsInvalid;

                            cardExpirationYearVM.IsInvalid = cardExpirationYearVM.Items.IndexOf(cardExpirationYearVM.SelectedItem) == 0;
                            paymentMethodValid = paymentMethodValid && !cardExpirationYearVM.IsInvalid;
                        }
                        break;

                    case PaymentMethodType.BankAccount:
                        {
                            // The account type is not checked, because its dropdown always holds a
                            // value.
                            bankRoutingNumberVM.IsInvalid = string.IsNullOrWhiteSpace(bankRoutingNumberVM.Value);
                            bankAccountNumberVM.IsInvalid = string.IsNullOrWhiteSpace(bankAccountNumberVM.Value);
                            bankNameVM.IsInvalid = string.IsNullOrWhiteSpace(bankNameVM.Value);
                            bankNameInAccountVM.IsInvalid = string.IsNullOrWhiteSpace(bankNameInAccountVM.Value);

                            paymentMethodValid = !bankRoutingNumberVM.IsInvalid &&
                                                 !bankAccountNumberVM.IsInvalid &&
                                                 !bankNameVM.IsInvalid &&
                                                 !bankNameInAccountVM.IsInvalid;
                        }
                        break;
                }
            }

            return isValid && billingAddressValid && paymentMethodValid;
        }

        /// <summary>
        /// Parses the amount again, with the same culture as validation. Any positive amount counts
        /// as an overpayment when no bill is loaded, because the balance then defaults to zero.
        /// Failure(null) means the user cancelled.
        /// </summary>
        private async Task<Result<string, string>> ProcessPaymentAsync()
        {
            if (!decimal.TryParse(amountVM.Value, NumberStyles.Currency, new CultureInfo("en-US"), out decimal payAmount))
            {
                return Result<string, string>.Failure("pay amount is invalid");
            }

            bool proceed = false;
            var payAmountFormatted = MoneyFormatter.StringFromMoneyValue(payAmount, useGrouping: true);
            if (payAmount > (CurrentLocationBill?.Balance ?? 0m))
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Payment", $"You are paying {payAmountFormatted} which is more than is owed at this time. Are you sure you want to proceed?", cancelButtonText: "Cancel", continueButtonText: "Proceed with Overpayment", action: alertResult => proceed = alertResult));
            }
            else
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Payment", $"You will pay {payAmountFormatted}. Do you want to proceed?", cancelButtonText: "Cancel", continueButtonText: "Pay " + payAmountFormatted, action: alertResult => proceed = alertResult));
            }

            if (!proceed)
            {
                return Result<string, string>.Failure(null);
            }
            else if (selectedPaymentMethod.Type == PaymentMethodType.CreditCard || selectedPaymentMethod.Type == PaymentMethodType.BankAccount)
            {
                // New cards and bank accounts go through the plain pay service. Saved profiles go
                // through the profile-based pay service.
                return await ProcessPaymentWithNewPaymentMethodAsync(payAmount);
            }
            else if (selectedPaymentMethod.Profile != null)
            {
                return await ProcessPaymentWithPaymentProfileAsync(selectedPaymentMethod.Profile, payAmount);
            }

            return Result<string, string>.Failure("invalid payment method");
        }

        /// <summary>
        /// Builds the request from the current cells. Cells of the type never built give empty
        /// strings. The method is "CC" for a card and "ECHECK" for any other type.
        /// </summary>
        private PaymentMethodNetworkModel PaymentMethodNetworkModelFromCurrentlyEnteredData()
        {
            if (AccountInfo == null)
                return null;


            var ccExpMonth = 0;
            // Searches the month list without its placeholder, so "03 - March" is at index 2 and
            // gives 3. The placeholder or a missing cell gives 0.
            if (cardExpirationMonthVM != null && cardExpirationMonthVM.Items.IndexOf(cardExpirationMonthVM.SelectedItem) != 0)
            {
                ccExpMonth = CardExpirationMonths().IndexOf(cardExpirationMonthVM.SelectedItem) + 1;
            }

            var ccExpYear = DateTime.Now.Year;
            // The offset in the year list is added to the current year, so the third entry gives
            // the current year plus 2. The placeholder or a missing cell gives the current year.
            if (cardExpirationYearVM != null && cardExpirationYearVM.Items.IndexOf(cardExpirationYearVM.SelectedItem) != 0)
            {
                ccExpYear = DateTime.Now.Year + CardExpirationYears().IndexOf(cardExpirationYearVM.SelectedItem);
            }


            var paymentMethodModel = new PaymentMethodNetworkModel
            {
                locationID = SelectedLocation.ID,

                method = selectedPaymentMethod.Type == PaymentMethodType.CreditCard ? "CC" : "ECHECK",

                routingNumber = bankRoutingNumberVM?.Value ?? "",
                accNumber = bankAccountNumberVM?.Value ?? "",
                accType = bankAccountTypeVM?.SelectedItem ?? "",
                bankName = bankNameVM?.Value ?? "",
                bankAccName = bankNameInAccountVM?.Value ?? "",

                ccNumber = cardNumberVM?.Value ?? "",
                ccCode = cardCodeVM?.Value ?? "",
                ccExpMonth = ccExpMonth,
                ccExpYear = ccExpYear,

                fName = firstNameVM.Value,
                lName = lastNameVM.Value,
                address = addressVM.Value,
                state = stateVM.SelectedItem,
                zip = zipVM.Value,

                sourceClientType = ClientTypeComposer.CurrentUserAgent(),
            };
            // Credentials are set after the object initializer, and they come from userService,
            // not from AccountInfo.
            paymentMethodModel.token = userService.Token;
            paymentMethodModel.username = userService.Username;
            paymentMethodModel.accountNo = userService.AccountNo;

            return paymentMethodModel;
        }

        /// <summary>
        /// Returns true only when the call succeeded and the server's Success flag is set. Saved
        /// profiles are skipped. Any failure is logged, and the user is not alerted.
        /// </summary>
        private async Task<bool> SavePaymentMethod()
        {
            if (AccountInfo == null)
                return false;

            if (selectedPaymentMethod.Type == PaymentMethodType.SavedProfile)
                return false; // nothing to do

            IsLoadingIndicatorVisible = true;

            var model = PaymentMethodNetworkModelFromCurrentlyEnteredData();
            var result = await Task.Run(() =>
            {
                Log.Info("Saving payment method...");
                var apiResult = savePaymentProfileService.SavePaymentMethod(model, out var serviceResult);
                Log.Info($"Setting result: {serviceResult}");
                if (!serviceResult.Success)
                {
                    return Result<ResultWithMessageNetworkModel, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return Result<ResultWithMessageNetworkModel, string>.Success(apiResult);
                }
            });

            IsLoadingIndicatorVisible = false;

            if (result.IsSuccess && result.Value.Success)
            {
                return true;
            }

            Log.Error($"Payment method save failed, error: {result.Error}");
            return false;
        }

        /// <summary>
        /// Does nothing when the location is already selected. On failure the old selection is
        /// kept, and the rebuild resets the dropdown to its address.
        /// </summary>
        private async Task UpdateSelectedLocationAsync(LocationNetworkModel location)
        {
            if (location == null || location.ID == SelectedLocation?.ID)
                return;

            IsLoadingIndicatorVisible = true;
            if (await GetBillForLocationAsync(location.ID))
            {
                SelectedLocation = location;
            }

            IsLoadingIndicatorVisible = false;
            UpdateListItems();
        }

        /// <summary>
        /// There are three outcomes: server success returns the server's message, a server
        /// rejection passes the server's message on as the error, and a failed call returns a
        /// generic retry message.
        /// </summary>
        private async Task<Result<string, string>> ProcessPaymentWithPaymentProfileAsync(PaymentProfileNetworkModel paymentProfile, decimal payAmount)
        {
            if (AccountInfo == null)
                return Result<string, string>.Failure("account info is empty");


            var billPaymentModel = new BillPaymentWithProfileNetworkModel();
            billPaymentModel.token = userService.Token;
            billPaymentModel.username = userService.Username;
            billPaymentModel.accountNo = userService.AccountNo;
            billPaymentModel.locationID = SelectedLocation.ID;
            billPaymentModel.payAmount = payAmount;
            billPaymentModel.paymentProfileID = paymentProfile.PaymentProfileID;
            billPaymentModel.profileID = paymentProfile.ProfileID;
            billPaymentModel.fName = firstNameVM.Value;
            billPaymentModel.lName = lastNameVM.Value;
            billPaymentModel.address = addressVM.Value;
            billPaymentModel.state = stateVM.SelectedItem;
            billPaymentModel.zip = zipVM.Value;
            billPaymentModel.sourceClientType = ClientTypeComposer.CurrentUserAgent();

            IsLoadingIndicatorVisible = true;
            var result = await Task.Run(() =>
            {
                Log.Info("Process bill payment...");
                var apiResult = payBillWithProfileService.ProcessBillPayment(billPaymentModel, out var serviceResult);
                Log.Info($"Setting result: {serviceResult}");
                if (!serviceResult.Success)
                {
                    return Result<ResultWithMessageNetworkModel, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return Result<ResultWithMessageNetworkModel, string>.Success(apiResult);
                }

            });

            IsLoadingIndicatorVisible = false;

            if (result.IsSuccess && result.Value.Success)
            {
                return Result<string, string>.Success(result.Value.Message);
            }
            else if (result.IsSuccess && !result.Value.Success)
            {
                return Result<string, string>.Failure(result.Value.Message);
            }
            else
            {
                return Result<string, string>.Failure($"Unable to process payment, please try again later ({result.Error})");
            }
        }

        /// <summary>
        /// Unlike the profile path, a rejected payment and a failed call both give the same generic
        /// retry message.
        /// </summary>
        private async Task<Result<string, string>> ProcessPaymentWithNewPaymentMethodAsync(decimal payAmount)
        {
            if (AccountInfo == null)
                return Result<string, string>.Failure("account info is null");

            var paymentMethodModel = PaymentMethodNetworkModelFromCurrentlyEnteredData();
            // The payment request is built from the same method model used for saving, with the
            // amount added.
            var billPaymentModel = new BillPaymentNetworkModel(paymentMethodModel)
            {
                payAmount = payAmount,
            };

            IsLoadingIndicatorVisible = true;
            var result = await Task.Run(() =>
            {
                Log.Info("Process bill payment...");
                var apiResult = payBillService.ProcessBillPayment(billPaymentModel, out var serviceResult);
                Log.Info($"Setting result: {serviceResult}");
                if (!serviceResult.Success)
                {
                    return Result<ResultWithMessageNetworkModel, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return Result<ResultWithMessageNetworkModel, string>.Success(apiResult);
                }

            });

            IsLoadingIndicatorVisible = false;

            if (result.IsSuccess && result.Value.Success)
            {
                return Result<string, string>.Success(result.Value.Message);
            }
            else
            {
                return Result<string, string>.Failure($"Unable to process payment, please try again later ({result.Error})");
            }
        }

        /// <summary>
        /// Passes the stored profile IDs to the delete service. A successful delete reloads the
        /// profiles and the bill, so the removed entry leaves the dropdown.
        /// </summary>
        private async Task ProcessDeletePaymentMethodButtonClick(string paymentProfileId, string profileId)
        {
            if (AccountInfo == null)
                return;


            IsLoadingIndicatorVisible = true;
            var result = await Task.Run(() =>
            {
                Log.Info("Deleting payment method...");
                // The location passed here comes from userService, whereas the payment calls use
                // the location picked on the page (SelectedLocation).
                var apiResult = deletePaymentProfileService.DeletePaymentProfile(userService.Token, userService.Username, userService.AccountNo, userService.LocationId, paymentProfileId, profileId, out var serviceResult);
                Log.Info($"Delete result: {serviceResult}");
                if (!serviceResult.Success)
                {
                    return Result<bool, string>.Failure(serviceResult.UserErrorMessage);
                }
                else
                {
                    return Result<bool, string>.Success(apiResult);
                }

            });

            IsLoadingIndicatorVisible = false;

            // A failed call and a server answer of false both show the same alert.
            if (result.IsError || !result.Value)
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Error", $"Unable to delete payment method, please try again later"));
            }
            else
            {
                await AlertPresenter.ShowAlert(new AlertParameters("Success", $"Payment Method was successfully deleted"));

                // Reset before reloading so the rebuilt list does not point at the deleted
                // profile.
                selectedPaymentMethod = new PaymentMethod { Type = PaymentMethodType.Unselected };

                LoadDataAsync();
            }

        }
    }
}
