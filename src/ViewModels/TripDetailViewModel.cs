/*
 * Backs the trip detail page. Shell sets TravelerId and TripId from the query string, and the
 * TripId setter starts LoadTrip. LoadTrip shows the cached trip from the shared global trips list,
 * fetches a fresh copy through ITripService, and derives display strings and flags from it.
 * CancelToggled turns a toggle into a confirmation popup, and the popup's confirm button runs
 * UpdateTrip, which cancels or rebooks through the service, patches the shared list and navigates
 * back. ShowMap opens the map page only inside a time window around the trip and only for a
 * four-character vehicle id. Errors go either to App.MainApplication.HandleError or to
 * AppCenterAnalyze.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TelteRex.Models.Trips;
using TelteRex.Models.Travelers;
using TelteRex.Services.Trip;
using TelteRex.Exceptions;
using TelteRex.Analytic;
using TelteRex.Helpers;
using TelteRex.Platform;
using TelteRex.Theme;
using TelteRex.Styles;
using TelteRex.Views;
using Rg.Plugins.Popup.Services;
using TelteRex.Views.Popups;
using TelteRex.Data;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using AppContext = TelteRex.Platform.AppContext;

using System.Collections.Generic;

using Xamarin.Essentials;

using System.Linq;

namespace TelteRex.ViewModels
{
    /// <summary>
    /// Maps the "TravelerId" and "TripId" query parameters onto the properties. LoadTrip loads
    /// nothing unless TravelerId already holds a value when TripId is set.
    /// </summary>
    [QueryProperty(nameof(TravelerId), "TravelerId")]
    [QueryProperty(nameof(TripId), "TripId")]
    public class TripDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from Startup.ServiceProvider in the constructor. GetService returns null when
        /// no ITripService is registered, and the trip calls in LoadTrip and UpdateTrip then fail
        /// into their generic error handlers.
        /// </summary>
        private readonly ITripService _tripService;
        /// <summary>
        /// A public field rather than a property, so it raises no change notification.
        /// </summary>
        public FontImageSource BackImage;
        public TripDetailViewModel()
        {

            ShowMapCommand = new Command(async () => await ShowMap());
            setBackImage();

            setSwitchScale();

            // The handler is never detached; the application holds its theme handlers weakly, so
            // an instance that is no longer used can still be collected.
            Xamarin.Forms.Application.Current.RequestedThemeChanged +=
                Current_RequestedThemeChanged;

            _tripService = Startup.ServiceProvider.GetService<ITripService>();


        }

        public ICommand GoBackCommand
        {
            // Each read builds a new Command. ".." pops one level off the Shell navigation stack.
            get { return new Command(async () => await Shell.Current.GoToAsync("..")); }
        }
        private void setBackImage()
        {
            BackImage = new FontImageSource()
            {
                Glyph = IconFont.ThumbsUp,
                FontFamily = "FontAwesome",
                Size = 24,
            };
        }
        /// <summary>
        /// Re-picks the header colour when the app theme changes, using the same state rule as
        /// LoadTrip: cancelled, late-cancelled and Bom states get the cancel header colour.
        /// </summary>
        private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            try
            {
                if (trip != null)
                {
                    // Blocks the calling thread for 200 ms. The colour is then read from
                    // StyleConstants as they stand after the pause, so it matches the new theme
                    // only if SetTripColors has run for that theme by then.
                    System.Threading.Thread.Sleep(200);
                    if (trip.isStateCancelled || trip.isStateLateCancelled || trip.isStateBom)
                    {
                        headerColor = StyleConstants.TripHeaderColorCancel;
                    }
                    else
                    {
                        headerColor = StyleConstants.TripHeaderColor;
                    }
                }
            }
            catch (Exception ex)
            {
                // The logged key has the form "Class:Method", for example
                // "TripDetailViewModel:Current_RequestedThemeChanged", and the value is the full
                // exception text.
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                 {
                        { method.ReflectedType.Name +":"+ method.Name, ex.ToString()}
                    };
                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }


        /// <summary>
        /// Three checks must pass in order before the map opens: the time window (isMapAvailable),
        /// a state that is neither completed nor cancelled (hasMapStatusToShow), and a usable
        /// vehicle id. A failed check shows its own warning popup instead.
        /// </summary>
        public async Task ShowMap()
        {
            try
            {
                if (isMapAvailable())
                {
                    if (trip == null)
                    {
                        return;
                    }
                    else
                    {
                        if (hasMapStatusToShow())
                        {
                            String samtransVehicle = trip.samtransVehicleId;
                            // Only an id of exactly four characters is used. "1234" passes, while
                            // null, "123" or "12345" lead to PopUpMapWarningCar. CurrentCar is
                            // stored on the shared signalRViewModel before navigating, because
                            // MapPage is opened without parameters.
                            if (samtransVehicle != null && samtransVehicle.Length == 4)
                            {
                                AppContext.Instance.signalRViewModel.CurrentCar = samtransVehicle;
                               await Shell.Current.GoToAsync("MapPage");
                            }
                            else
                            {
                              await  PopUpMapWarningCar();
                            }

                        }
                        else
                        {
                            await PopUpMapWarning("Resan har status : " + trip.currentState.stateDescription);
                        }
                    }
                    
                }
                else
                {
                    await PopUpMapWarning("Resan ligger inte inom godkänt tidsintervall");

                }
            }
            catch (Exception ex)
            {
                await App.MainApplication.HandleError(ex);
            }
           
            
        }

        /// <summary>
        /// Compares lowercase substrings of the state description, so "Genomförd" or "Avbokad" in
        /// any case hides the map. A null description throws, and ShowMap's catch passes that to
        /// HandleError.
        /// </summary>
        private bool hasMapStatusToShow()
        {
            if (trip.currentState.stateDescription.ToLower().Contains("genomförd") || trip.currentState.stateDescription.ToLower().Contains("avbokad"))
            {
                return false;
            }
            return true;
        }

        private bool isMapAvailable()
        {
            if (trip == null) {
                return false;
            }
            // The window runs from 30 minutes before pickup to 60 minutes after drop-off, both
            // ends inclusive, in local time. For example, pickup 10:00 and drop-off 10:40 give a
            // window from 09:30 to 11:40.
            DateTime windowStart = trip.pickupDateTime.AddMinutes(-30);
            DateTime windowEnd = trip.dropOffDateTime.AddMinutes(60);

            bool hasWindowStarted = (windowStart <= DateTime.Now);
            bool isBeforeWindowEnd = (windowEnd >= DateTime.Now);

            if (hasWindowStarted && isBeforeWindowEnd)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public Command ShowMapCommand { get; }

        //page unique id
        private string id;
        /// <summary>
        /// Set whenever a confirmation or booking popup is pushed. CancelToggled then swallows the
        /// next toggle instead of opening another popup.
        /// </summary>
        bool isPopUp = false;
        /// <summary>
        /// Stores the id and starts LoadTrip without awaiting it, so the setter returns before the
        /// trip is loaded. No PropertyChanged is raised for TripId itself.
        /// </summary>
        public string TripId
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                LoadTrip(value);
            }
        }

        private string travelerId;
        public string TravelerId
        {
            get
            {
                return travelerId;
            }
            set
            {
                travelerId = value;
                OnPropertyChanged(nameof(TravelerId));

            }
        }

        private Dropoff _dropoff;
        public Dropoff dropoff
        {
            get
            {
                return _dropoff;
            }
            set
            {
                _dropoff = value;

                OnPropertyChanged(nameof(dropoff));
            }
        }
        private Pickup _pickup;
        public Pickup pickup
        {
            get
            {
                return _pickup;
            }
            set
            {
                _pickup = value;

                OnPropertyChanged(nameof(pickup));
            }
        }
        private Traveler _traveler;
        public Traveler traveler
        {
            get
            {
                return _traveler;
            }
            set
            {
                _traveler = value;

                OnPropertyChanged(nameof(traveler));
            }
        }
        private Trip _trip;
        public Trip trip
        {
            get
            {
                return _trip;
            }
            // Calls SetState on the new value before notifying, so the value must not be null:
            // assigning null throws NullReferenceException.
            set
            {
                _trip = value;
                _trip.SetState();
                OnPropertyChanged(nameof(trip));

            }
        }
        private bool _isCanceleingAvailable;
        /// <summary>
        /// Set by LoadTrip: true only while the pickup time is still ahead.
        /// </summary>
        public bool isCanceleingAvailable
        {
            get
            {
                return _isCanceleingAvailable;
            }
            set
            {
                _isCanceleingAvailable = value;

                OnPropertyChanged(nameof(isCanceleingAvailable));
            }
        }



        private bool _isTripCanceled;
        /// <summary>
        /// Mirrors the toggle. UpdateTrip cancels the trip when this is false and rebooks it when
        /// this is true, and PopUpConfirmation picks its prompt by the same value.
        /// </summary>
        public bool isTripCanceled
        {
            get
            {
                return _isTripCanceled;
            }
            set
            {
                _isTripCanceled = value;
                OnPropertyChanged(nameof(isTripCanceled));
            }
        }



       
        private bool _isTripSet;
        /// <summary>
        /// Set only at the end of a successful LoadTrip. Until then CancelToggled ignores toggles,
        /// so the isTripCanceled value assigned during loading opens no popup.
        /// </summary>
        public bool isTripSet
        {
            get
            {
                return _isTripSet;
            }
            set
            {
                _isTripSet = value;
                OnPropertyChanged(nameof(isTripSet));
            }
        }
        private string _headerColor;
        public string headerColor
        {
            get
            {
                return _headerColor;
            }
            set
            {
                _headerColor = value;
                OnPropertyChanged(nameof(headerColor));
            }
        }
        private bool _timeHasPassed;
        /// <summary>
        /// Set by LoadTrip. For cancelled-type states it follows the three-hour rebook rule; for
        /// other states it follows whether pickup is already past.
        /// </summary>
        public bool timeHasPassed
        {
            get
            {
                return _timeHasPassed;
            }
            set
            {
                _timeHasPassed = value;
                OnPropertyChanged(nameof(timeHasPassed));
            }
        }


      





        private bool _isDriverSet;
        public bool IsDriverSet
        {
            get
            {
                return _isDriverSet;
            }
            set
            {
                _isDriverSet = value;
                OnPropertyChanged(nameof(IsDriverSet));
            }
        }
        private string _switchScale;
        /// <summary>
        /// With isTripSet true and no popup pending, a toggle opens PopUpConfirmation, which sets
        /// isPopUp. The next call then only clears that flag, so the first toggle after a popup is
        /// shown never opens another one.
        /// </summary>
        public async Task CancelToggled(bool isCanceled)
        {
            try
            {
              
                if (isPopUp)
                {
                    isPopUp = false;
                }
                else
                {
                    if (isTripSet)
                    {
                        await PopUpConfirmation();
                    }
                    
                }

            }
            catch (Exception ex)
            {
                // Logged under a "Class:Method" key with the full exception text, and not
                // rethrown.
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                 {
                        { method.ReflectedType.Name +":" + method.Name, ex.ToString()}
                    };
                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }

        /// <summary>
        /// Runs the update on the main thread, where the popup's button was pressed, since it ends
        /// with Shell navigation.
        /// </summary>
        private async void _onButton1Press()
        {

            await UpdateTrip();

        }

        private void _onButton2Press()
        {
            // Restores the toggle state from the trip's stored cancel flag, so declining leaves
            // the toggle matching the trip.
            isTripCanceled = trip.isCancelled;

        }


        /// <summary>
        /// When _isTripCanceled is true, a rebook prompt is shown only if pickup is at least three
        /// hours away; otherwise PopUpBookingWarning(0) is shown. When it is false, the cancel
        /// prompt is always shown. Both prompts wire the same handlers and set isPopUp before
        /// pushing.
        /// </summary>
        public async Task PopUpConfirmation()
        {
         
            string message = "Är du helt säker på att du vill avboka?";
            string icon = "warning.json";
            if (_isTripCanceled)
            {
                if (isTripIsRescheduable(trip))
                {
                    message = "Är du helt säker på att du vill" + Environment.NewLine + "boka på resan igen?";
                    icon = "stars.json";
                    RgConfirmation rg = new RgConfirmation(
                                     icon,
                                  "Information",
                                  message,
                                  "Ja!", "Avbryt", true, false);
                    rg.onButton1Press += _onButton1Press;
                    rg.onButton2Press += _onButton2Press;
                    isPopUp = true;
                    await PopupNavigation.Instance.PushAsync(rg, true);
                }
                else
                {
                    await PopUpBookingWarning(0);
                }
            }
            else
            {
                RgConfirmation rg = new RgConfirmation(
                                        icon,
                                  "Information",
                                  message,
                                  "Ja!", "Avbryt", true, false);
                rg.onButton1Press += _onButton1Press;
                rg.onButton2Press += _onButton2Press;
                isPopUp = true;
                await PopupNavigation.Instance.PushAsync(rg, true);
            }
        }
        /// <summary>
        /// True when pickup is at least three hours from now. At 12:00, a 15:00 pickup qualifies
        /// and a 14:59 pickup does not. A null trip throws inside the try, is logged, and gives
        /// false.
        /// </summary>
        private bool isTripIsRescheduable(Trip trip)
        {
            try
            {
                if (trip.pickupDateTime >= DateTime.Now.AddHours(3))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                 {
                        { method.ReflectedType.Name +":" + method.Name, ex.ToString()}
                    };
                AppCenterAnalyze.AnalyzeError(ex, properties);
                return false;
            }
           
        }

        public async Task PopUpMapWarningCar()
        {
            try
            {
                string message = "Det finns tyvärr ofullständig information om bilen just nu";
                string icon = "warning.json";
                // Logs an analytics event with the trip id, the vehicle id (the text "null" when
                // there is none) and the current time before showing the popup.
                string samtransId = "null";
                if (trip.samtransVehicleId != null)
                {
                    samtransId = trip.samtransVehicleId;
                }
                var properties = new Dictionary<string, string>
                        {
                            {"Trip", "TripId : "+trip.id.ToString()+", samtransVehicleId : "+samtransId+", Tid : "+DateTime.Now.ToString("yyyy-MM-dd HH:mm")}
                        };
                AppCenterAnalyze.AnalyzeEvent("Visa karta", properties);
                RgPopInfoConfirm rg = new RgPopInfoConfirm(
                                          icon,
                                      "Kartan ej tillgänglig",
                                      message,
                                      "Ok", true);
                await PopupNavigation.Instance.PushAsync(rg, true);
            }
            catch (Exception)
            {

            }
        }
        public async Task PopUpMapWarning(string text)
        {
            RgConfirmation rg = new RgConfirmation(
                                     "warning.json",
                                  "Kartan ej tillgänglig",
                                  text,
                                  "Ok", "Avbryt", true, false);
            rg.onButton1Press += _onMapButton1Press;
            rg.onButton2Press += _onMapButton2Press;
            await PopupNavigation.Instance.PushAsync(rg, true);

        }

        /// <summary>
        /// A bookingState of 1 selects the text saying the trip cannot be unbooked. Any other
        /// value, including the 0 passed from PopUpConfirmation, selects the text saying it cannot
        /// be booked.
        /// </summary>
        public async Task PopUpBookingWarning(int bookingState)
        {
            var text = "Resan går ej att boka på";
            if (bookingState == 1)
            {
                text = "Resan går ej att boka av";
            }
            RgConfirmation rg = new RgConfirmation(
                                        "error.json",
                                     "Bokning",
                                     text,
                                     "Ok", "Avbryt", true, false);
            rg.onButton1Press += _onMapButton1Press;
            rg.onButton2Press += _onMapButton2Press;
            isPopUp = true;
            await PopupNavigation.Instance.PushAsync(rg, true);
        }

        private void _onMapButton2Press()
        {
        }

        private void _onMapButton1Press()
        {
        }

        /// <summary>
        /// The toggle value picks the call: false runs CancelTripAsync and true runs
        /// ReScheduleTripAsync. The navigation back runs after success and after handled errors,
        /// and its query passes IsChangedFromDetails=True to the previous page.
        /// </summary>
        public async Task UpdateTrip()
        {
            try
            {
                bool canceled = !_isTripCanceled;

                // Stored before the service call, so it is set even when the call fails.
                await Storage.StoreData("istoggled", "1");
                String result = "";
                if (canceled)
                {
                    result = await _tripService.CancelTripAsync(_trip.id);
                }
                else
                {
                    result = await _tripService.ReScheduleTripAsync(_trip.id);

                }
                // A null result skips patching the shared list, but IsChangedFromDetails is still
                // set to true below.
                if (result != null)
                {
                    await UpdateTripsFromResult(canceled);
                }
                AppContext.Instance.MyGlobalTripsViewModel.IsChangedFromDetails = true;
            }
            catch (TripserviceApiException tsae)
            {
                await App.MainApplication.HandleError(tsae, tsae.ErrorResponse.ErrorMessage);
            }
            catch (Exception e)
            {
                await App.MainApplication.HandleError(e);
            }
            await Shell.Current.GoToAsync("..?IsChangedFromDetails=True");
        }




        /// <summary>
        /// Patches the trip with the same id in the shared global list, not the page's own _trip.
        /// isCancelled and isBooked are set as opposites, because isTripCanceled equals !canceled
        /// here. The description becomes "Avbokad" or "Bokad" before SetState runs, so SetState
        /// sees the new values. If no trip with that id is in the list, Find returns null and the
        /// NullReferenceException reaches UpdateTrip's generic handler.
        /// </summary>
        private async Task UpdateTripsFromResult(bool canceled)
        {
            Trip updatedTrip = AppContext.Instance.MyGlobalTripsViewModel.trips.Find(t => t.id == _trip.id);
            updatedTrip.isCancelled = canceled;
            updatedTrip.isBooked = isTripCanceled;
            if (canceled)
            {
                updatedTrip.currentState.stateDescription = "Avbokad";
            }
            else
            {
                updatedTrip.currentState.stateDescription = "Bokad";
            }
            updatedTrip.SetState();
            TripHelper.SetTrip(updatedTrip, updatedTrip.traveler);
        }


        


        //filling our page data based on our unique TripId and TravelerId
        public async void LoadTrip(string tripId)
        {
            // All failures are caught inside this method, since callers of an async void method
            // cannot observe them.
            try
            {
                if (travelerId != null)
                {
                    int tripid = 0;
                    // If the id parses and the trip is in the shared list, it is shown at once
                    // while the fresh copy is fetched. A non-numeric tripId skips this, and
                    // Int32.Parse below then throws FormatException into the generic handler.
                    if (int.TryParse(tripId, out tripid))
                    {
                        if (AppContext.Instance.MyGlobalTripsViewModel.trips.Any(t => t.id == tripid))
                        {
                            trip = AppContext.Instance.MyGlobalTripsViewModel.trips.Find(t => t.id == tripid);
                        }
                    }

                    List<Traveler> activeTravelers = AppContext.Instance.MyGlobalTripsViewModel.AllTravelers;
                    // Find returns null for an unknown traveler id, and the friendlyName line then
                    // throws, so the fetched trip is never shown.
                    Traveler theTraveler = activeTravelers.Find(tr => tr.id == Int32.Parse(travelerId));
                    await TempStorage.GetAccessToken();
                    var fetchedTrip = await _tripService.GetTripAsync(Int32.Parse(tripId));
                    fetchedTrip.isBooked = !fetchedTrip.isCancelled;
                    // The state flags are read below for the header colour and the rebook window.
                    fetchedTrip.SetState();
                    fetchedTrip.friendlyDate = fetchedTrip.time.ToString("dd MMMM, yyyy");
                    // Times are zero-padded 24-hour text, for example pickup at 9:05 gives
                    // "09:05".
                    fetchedTrip.pickupTime = fetchedTrip.pickupDateTime.Hour.ToString("00") + ":" + fetchedTrip.pickupDateTime.Minute.ToString("00");
                    fetchedTrip.dropoffTime = fetchedTrip.dropOffDateTime.Hour.ToString("00") + ":" + fetchedTrip.dropOffDateTime.Minute.ToString("00");

                    // Shown as 15 minutes before pickup: a 09:05 pickup gives "08:50", and a 00:10
                    // pickup wraps to "23:55".
                    DateTime orderedTime = fetchedTrip.pickupDateTime.AddMinutes(-15);
                    fetchedTrip.orderedTime = orderedTime.Hour.ToString("00") + ":" + orderedTime.Minute.ToString("00");
                    
                    String samtransShortenedId = fetchedTrip.samtransVehicleId;

                    // Drops the first character of ids longer than two characters, so "1234"
                    // becomes "234". Null ids and ids of up to two characters are kept as they
                    // are.
                    if (samtransShortenedId != null && samtransShortenedId.Length > 2)
                    {
                        samtransShortenedId = samtransShortenedId.Substring(1);
                    }

                    fetchedTrip.friendlyVehicleId = samtransShortenedId;
                    fetchedTrip.friendlyVehicle = fetchedTrip.vehicleTypeName;
                    if (fetchedTrip.friendlyVehicle == null)
                    {
                        fetchedTrip.friendlyVehicle = "Ej registrerat";
                    }

                    if (fetchedTrip.driver != null)
                    {
                        IsDriverSet = true;
                    }
                    else
                    {
                        IsDriverSet = false;
                    }

                    // IsMadeUpDriver changes only when a driver exists and is true when the name
                    // contains '*'. With no driver, it keeps its earlier value, and a driver with
                    // a null name throws.
                    if (fetchedTrip.driver != null)
                    {
                        if (fetchedTrip.driver.name.Contains("*"))
                        {
                            IsMadeUpDriver = true;
                        }
                        else
                        {
                            IsMadeUpDriver = false;
                        }
                    }
                    
                    pickup = fetchedTrip.pickup;

                    dropoff = fetchedTrip.dropOff;
                    theTraveler.friendlyName = theTraveler.givenName + " " + theTraveler.surname;
                    traveler = theTraveler;

                    if (fetchedTrip.pickupDateTime < DateTime.Now)
                    {
                        isCanceleingAvailable = false;
                    } else{
                        isCanceleingAvailable = true;
                    }


                    isTripCanceled = fetchedTrip.isCancelled;

                    // Cancelled-type states use the three-hour rebook rule, and other states use
                    // the pickup time alone. For a pickup two hours ahead, a cancelled trip gets
                    // timeHasPassed true and an active trip gets false.
                    if (fetchedTrip.isStateCancelled || fetchedTrip.isStateLateCancelled || fetchedTrip.isStateBom)
                    {
                        headerColor = StyleConstants.TripHeaderColorCancel;

                        if (isTripIsRescheduable(fetchedTrip))
                        {
                            timeHasPassed = false;
                            
                        }
                        else
                        {
                            timeHasPassed = true;
                        }
                    }
                    else
                    {
                        headerColor = StyleConstants.TripHeaderColor;
                       
                        if (fetchedTrip.pickupDateTime > DateTime.Now)
                        {
                            timeHasPassed = false;
                            
                        }
                        else
                        {
                            
                            timeHasPassed = true;
                        }
                    }

                    // trip is replaced only after every derived field is filled, isTripSet is set
                    // after that, and CurrentTrip refers to the same object as trip.
                    TravelerViewModel tr = new TravelerViewModel(traveler);
                    TripHelper.SetTrip(fetchedTrip, tr);
                    trip = fetchedTrip;
                    isTripSet = true;
                    AppContext.Instance.MyGlobalTripsViewModel.CurrentTrip = trip;


                }
            }
            catch (TripserviceApiException tsae)
            {
                await App.MainApplication.HandleError(tsae, tsae.ErrorResponse.ErrorMessage);
            }
            catch (Exception e)
            {
                await App.MainApplication.HandleError(e);
            }

        }

        /// <summary>
        /// Opens the platform email compose screen through Xamarin.Essentials with the given
        /// subject, body and recipients. Failures are logged and not rethrown, so callers cannot
        /// tell whether the screen opened.
        /// </summary>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients,
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbnsEx)
            {
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                 {
                        { method.ReflectedType.Name +":"+ method.Name, fbnsEx.ToString()}
                    };
                AppCenterAnalyze.AnalyzeError(fbnsEx, properties);
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                 {
                        { method.ReflectedType.Name +":"+ method.Name, ex.ToString()}
                    };
                AppCenterAnalyze.AnalyzeError(ex, properties);
                // Some other exception occurred
            }
        }

        private void setSwitchScale()
        {
            // Kept as a string for binding: "1.8" on every platform except iOS, which gets "1.0".
            var switchScaleValue = "1.8";
            if(Device.RuntimePlatform == Device.iOS)
            {
                switchScaleValue = "1.0";
            }

            SwitchScale = switchScaleValue;
        }
        public string SwitchScale
        {
            get
            {
                return _switchScale;
            }
            set
            {
                SetProperty(ref _switchScale, value);
            }
        }
        private bool _isMadeUpDriver;
        public bool IsMadeUpDriver
        {
            get
            {
                return _isMadeUpDriver;
            }
            set
            {
                SetProperty(ref _isMadeUpDriver, value);
            }
        }
    }

}
