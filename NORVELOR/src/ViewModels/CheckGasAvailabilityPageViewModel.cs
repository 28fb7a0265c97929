/*
 * Runs the gas-availability check form: the constructor builds a single "Get Gas" group of cells
 * and keeps the input cells in fields that later methods read and write. "Use current location"
 * asks for permission, gets coordinates, reverse-geocodes them and fills the address, city, state
 * and zip cells. "Submit the Address" validates the form, fetches address candidates and shows a
 * modal selector. Picking a candidate starts UseSelectedLocation, which chains buffer,
 * polygon-path and pipe-distance calls and maps the distance to a result page. Yes on that page
 * posts a service order built from the same cells. AlertPresenter and PagePresenter must be set by
 * the owning page before any of these actions run.
 */
using DryIoc;
using NORVELOR.BusinessLogic.Helpers;
using NORVELOR.BusinessLogic.Models;
using NORVELOR.BusinessLogic.NetworkModels;
using NORVELOR.BusinessLogic.NetworkServices;
using NORVELOR.BusinessLogic.NetworkServices.Interfaces;
using NORVELOR.BusinessLogic.NetworkServices.Requests;
using NORVELOR.BusinessLogic.Services;
using NORVELOR.Controls.ExpandableList.ViewModels;
using NORVELOR.Controls.Table.ViewModels;
using NORVELOR.Helpers;
using NORVELOR.Helpers.StringValidation;
using NORVELOR.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORVELOR.ViewModels
{
    public class CheckGasAvailabilityPageViewModel : LoadingViewModel, IAlertDisplayable
    {
        /// <summary>
        /// Both services are resolved once in the constructor and used for every lookup.
        /// </summary>
        ICheckGasAvailabilityService checkGasAvailabilityService;
        ILocationService locationService;

        ObservableCollection<GroupHeaderCellViewModel> listGroupsViewModels;
        public ObservableCollection<GroupHeaderCellViewModel> ListGroupsViewModels
        {
            get { return listGroupsViewModels; }
            set { SetProperty(ref listGroupsViewModels, value); }
        }

        /// <summary>
        /// AlertPresenter must be assigned before any alert is shown, because until then this field
        /// is null and the getter throws.
        /// </summary>
        WeakReference alertPresenter; // prevents cycle reference which helps with garbage collection
        public IAlertPresenter AlertPresenter
        {
            get { return (IAlertPresenter)alertPresenter.Target; }
            set { alertPresenter = new WeakReference(value); }
        }

        /// <summary>
        /// Holds a strong reference, unlike AlertPresenter. It presents and dismisses both the
        /// selector and result modals, and it must be set before the submit button is used.
        /// </summary>
        public IPagePresenter PagePresenter { get; set; }

        /// <summary>
        /// These are only option captions. PostServiceOrder decides residential or commercial from
        /// OptionValue, not from these strings.
        /// </summary>
        private string AddressTypeResidential = "Residential";
        private string AddressTypeCommercial = "Commercial";

        //The following are input fields
        TitleEntryCellViewModel nameEntry;
        /// <summary>
        /// These cells are assigned while the list is built and are shared by ValidateFields,
        /// UseCurrentLocationButtonClickedAsync and PostServiceOrder, which read Value and set
        /// IsInvalid on them.
        /// </summary>
        TitleEntryCellViewModel phoneEntry;
        TitleEntryCellViewModel emailEntry;
        TitleEntryCellViewModel addressEntry;
        TitleEntryCellViewModel cityEntry;
        /// <summary>
        /// A read-only display cell rather than an entry. Only reverse geocoding changes its value,
        /// and that value is sent as State in the order.
        /// </summary>
        TitleValueCellViewModel stateLabel;
        TitleEntryCellViewModel zipEntry;
        DoubleOptionCellViewModel addressType;

        public CheckGasAvailabilityPageViewModel(DryIoc.IContainer diContainer)
        {
            checkGasAvailabilityService = diContainer.Resolve<ICheckGasAvailabilityService>();
            locationService = diContainer.Resolve<ILocationService>();

            IsContentVisible = true;
            IsLoadingIndicatorVisible = false;
            IsRetryButtonVisible = false;

            // The list is built once, and the fields above are populated as a side effect of this
            // call.
            ListGroupsViewModels = CreateListGroupsViewModels();
        }

        /// <summary>
        /// Cells are added in display order: the location button, then the entries, then the submit
        /// button, then the privacy note.
        /// </summary>
        private ObservableCollection<GroupHeaderCellViewModel> CreateListGroupsViewModels()
        {
            var listGroupsViewModels = new ObservableCollection<GroupHeaderCellViewModel>();

            var getGasGroup = new GroupHeaderCellViewModel("Get Gas");

            var useCurrentLocation = new UseCurrentLocationCellViewModel();
            // Clicking the cell runs the whole permission, location and geocode lookup.
            useCurrentLocation.ClickedEvent += async (sender, e) =>
            {
                await UseCurrentLocationButtonClickedAsync();
            };
            getGasGroup.Add(useCurrentLocation);

            nameEntry = new TitleEntryCellViewModel
            {
                Title = "Name*",
                Value = "",
                Keyboard = Keyboard.Text
            };

            // The mask formats the typed digits. ValidateFields later checks the formatted value
            // with PhoneNumberValidator.
            phoneEntry = new TitleEntryCellViewModel
            {
                Title = "Phone Number",
                Value = "",
                Keyboard = Keyboard.Telephone,
                Behavior = new Behaviors.MaskedBehavior
                {
                    Mask = "(XXX)XXX-XXXX",
                }
            };

            emailEntry = new TitleEntryCellViewModel
            {
                Title = "Email",
                Value = "",
                Keyboard = Keyboard.Email
            };

            addressEntry = new TitleEntryCellViewModel
            {
                Title = "Address*",
                Value = "",
                Keyboard = Keyboard.Text
            };

            cityEntry = new TitleEntryCellViewModel
            {
                Title = "City*",
                Value = "",
                Keyboard = Keyboard.Text
            };

            // Starts with a fixed value because the user can't edit the state.
            stateLabel = new TitleValueCellViewModel {Title = "State", Value = "Florida"};

            zipEntry = new TitleEntryCellViewModel
            {
                Title = "Zip*",
                Value = "",
                Keyboard = Keyboard.Numeric
            };


            // option1 (Residential) is preselected, so an untouched form is sent as residential.
            addressType = new DoubleOptionCellViewModel
            {
                Title = "Address Type",
                Option1Title = AddressTypeResidential,
                Option2Title = AddressTypeCommercial,
                OptionValue = DoubleOptionCellViewModel.ValueType.option1
            };

            getGasGroup.AddItems(new List<BaseViewModel>
            {
                nameEntry,
                phoneEntry,
                emailEntry,
                addressEntry,
                cityEntry,
                stateLabel,
                zipEntry,
                addressType
            });

            var submitAddressCell = new ButtonCellViewModel()
            {
                Text = "Submit the Address",
                Height = 50,
                Margin = new Thickness(15, 30, 15, 30),
            };
            // ResolveEnteredAddress is started without being awaited. Validation alerts, the
            // candidate lookup and the selector all run from inside it.
            submitAddressCell.ButtonClickedEvent += (sender, e) =>
            {
                ResolveEnteredAddress(); 

            };
            getGasGroup.Add(submitAddressCell);

            getGasGroup.Add(new TextCellViewModel
            {
                Text = "We may collect but do not share your data.",
                TextColor = GlobalResources.BlueTextColor,
                FontSize = 15
            });
            
            listGroupsViewModels.Add(getGasGroup);
            return listGroupsViewModels;
        }

        //Returns Failure Error: String or Success if all fields are entered
        private ResultNoValue<string> ValidateFields()
        {
            // Every IsInvalid flag is recomputed on each call, so a field fixed since the last
            // submit loses its highlight. This string is the fallback message for the case where
            // only the address, city or zip is missing.
            string error = "Please fill in the required fields";

            nameEntry.IsInvalid = string.IsNullOrWhiteSpace(nameEntry.Value);

            bool phoneIsEmpty = string.IsNullOrWhiteSpace(phoneEntry.Value);
            // On its own the phone is optional. It is flagged only when it is non-empty and fails
            // validation; the email below follows the same rule.
            phoneEntry.IsInvalid = !phoneIsEmpty && !PhoneNumberValidator.IsUSNumberValid(phoneEntry.Value);

            bool emailIsEmpty = string.IsNullOrWhiteSpace(emailEntry.Value);
            emailEntry.IsInvalid = !emailIsEmpty && !EmailValidator.IsEmailValid(emailEntry.Value);

            addressEntry.IsInvalid = string.IsNullOrWhiteSpace(addressEntry.Value);
            cityEntry.IsInvalid = string.IsNullOrWhiteSpace(cityEntry.Value);
            zipEntry.IsInvalid = string.IsNullOrWhiteSpace(zipEntry.Value);

            // At least one contact is required. For example, with both blank, both cells are
            // flagged and the error becomes the phone-or-email message.
            if (phoneIsEmpty && emailIsEmpty) //if both phone and email are empty, mark as invalid both
            {
                phoneEntry.IsInvalid = true;
                emailEntry.IsInvalid = true;
            }
            /*IsNotValid if one of name is Empty, email & phone are empty, either is malformed or address, city, or zip are empty*/
            var isNotValid = nameEntry.IsInvalid ||  (phoneEntry.IsInvalid || emailEntry.IsInvalid) || 
                                                     addressEntry.IsInvalid || cityEntry.IsInvalid || zipEntry.IsInvalid;

            // The name message takes precedence. For example, a missing name plus a missing zip
            // reports only "Please fill in your name".
            if (nameEntry.IsInvalid)//if name is empty
            {
                error = "Please fill in your name";
            }
            else if (phoneEntry.IsInvalid || emailEntry.IsInvalid)
            {
                error = "Please fill in the phone number or email field";
            }

            if (isNotValid)
            {
                return ResultNoValue<string>.Failure(error);
            }
            return ResultNoValue<string>.Success();
        }
        

        /// <summary>
        /// Each failure clears the indicator, shows an alert and returns, so the later steps run
        /// only after the earlier ones succeed.
        /// </summary>
        private async Task UseCurrentLocationButtonClickedAsync()
        {
            IsLoadingIndicatorVisible = true;
            var success = false;
            var location = Coordinates.Empty;

            var permissionResult = await locationService.GetLocationPermission(this, displayErrorOnDeniedPermission: true);
            if (permissionResult.IsSuccess)
            {
                // An empty coordinate is treated the same as a denied permission and leaves
                // success false.
                location = await locationService.GetLocationAsync(LocationService.DefaultLocatorTimeout);
                if (location.IsNotEmpty)
                {
                    success = true;
                }
            }

            if(success == false)
            {
                // The alert is posted to the main thread and isn't awaited, so the indicator
                // clears right away.
                Device.BeginInvokeOnMainThread(async () => {
                    await AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to get your current location", "OK"));
                });
                IsLoadingIndicatorVisible = false;

                return;
            }
                       
            var addressResult = await checkGasAvailabilityService.GetReverseGeolocation(location); //Computes from Geo Location to get the Address Location (Str, Zip, State)
            if (addressResult.IsError)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await AlertPresenter.ShowAlert(new AlertParameters("Error", "Unable to get address info for your location", "OK"));
                });
                IsLoadingIndicatorVisible = false;

                return;
            }

            //Fill Entries with the Computed Location Address
            addressEntry.Value = addressResult.Value?.Street;
            // Because of the null-conditional, a successful result with no value empties these
            // cells. The state cell is overwritten too, which replaces its starting value.
            cityEntry.Value = addressResult.Value?.City;
            stateLabel.Value = addressResult.Value?.State;
            zipEntry.Value = addressResult.Value?.Zip;

            IsLoadingIndicatorVisible = false;
        }

        /// <summary>
        /// Runs validation, then the candidate lookup, then the modal selector. The check itself
        /// starts only when a candidate is selected.
        /// </summary>
        private async Task ResolveEnteredAddress()
        {
            // Prevent from using the candidate if the fields are not valid
            var validate = ValidateFields();
            // Stops before any network call. The invalid cells are already flagged by
            // ValidateFields.
            if (validate.IsError)
            {
                await DisplayAlert("Error", validate.Error);
                return;
            }

            IsLoadingIndicatorVisible = true;

            // Only the address, city and zip go to the candidate search. The name, phone and email
            // are used later, in the order.
            var result = await checkGasAvailabilityService.GetAddressCandidates(addressEntry.Value, cityEntry.Value, zipEntry.Value);

            IsLoadingIndicatorVisible = false;

            // An error or an empty candidate list goes straight to the Failure result page with
            // zero coordinates and distance. Yes there still posts an order carrying those zeros.
            if (result.IsError || result.Value.Count == 0)
            {
                ShowCheckGasResults(CheckGasResultPageViewModel.ResultType.Failure, 0, 0, 0);
                return;
            }

            // Select is lazy; ToList below creates the Address objects once, before they are
            // handed to the selector.
            var candidates = result.Value.Select(candidate => new LocationSelectorPageViewModel.Address
            {
                address = candidate.Address,
                score = candidate.Score,
                geoPositionX = candidate.GeoPositionX,
                geoPositionY = candidate.GeoPositionY
            });
            // The user picks one of the candidates (in the service's order, score shown but not
            // checked here); Cancel closes the list without a check.
            var selectorPage = new LocationSelectorPage();
            selectorPage.ViewModel.SetAddresses(candidates.ToList());
            // The selector is dismissed first, and then the check starts. UseSelectedLocation
            // isn't awaited, so this handler ends as soon as the check begins.
            selectorPage.ViewModel.SelectClickedEvent += async (sender, e) =>
            {
                await PagePresenter.DismissModalPage(true);
                UseSelectedLocation(e.Address.geoPositionX, e.Address.geoPositionY);
            };
            // Cancel closes the selector and skips the check.
            selectorPage.ViewModel.CancelClickedEvent += (sender, e) => PagePresenter.DismissModalPage(true);
            await PagePresenter.PresentModalPage(selectorPage, true);
        }

        /// <summary>
        /// Three dependent calls run in order: rings around the point, polygon paths from those
        /// rings, then the distance from the point to the pipe. Any error stops the chain, clears
        /// the indicator and shows the service's user error message.
        /// </summary>
        private async void UseSelectedLocation(double geoPositionX, double geoPositionY)
        {
            IsLoadingIndicatorVisible = true;
            CheckGasResultPageViewModel.ResultType result;

            var bufferResult = await checkGasAvailabilityService.BufferGeoLocationToGetRings(geoPositionX, geoPositionY);           
            var georings = bufferResult.Value;
            if (bufferResult.IsError)
            {
                IsLoadingIndicatorVisible = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Error", $"Error processing specified address, please try again later ({bufferResult.Error?.UserErrorMessage})");
                });
                return;
            }

            var polygonPathResult = await checkGasAvailabilityService.GetPolygonPathsFromGeorings(georings);
            var polygonPaths = polygonPathResult.Value;
            // A successful call with null paths is treated as an error, since the distance call
            // needs them.
            if (polygonPathResult.IsError || polygonPaths == null)
            {
                IsLoadingIndicatorVisible = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Error", $"Error processing specified address, please try again later ({polygonPathResult.Error?.UserErrorMessage})");
                });
                return;
            }

            var distanceResult = await checkGasAvailabilityService.GetGeoLocationToPipeDistanceRequest(polygonPaths, geoPositionX, geoPositionY);
            if (distanceResult.IsError)
            {
                IsLoadingIndicatorVisible = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Error", $"Error processing specified address, please try again later ({distanceResult.Error?.UserErrorMessage})");
                });
                return;
            }
            else
            {
                IsLoadingIndicatorVisible = false;

                // Failure is preset, so any DistanceType not listed below also shows the Failure
                // page.
                result = CheckGasResultPageViewModel.ResultType.Failure;
                // For example, Guaranteed opens the Success page, Possible opens Possible, and
                // TooFar opens Failure.
                switch (checkGasAvailabilityService.DistanceTypeFromDistance(distanceResult.Value))
                {
                    case CheckGasAvailabilityService.DistanceType.Guaranteed:
                        result = CheckGasResultPageViewModel.ResultType.Success;
                        break;
                    case CheckGasAvailabilityService.DistanceType.Possible:
                        result = CheckGasResultPageViewModel.ResultType.Possible;
                        break;
                    case CheckGasAvailabilityService.DistanceType.TooFar:
                        result = CheckGasResultPageViewModel.ResultType.Failure;
                        break;
                }
                // The coordinates and distance are captured so that Yes on the result page can
                // include them in the order.
                ShowCheckGasResults(result, geoPositionX, geoPositionY, distanceResult.Value);
            }          
        }
        
        /// <summary>
        /// The DisplayedResultType setter picks the page text. Yes posts the order and closes the
        /// page only when it succeeds, so after a failure the user can tap Yes again. No and Cancel
        /// both just close the page.
        /// </summary>
        private void ShowCheckGasResults(CheckGasResultPageViewModel.ResultType resultType, double geoPositionX, double geoPositionY, double distance)
        {
            var resultPage = new CheckGasResultPage();
            resultPage.ViewModel.DisplayedResultType = resultType;
            resultPage.ViewModel.YesClickedEvent += async (sender, e) =>
            {
                // Drives the result page's own indicator, not this view model's.
                resultPage.ViewModel.IsLoadingIndicatorVisible = true;
                var result = await PostServiceOrder(geoPositionX, geoPositionY, distance);
                resultPage.ViewModel.IsLoadingIndicatorVisible = false;
                if (result.IsSuccess)
                {
                    PagePresenter.DismissModalPage(true);
                }
            };
            resultPage.ViewModel.NoClickedEvent += (sender, e) =>
            {
                PagePresenter.DismissModalPage(true);
            };
            resultPage.ViewModel.CancelClickedEvent += (sender, e) =>
            {
                PagePresenter.DismissModalPage(true);
            };
            // Not awaited, so this method returns before the modal is shown.
            PagePresenter.PresentModalPage(resultPage, true);
        }

        private async Task<ResultNoError<bool>> PostServiceOrder(double geoPositionX, double geoPositionY, double distance)
        {
            // The cells are read when Yes is tapped. Each call gets a fresh GUID, so repeated Yes
            // taps send distinct request IDs. OptionValue option1 maps to residential, and any
            // other value maps to commercial.
            var parameters = new GenerateServiceOrderRequest.Parameters
            {
                OrderRequestID = Guid.NewGuid().ToString(), // this will generate a uuid
                FullName = nameEntry.Value,
                PhoneNumber = phoneEntry.Value,
                Email = emailEntry.Value,
                Address = addressEntry.Value,
                City = cityEntry.Value,
                State = stateLabel.Value,
                Zip = zipEntry.Value,
                Latitude = 0,
                Longitude = 0,
                CandidateSelectionGeometryX = geoPositionX,
                CandidateSelectionGeometryY = geoPositionY,
                Distance = distance,
                AddressType = addressType.OptionValue == DoubleOptionCellViewModel.ValueType.option1 ? 
                                                         GenerateServiceOrderRequest.AddressType.residential :
                                                         GenerateServiceOrderRequest.AddressType.commercial
            };
            // The success alert is awaited before returning, so the result page closes only after
            // the user dismisses it.
            var orderResult = await checkGasAvailabilityService.GenerateServiceOrderRequest(parameters);
            if (orderResult.IsSuccess)
            {
                await DisplayAlert("Success", "Thank you! A Marketing representative has been notified of your request and will contact you soon. You can also contact us at 555 010 0199 for further details.");
                return ResultNoError<bool>.Success(true);
            }
            else
            {
                // Returning Failure keeps the result page open.
                await DisplayAlert("Error", $"Error sending the request, please try again later ({orderResult.Error?.UserErrorMessage})");
                return ResultNoError<bool>.Failure();
            }
        }

        /// <summary>
        /// A single-button alert shown through AlertPresenter. This instance is also handed to
        /// GetLocationPermission as the alert displayer.
        /// </summary>
        public async Task DisplayAlert(string title, string message)
        {
            await AlertPresenter.ShowAlert(new AlertParameters(title, message, "OK"));
        }

        /// <summary>
        /// Shared by all instances of this view model.
        /// </summary>
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
