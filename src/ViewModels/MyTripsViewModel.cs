/*
 * Runs the trips page. It loads upcoming and past trips from the trip service into the full lists
 * trips and oldTrips, then copies the visible part into FilteredTrips and FilteredOldTrips, which
 * Trips and OldTrips point at. A trip is visible when its traveller's ShowTrips flag is set and
 * its pickup time falls on the matching side of a cutoff one hour before now. While IsFiltering is
 * true, FilterTrips narrows the upcoming trips further by address, weekday, odd or even week, date
 * range and time of day. Theme changes recolour both lists, notifications reload the upcoming
 * list, and a failed upcoming load ends in a logout.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelteRex.Data;
using TelteRex.Exceptions;
using TelteRex.Extensions;
using TelteRex.Helpers;
using TelteRex.Models.Filter;
using TelteRex.Models.Notifications;
using TelteRex.Models.Trips;
using TelteRex.Models.Travelers;
using TelteRex.Services.Settings;
using TelteRex.Services.Traveler;
using TelteRex.Services.Trip;
using TelteRex.Theme;
using TelteRex.Views;
using TelteRex.Views.Popups;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Input;
using System.Reflection;
using TelteRex.Analytic;
using System.Globalization;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using Sentry;

namespace TelteRex.ViewModels
{
    /// <summary>
    /// Derives from BaseViewModel, which supplies the OnPropertyChanged, SetProperty and IsBusy
    /// members used throughout.
    /// </summary>
    public class MyTripsViewModel : BaseViewModel
    {
        public Trip? CurrentUpdatedTrip;
        /// <summary>
        /// GetService returns null when ITripService is not registered, which is why this field is
        /// nullable.
        /// </summary>
        private readonly ITripService? _tripService;
        private readonly IUserSettings _userService;
        private readonly ITravelerService _travelerService;

        /// <summary>
        /// UpdateThemeOnTrips and GetTripsCurrentAsync read this list, so they work on the trips
        /// currently shown and not on the full trips list.
        /// </summary>
        public ObservableCollection<Trip> Trips { get; set; }
        public ObservableCollection<Trip> OldTrips { get; set; }
        public Xamarin.Forms.Extended.InfiniteScrollCollection<Trip> OldTripsInfinite { get; set; }
        public Xamarin.Forms.Extended.InfiniteScrollCollection<Trip> TripsInfinite { get; set; }

        private List<AddressItem>? _addressList;
        private bool _isTripsRefreshing;
        private bool hasTripItems;
        private bool hasOldTripItems;
        /// <summary>
        /// SetAddresses sets this to 30 per address plus 20. The setter raises no change
        /// notification, so a binding only sees the value it had when it was first read.
        /// </summary>
        public int AddressListHeight { get; set; }
        public Dictionary<string, string> CurrentClaims { get; set; }
        public string key { get; }

        /// <summary>
        /// Set after the first load in OnAppearing. Until then, each appearance rebuilds Travelers
        /// and fetches trips.
        /// </summary>
        public bool IsInitialized { get; set; }
        /// <summary>
        /// Cleared by each successful upcoming load and set by LoadAndSetOldTrips, so the old-trips
        /// tab fetches again on its next visit after a refresh.
        /// </summary>
        public bool IsOldInitialized { get; set; }
        /// <summary>
        /// setTravelers fills this from AllTravelers. Every service call and every ShowTrips check
        /// uses this list, not AllTravelers.
        /// </summary>
        public ObservableCollection<TravelerViewModel> Travelers { get; set; }

        /// <summary>
        /// Read by setTravelers. If it is null there, the loop throws after Travelers has been
        /// cleared, so Travelers stays empty and the error is logged.
        /// </summary>
        public List<Traveler> AllTravelers { get; set; }
        public string CurrentAccessToken { get; set; }
        /// <summary>
        /// The two traveller commands differ only in which list, upcoming or old, UpdateTravelers
        /// rebuilds after the toggle.
        /// </summary>
        public Command<TravelerViewModel> TravelerCommand { get; }
        public Command<TravelerViewModel> TravelerOldCommand { get; }
        /// <summary>
        /// Goes through RefreshTrips, which clears IsFiltering, so a pull to refresh always drops
        /// an active filter.
        /// </summary>
        public Command LoadTripsCommand { get; }
        public ICommand FilterCommand { get; private set; }
        public ICommand CloseFilterCommand { get; private set; }
        public ICommand RinseFilterCommand { get; private set; }
        public ICommand StartFilterTrips { get; private set; }
        public ICommand ToggleFilterAddressesCommand { get; private set; }
        public ICommand ToggleFilterDateCommand { get; private set; }
        public ICommand CloseFilterPopupCommand { get; private set; }
        public Command<AddressItem> AddressClickedCommand { get; }

        public RangeEnabledObservableCollection<Trip> FilteredTrips { get; set; } = new RangeEnabledObservableCollection<Trip>();
        public RangeEnabledObservableCollection<Trip> FilteredOldTrips { get; set; } = new RangeEnabledObservableCollection<Trip>();

        /// <summary>
        /// After LoadTrips this holds only trips picked up no earlier than one hour ago.
        /// FilterTrips, SetAddresses and the theme handler all start from this list.
        /// </summary>
        public List<Trip> trips { get; set; }        // All trips
        /// <summary>
        /// LoadOldTrips fills this with trips picked up one hour ago or earlier.
        /// </summary>
        public List<Trip> oldTrips { get; set; }     // All old trips
        public int minutesToWaitForTripState = 1;
        private bool showLoading = true;
        /// <summary>
        /// Page size shared by every infinite-scroll loader and pager below.
        /// </summary>
        private const int PageSize = 20;
        public MyTripsViewModel()
        {
            Trips = new ObservableCollection<Trip>();
            OldTrips = new ObservableCollection<Trip>();
            Travelers = new ObservableCollection<TravelerViewModel>();

            TravelerCommand = new Command<TravelerViewModel>(TravelerClicked);
            TravelerOldCommand = new Command<TravelerViewModel>(TravelerOldClicked);
            LoadTripsCommand = new Command(async () => await RefreshTrips());
            FilterCommand = new Command(async () => await ShowFilterClicked());
            CloseFilterCommand = new Command(async () => await CloseFilterClicked());
            CloseFilterPopupCommand = new Command(async () => await CloseFilterPopupClicked());
            RinseFilterCommand = new Command(async () => await RinseFilterClicked());
            StartFilterTrips = new Command(async () => await FilterTrips());
            ToggleFilterAddressesCommand = new Command(async () => await FilterToggleAddresses());
            ToggleFilterDateCommand = new Command(async () => await FilterToggleDates());
            AddressClickedCommand = new Command<AddressItem>(AddressItemClicked);

            IsInitialized = false;

            // Both message names go to the same handler, which reloads the upcoming trips
            // whichever message arrives.
            MessagingCenter.Instance.Subscribe<object, string>(this, "SilentNotificationReceived", OnSilentMessageReceived);      // Silent messages
            MessagingCenter.Instance.Subscribe<object, string>(this, "NotificationReceived", OnSilentMessageReceived);
            CurrentUpdatedTrip = null;
            setSwitchScale();

            // The handler recolours and rebuilds both lists whenever the operating system theme
            // changes.
            Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;
            var properties = Application.Current.Properties;

            IsFiltering = false;

            // These fresh collections replace the ones from the field initialisers, and only then
            // are Trips and OldTrips pointed at them. The order matters: the aliases must refer to
            // these final instances, which the SetFiltered methods fill.
            FilteredTrips = new RangeEnabledObservableCollection<Trip>();
            FilteredOldTrips = new RangeEnabledObservableCollection<Trip>();
            // The tabbed trips page's views bind Trips and OldTrips: they show the same lists.
            Trips = FilteredTrips;
            OldTrips = FilteredOldTrips;
            trips = new List<Trip>();        // All trips
            oldTrips = new List<Trip>();     // All old trips
            // Resolved last, after every collection exists.
            _tripService = TelteRex.Platform.Startup.ServiceProvider.GetService<ITripService>();
        }

        /// <summary>
        /// Passes every traveller and noOfDays to GetTripsAsync and runs the result through
        /// TripHelper.SetTrips with the same travellers. On success, the result replaces trips. On
        /// failure, trips keeps its previous contents.
        /// </summary>
        private async Task LoadTrips(int noOfDays)
        {
            bool hasError = false;
            try
            {
                UserDialogs.Instance.ShowLoading("Uppdaterar...");
                var getTrips = await _tripService.GetTripsAsync(Travelers.ToList(), noOfDays);
                var newTrips = TripHelper.SetTrips(getTrips, Travelers.ToList());
                // Keeps pickups at or after one hour ago. For example, at 14:00 a 13:30 pickup is
                // kept and a 12:59 pickup is dropped.
                trips = newTrips.FindAll(t => t.pickupDateTime >= DateTime.Now.AddHours(-1));
                // Forces the next OnOldTripsAppearing to fetch old trips again instead of reusing
                // oldTrips.
                IsOldInitialized = false;
            }
            catch (TripserviceApiException ex)
            {
                hasError = true;
                // The service's own error message from ErrorResponse is passed on to the shared
                // handler.
                await App.MainApplication.HandleError(ex, ex.ErrorResponse.ErrorMessage, false);
            }
            catch (Exception e)
            {
                hasError = true;
                await App.MainApplication.HandleError(e);
            }
            // Runs after either catch as well, so the loading dialog shown above is always hidden.
            UserDialogs.Instance.HideLoading();
            // Any failure, whether from the API or elsewhere, logs the user out once the error has
            // been handled.
            if (hasError)
            {
                LogoutViewModel logoutViewModel = new LogoutViewModel();
                await logoutViewModel.LogOut();
            }
        }
        /// <summary>
        /// Works like LoadTrips for past trips. Errors are reported but do not log the user out,
        /// and oldTrips keeps its previous contents when the fetch fails.
        /// </summary>
        private async Task LoadOldTrips()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Uppdaterar...");
                await TempStorage.GetAccessToken();

                var getTrips = await _tripService.GetOldTripsAsync(Travelers.ToList());
                var newTrips = TripHelper.SetTrips(getTrips, Travelers.ToList(), true);
                // The inclusive cutoff mirrors LoadTrips. At 14:00 a 13:00 pickup lands here and a
                // 13:01 pickup does not.
                oldTrips = newTrips.FindAll(t => t.pickupDateTime <= DateTime.Now.AddHours(-1));
            }
            catch (TripserviceApiException ex)
            {
                await App.MainApplication.HandleError(ex, ex.ErrorResponse.ErrorMessage, false);

            }
            catch (Exception e)
            {
                await App.MainApplication.HandleError(e);
            }

            UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Clears FilteredTrips and refills the same instance, so views bound to Trips see the
        /// change. This method only ever sets HasTripItems to true, so a caller that needs it false
        /// sets it beforehand.
        /// </summary>
        private async Task SetFilteredTrips(List<Trip> tripsToShow)
        {
            FilteredTrips.Clear();
            // Same cutoff as LoadTrips, but strict. At 14:00 LoadTrips keeps a 13:00 pickup, but
            // it is not shown here. Each trip must have its traveler set, since ShowTrips is read
            // from it.
            var tmpTrips = tripsToShow.FindAll(t => t.traveler.ShowTrips).FindAll(t => t.pickupDateTime > DateTime.Now.AddHours(-1));
            FilteredTrips.InsertRange(tmpTrips);

            if (tmpTrips.Count > 0)
            {
                HasTripItems = true;
            }
            // Raised explicitly for bindings to the FilteredTrips property itself, alongside the
            // collection's own change events.
            OnPropertyChanged("FilteredTrips");
        }
        /// <summary>
        /// Mirror of SetFilteredTrips for past trips. It uses the inclusive cutoff and only ever
        /// sets HasOldTripItems.
        /// </summary>
        private async Task SetFilteredOldTrips(List<Trip> tripsToShow)
        {
            FilteredOldTrips.Clear();
            var tmpTrips = tripsToShow.FindAll(t => t.traveler.ShowTrips).FindAll(t => t.pickupDateTime <= DateTime.Now.AddHours(-1));
            FilteredOldTrips.InsertRange(tmpTrips);

            if (tmpTrips.Count > 0)
            {
                HasOldTripItems = true;
            }
            OnPropertyChanged("FilteredOldTrips");
        }
        /// <summary>
        /// IsOldInitialized is set even when LoadOldTrips failed, so later visits reuse whatever
        /// oldTrips already held.
        /// </summary>
        private async Task LoadAndSetOldTrips()
        {
            await LoadOldTrips();
            await SetFilteredOldTrips(oldTrips);
            IsOldInitialized = true;
        }

        /// <summary>
        /// Stays null until SetAddresses builds it. SetAddresses only builds it while it is null,
        /// and nothing in this class sets it back to null.
        /// </summary>
        public List<AddressItem> AddressList
        {
            get => _addressList;
            set
            {
                _addressList = value;
                OnPropertyChanged("AddressList");
            }
        }
        /// <summary>
        /// Raised around RefreshTrips so a refresh indicator can follow the reload.
        /// </summary>
        public bool IsTripsRefreshing
        {
            get => _isTripsRefreshing;
            set
            {
                _isTripsRefreshing = value;
                OnPropertyChanged("IsTripsRefreshing");
            }
        }

        /// <summary>
        /// Clears the filter flag, reloads with noOfDays 30 and shows the result, limited only by
        /// ShowTrips. LoadTrips catches its own errors, so the flag below is reset even after a
        /// failed load and its logout.
        /// </summary>
        public async Task RefreshTrips()
        {
            IsTripsRefreshing = true;
            IsFiltering = false;
            await LoadTrips(30);
            await SetFilteredTrips(trips);
            IsTripsRefreshing = false;
        }

        public Task setTripsTask { get; private set; }

        /// <summary>
        /// Wraps each Traveler from AllTravelers in a new TravelerViewModel and puts them in
        /// Travelers. Errors are logged to analytics and not rethrown.
        /// </summary>
        private void setTravelers()
        {
            try
            {
                var tmpAllTravelers = AllTravelers;
                Travelers.Clear();

                foreach (var traveler in tmpAllTravelers)
                {
                    var travelerModel = new TravelerViewModel(traveler);
                    Travelers.Add(travelerModel);
                }
            }
            catch (Exception ex)
            {
                // The class and method name form the property key, so the logged error shows where
                // it came from.
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }
        /// <summary>
        /// Returns true when no expiry is stored, or when CommonHelper.MinutesTokenExpired gives
        /// 0.2 or more. Below 0.2, for example 0.1, it requests a new token and returns
        /// App.GetNewAccessToken's result. Any exception is logged and gives false.
        /// </summary>
        public async Task<bool> CheckToken()
        {
            try
            {
                // Check if current token is valid
                var tokenExpire = await Storage.GetData("tokenexpire");

                if (tokenExpire != null)
                {
                    if (CommonHelper.MinutesTokenExpired(tokenExpire) < 0.2)
                    {
                        var res = await App.GetNewAccessToken();
                        return res;
                    }
                    else
                    {
                        return true;
                    }
                }

                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
                return false;
            }
        }
        /// <summary>
        /// Sets cancelled trips in the shown lists to the cancel palette and all others to the
        /// normal palette. It then raises change notifications for both lists on the main thread.
        /// Exceptions are ignored.
        /// </summary>
        private void UpdateThemeOnTrips()
        {
            try
            {
                foreach (var trip in Trips)
                {
                    if (trip.isCancelled)
                    {
                        trip.bodyColor = StyleConstants.TripBodyColorCancel;
                        trip.iconColor = StyleConstants.TripBodyColorCancel;
                        trip.headerColor = StyleConstants.TripHeaderColorCancel;
                    }
                    else
                    {
                        trip.bodyColor = StyleConstants.TripBodyColor;
                        trip.iconColor = StyleConstants.TripBodyColor;
                        trip.headerColor = StyleConstants.TripHeaderColor;
                    }
                }
                foreach (var oldTrip in OldTrips)
                {
                    if (oldTrip.isCancelled)
                    {
                        oldTrip.bodyColor = StyleConstants.TripBodyColorCancel;
                        oldTrip.iconColor = StyleConstants.TripBodyColorCancel;
                        oldTrip.headerColor = StyleConstants.TripHeaderColorCancel;
                    }
                    else
                    {
                        oldTrip.bodyColor = StyleConstants.TripBodyColor;
                        oldTrip.iconColor = StyleConstants.TripBodyColor;
                        oldTrip.headerColor = StyleConstants.TripHeaderColor;
                    }
                }

                // Posted to the main thread so the bindings re-read the lists on the UI thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    OnPropertyChanged("OldTrips");
                    OnPropertyChanged("Trips");
                });
            }
            catch (Exception ex)
            {
                // Closing. Dont respond
            }
        }
        /// <summary>
        /// FilterTrips uses this after filtering to choose between closing the popup and showing
        /// the no-result error.
        /// </summary>
        public bool HasTripItems
        {
            get => hasTripItems;
            set
            {
                hasTripItems = value;
                OnPropertyChanged("HasTripItems");
            }
        }
        public bool HasOldTripItems
        {
            get => hasOldTripItems;
            set
            {
                hasOldTripItems = value;
                OnPropertyChanged("HasOldTripItems");
            }
        }
        private async Task Favourite(Trip trip)
        {
            if (trip == null)
                return;

            await Application.Current.MainPage.DisplayAlert("Favourite", trip.friendlyState, "Ok");
        }
        /// <summary>
        /// async void because Command&lt;T&gt; takes an Action. UpdateTravelers catches its own
        /// exceptions.
        /// </summary>
        private async void TravelerClicked(TravelerViewModel traveler)
        {
            if (traveler == null)
                return;

            await UpdateTravelers(traveler, false);
        }
        private async void TravelerOldClicked(TravelerViewModel traveler)
        {
            if (traveler == null)
                return;

            await UpdateTravelers(traveler, true);
        }
        /// <summary>
        /// Flips ShowTrips on the matching entry in Travelers, recolours it, and rebuilds the list
        /// the tap came from. The other list is rebuilt by its appearing handler.
        /// </summary>
        private async Task UpdateTravelers(TravelerViewModel traveler, bool isOld)
        {
            try
            {
                // Single throws when no entry or more than one entry has this Id. The catch below
                // then logs it and nothing changes.
                var t = Travelers.Single(t => t.Id == traveler.Id);
                t.ShowTrips = !traveler.ShowTrips;
                t.SetColors();

                // While a filter is active, the whole filter is rerun, so the hidden traveller is
                // also removed from the filtered result.
                if (IsFiltering)
                {
                    await FilterTrips();
                    return;
                }

                // Only the tapped tab's list is rebuilt here.
                if (isOld)
                {
                    await SetFilteredOldTrips(oldTrips);
                    return;
                }

                await SetFilteredTrips(trips);
            }
            catch (Exception ex)
            {

                var method = System.Reflection.MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }

        private string _tabViewTitle;
        public string TabViewTitle
        {
            get => _tabViewTitle;
            set => SetProperty(ref _tabViewTitle, value);
        }
        /// <summary>
        /// Set by an iOS on-the-way notification to a new Trip carrying only the event's id, state
        /// and receive time. Other notifications clear it.
        /// </summary>
        public Trip? CurrentTrip { get; set; }
        private Trip? selectedTrip;

        /// <summary>
        /// The value goes straight to OnTripSelected and is never stored, so the getter returns
        /// null.
        /// </summary>
        public Trip? SelectedTrip
        {
            get => selectedTrip;
            set
            {
                OnTripSelected(value);
            }
        }

        /// <summary>
        /// Clears IsChangedFromDetails, then navigates with the traveller and trip ids as query
        /// values, for example TripDetailPage?TravelerId=5&amp;TripId=12. If the flag is true when
        /// the page next appears, OnAppearing reruns an active filter.
        /// </summary>
        private async void OnTripSelected(Trip? trip)
        {
            if (trip == null)
                return;

            // Assigns the field directly, so no change notification is raised.
            isChangedFromDetails = false;
            await Shell.Current.GoToAsync($"{nameof(TripDetailPage)}?{nameof(TripDetailViewModel.TravelerId)}={trip.travelerId}&{nameof(TripDetailViewModel.TripId)}={trip.id}");
        }

        bool isChangedFromDetails;

        public bool IsChangedFromDetails
        {
            get => isChangedFromDetails;
            set
            {
                isChangedFromDetails = value;
                OnPropertyChanged("IsChangedFromDetails");
            }
        }

        private string _switchScale;

        /// <summary>
        /// The scale for the switches is 1.0 on iOS and 1.8 on every other platform, stored as
        /// text.
        /// </summary>
        private void setSwitchScale()
        {
            string switchScaleValue = "1.8";
            if (Device.RuntimePlatform == Device.iOS)
            {
                switchScaleValue = "1.0";
            }

            SwitchScale = switchScaleValue;
        }
        public string SwitchScale
        {
            get => _switchScale;
            set => SetProperty(ref _switchScale, value);
        }
        /// <summary>
        /// Builds the filter popup's address choices from upcoming trips in pickup order. Each
        /// pickup or drop-off street longer than three characters is added once, at Position equal
        /// to its index. For example, trips A→B and B→C give A, B and C at positions 0, 1 and 2,
        /// and a height of 110.
        /// </summary>
        public async Task SetAddresses()
        {
            try
            {
                if (AddressList == null)
                {
                    var addressList = new List<AddressItem>();
                    var dateToCheck = DateTime.Now.AddHours(-1);

                    foreach (var trip in trips.Where(t => t.pickupDateTime > dateToCheck).OrderBy(o => o.pickupDateTime).ToList())
                    {
                        if (!addressList.Exists(x => x.Address == trip.pickup.street))
                        {
                            // A three-letter street is skipped and a four-letter one is kept. A
                            // null street throws here, the catch logs it, and AddressList stays
                            // null.
                            if (trip.pickup.street.Length > 3)
                            {
                                var address = new AddressItem() { Address = trip.pickup.street, IsChecked = false, Position = addressList.Count };
                                addressList.Add(address);
                            }
                        }
                        if (!addressList.Exists(x => x.Address == trip.dropOff.street))
                        {
                            if (trip.dropOff.street.Length > 3)
                            {
                                var address = new AddressItem() { Address = trip.dropOff.street, IsChecked = false, Position = addressList.Count };
                                addressList.Add(address);
                            }
                        }
                    }
                    AddressList = addressList;
                    AddressListHeight = (addressList.Count * 30) + 20;
                }
            }
            catch (Exception ex)
            {

                var method = System.Reflection.MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
            }

        }
        /// <summary>
        /// Turns the filter fields into summary texts, keeps the upcoming trips that pass all five
        /// checks, removes trips of hidden travellers and shows the result. It then either closes
        /// the filter popup or shows an error when nothing matched. IsFiltering stays true on
        /// success, so later appearances and traveller toggles rerun this filter.
        /// </summary>
        public async Task FilterTrips()
        {
            try
            {
                IsFiltering = true;
                var dateToCheck = DateTime.Now.AddHours(-1);
                // Only trips after the one-hour cutoff, in pickup order. Their count is the total
                // used in the "visar X av Y resor" text.
                List<Trip> tripsToFilter = trips.Where(t => t.pickupDateTime > dateToCheck).OrderBy(o => o.pickupDateTime).ToList();
                var noOfTripsTotal = tripsToFilter.Count;
                List<Trip> filteredTrips = new List<Trip>();
                // The sv-SE culture supplies the week rule and first weekday that GetWeekOfYear
                // uses below.
                var cultureInfo = new CultureInfo("sv-SE");
                var calendar = cultureInfo.Calendar;
                var calendarWeekRule = cultureInfo.DateTimeFormat.CalendarWeekRule;
                var firstDayOfWeek = cultureInfo.DateTimeFormat.FirstDayOfWeek;
                AddressesShown = "";

                // The summary texts use "Alla" for a criterion that restricts nothing.
                // AllFilterShown below skips those.
                if (AddressListFilter == null || AddressListFilter.Count == 0)
                {
                    AddressesShown = "Alla";
                }
                else
                {
                    foreach (var address in AddressListFilter)
                    {
                        AddressesShown = AddressesShown + address + ",";
                    }

                    // Cuts the trailing comma, so addresses A and B give "A,B".
                    AddressesShown = AddressesShown.Substring(0, AddressesShown.Length - 1);
                }

                DaysShown = CommonHelper.getShortDatesToShowForFilter(daysToFilter);

                // The date summary has four cases around the point 24 hours before now. Both dates
                // before it means no restriction. A start before it and an end after it move the
                // start to today. Both after it shows the range. Otherwise only the start is
                // shown, followed by an arrow.
                if (StartDateFilter < DateTime.Now.AddDays(-1) && EndDateFilter <= DateTime.Now.AddDays(-1))
                {
                    DateShown = "Alla";
                }
                else if (StartDateFilter < DateTime.Now.AddDays(-1) && EndDateFilter >= DateTime.Now.AddDays(-1))
                {
                    // This changes the filter itself, not only its text. For example, a start two
                    // days back with an end next week becomes today's midnight to next week, which
                    // the date check below then uses.
                    StartDateFilter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    // Year, month and day are joined with colons, with month and day padded to two
                    // digits.
                    DateShown = DateTime.Now.Year.ToString("00") + ":" + DateTime.Now.Month.ToString("00") + ":" + DateTime.Now.Day.ToString("00") + " - " + EndDateFilter.Year.ToString("00") + ":" + EndDateFilter.Month.ToString("00") + ":" + EndDateFilter.Day.ToString("00");
                }
                else if (StartDateFilter >= DateTime.Now.AddDays(-1) && EndDateFilter >= DateTime.Now.AddDays(-1))
                {
                    DateShown = StartDateFilter.Year.ToString("00") + ":" + StartDateFilter.Month.ToString("00") + ":" + StartDateFilter.Day.ToString("00") + " - " + EndDateFilter.Year.ToString("00") + ":" + EndDateFilter.Month.ToString("00") + ":" + EndDateFilter.Day.ToString("00");
                }
                else
                {
                    DateShown = StartDateFilter.Year.ToString("00") + ":" + StartDateFilter.Month.ToString("00") + ":" + StartDateFilter.Day.ToString("00") + " ->";
                }

                // A start and end of 00:00 together mean no time restriction.
                if ((StartTimeFilter.Hours == 0) && (StartTimeFilter.Minutes == 0) && (EndTimeFilter.Hours == 0) && (EndTimeFilter.Minutes == 0))
                {
                    TimeShown = "Alla";
                }
                else
                {
                    TimeShown = StartTimeFilter.Hours.ToString("00") + ":" + StartTimeFilter.Minutes.ToString("00") + " - " + EndTimeFilter.Hours.ToString("00") + ":" + EndTimeFilter.Minutes.ToString("00");
                }

                // Both week flags set or both cleared show "Alla". Otherwise the summary names the
                // chosen parity.
                if (OddWeeks || EvenWeeks)
                {
                    if (OddWeeks && EvenWeeks)
                    {
                        UnEvenShown = "Alla";
                    }
                    else if (OddWeeks)
                    {
                        UnEvenShown = "Udda veckor";
                    }
                    else
                    {
                        UnEvenShown = "Jämna veckor";
                    }
                }
                else
                {
                    UnEvenShown = "Alla";
                }
                // Each restricting summary is followed by " : ". An address A with odd weeks, and
                // no other restriction, gives "A : Udda veckor : ".
                AllFilterShown = "";
                if (AddressesShown != "Alla")
                {
                    AllFilterShown = AllFilterShown + AddressesShown + " : ";
                }
                if (DaysShown != "Alla")
                {
                    AllFilterShown = AllFilterShown + DaysShown + " : ";
                }
                if (DateShown != "Alla")
                {
                    AllFilterShown = AllFilterShown + DateShown + " : ";
                }
                if (TimeShown != "Alla")
                {
                    AllFilterShown = AllFilterShown + TimeShown + " : ";
                }
                if (UnEvenShown != "Alla")
                {
                    AllFilterShown = AllFilterShown + UnEvenShown + " : ";
                }

                foreach (var trip in tripsToFilter)
                {
                    bool isAddressOK = false;
                    bool isDaysOk = false;
                    bool isWeeksOk = false;
                    bool isDatesOk = false;
                    bool isTimeOk = false;

                    // A trip passes when either its pickup street or its drop-off street was
                    // chosen.
                    if (AddressListFilter == null || AddressListFilter.Count == 0)
                    {
                        isAddressOK = true;
                    }
                    else if (AddressListFilter.Contains(trip.pickup.street) || AddressListFilter.Contains(trip.dropOff.street))
                    {
                        isAddressOK = true;
                    }

                    // Sunday becomes 7 and the other days keep their DayOfWeek numbers 1 to 6, so
                    // Monday is 1 in daysToFilter.
                    int dayOfWeek = trip.pickupDateTime.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)trip.pickupDateTime.DayOfWeek; //Need to change start day to monday
                    // An empty daysToFilter lets every day through. When it is null, the Count
                    // check throws and control goes to the catch below.
                    if (daysToFilter != null && daysToFilter.Contains(dayOfWeek))
                    {
                        isDaysOk = true;
                    }
                    else if (daysToFilter.Count == 0) //No days chosen
                    {
                        isDaysOk = true;
                    }

                    if (OddWeeks || EvenWeeks)
                    {
                        // Under the sv-SE rule, week 7 passes only with OddWeeks and week 8 only
                        // with EvenWeeks. With both flags set, every week passes.
                        var weekNumber = calendar.GetWeekOfYear(trip.pickupDateTime, calendarWeekRule, firstDayOfWeek);

                        if (EvenWeeks && weekNumber % 2 == 0)
                        {
                            isWeeksOk = true;
                        }

                        if (OddWeeks && weekNumber % 2 == 1)
                        {
                            isWeeksOk = true;
                        }
                    }
                    else
                    {
                        isWeeksOk = true;

                    }

                    //Dates, danger: Datetime.now set to start
                    var dateToCheckFilter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

                    // Three ranges are checked in turn. A start from today on, with an end not
                    // before it, keeps pickups strictly after the start and before the day after
                    // the end, so the 10th to the 12th keeps a pickup at 23:59 on the 12th but not
                    // one at exactly 00:00 on the 10th. A long-past start with an end from now on
                    // keeps pickups from today up to the day after the end. A start after
                    // yesterday with an earlier end keeps pickups after the start. Anything else,
                    // including two default dates, passes.
                    if (StartDateFilter >= dateToCheckFilter && EndDateFilter >= StartDateFilter)
                    {
                        if (StartDateFilter < trip.pickupDateTime && trip.pickupDateTime < EndDateFilter.AddDays(1))
                        {
                            isDatesOk = true;
                        }
                    }
                    else if (StartDateFilter < DateTime.Now.AddDays(-1) && EndDateFilter >= DateTime.Now)
                    {
                        if (trip.pickupDateTime > dateToCheckFilter && trip.pickupDateTime < EndDateFilter.AddDays(1))
                        {
                            isDatesOk = true;
                        }
                    }
                    else if (StartDateFilter > DateTime.Now.AddDays(-1) && EndDateFilter <= DateTime.Now.AddDays(-1))
                    {
                        if (trip.pickupDateTime > StartDateFilter)
                        {
                            isDatesOk = true;
                        }
                    }
                    else
                    {
                        isDatesOk = true;
                    }

                    // The end is exclusive: with 08:00 to 10:00 a 09:59 pickup passes and a 10:00
                    // one does not. A window that crosses midnight, such as 22:00 to 02:00,
                    // matches no time.
                    if ((StartTimeFilter.Hours == 0) && (StartTimeFilter.Minutes == 0) && (EndTimeFilter.Hours == 0) && (EndTimeFilter.Minutes == 0))
                    {
                        isTimeOk = true;

                    }
                    else if (trip.pickupDateTime.TimeOfDay >= StartTimeFilter && trip.pickupDateTime.TimeOfDay < EndTimeFilter)
                    {
                        isTimeOk = true;
                    }

                    //Compare everything
                    if (isDatesOk && isDaysOk && isWeeksOk && isTimeOk && isAddressOK)
                    {
                        filteredTrips.Add(trip);
                    }
                }

                // Reset first, because SetFilteredTrips only ever sets it to true.
                HasTripItems = false;

                // For each traveller with ShowTrips off, that traveller's trips are removed from
                // the result. Remove finds the same Trip objects, because both lists were built
                // from trips.
                foreach (var t in Travelers)
                {
                    
                    var tripsOfTraveler = new ObservableCollection<Trip>(trips.Where(o => o.travelerId == t.Id).ToList()); 
                    foreach (var trip in tripsOfTraveler)
                    {
                        if (t.ShowTrips == false)
                        {
                            if (filteredTrips.FirstOrDefault(tt => tt.id == trip.id) != null)
                            {
                                filteredTrips.Remove(trip);
                            }
                        }
                    }
                    // This runs once per traveller, so the result is shown and HasTripItems
                    // decided on every pass, and the last pass wins. With no travellers,
                    // HasTripItems stays false.
                    if (filteredTrips.Count > 0)
                    {
                        await SetFilteredTrips(filteredTrips);
                        HasTripItems = true;
                    }
                    else
                    {
                        HasTripItems = false;
                    }
                }

                var NOfTripsFiltered = filteredTrips.Count;
                // For example, 4 matches out of 12 upcoming trips give "visar 4 av 12 resor".
                NOfTripsShown = "visar " + NOfTripsFiltered.ToString() + " av " + noOfTripsTotal.ToString() + " resor";
            }
            catch (Exception ex)
            {
                // Any failure above closes the top popup without animation and clears IsFiltering.
                // The block below still runs afterwards.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
                IsFiltering = false;
            }
            try
            {
                if (!HasTripItems)
                {
                    // Posted to the main thread, so FilterTrips returns before the error popup
                    // appears.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
                            Thread.Sleep(400);  // Wait for the popup to be closed
                        }
                        IsFiltering = false;
                        await PopUpError("Filtrera resor", "Inga resor hittades vid filtreringen ");
                    });
                }
                else
                {
                    // When trips matched, only the filter popup is closed, with animation, and
                    // IsFiltering stays true.
                    if ((Rg.Plugins.Popup.Services.PopupNavigation.Instance != null) && (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null))
                    {
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
            }

            return;
        }

        /// <summary>
        /// Summary texts written by FilterTrips for display. Each setter raises its own property
        /// name.
        /// </summary>
        public string AllFilterShown
        {
            get => _allFilterShown;
            set
            {
                _allFilterShown = value;
                OnPropertyChanged("AllFilterShown");
            }
        }

        public string AddressesShown
        {
            get => _addressesShown;
            set
            {
                _addressesShown = value;
                OnPropertyChanged("AddressesShown");
            }
        }

        public string DateShown
        {
            get => _dateShown;
            set
            {
                _dateShown = value;
                OnPropertyChanged("DateShown");
            }
        }

        public string DaysShown
        {
            get => _daysShown;
            set
            {
                _daysShown = value;
                OnPropertyChanged("DaysShown");
            }
        }

        public string UnEvenShown
        {
            get => _unEvenShown;
            set
            {
                _unEvenShown = value;
                OnPropertyChanged("UnEvenShown");
            }
        }

        public string TimeShown
        {
            get => _timeShown;
            set
            {
                _timeShown = value;
                OnPropertyChanged("TimeShown");
            }
        }

        private bool _filterAddressesVisible;   //Controls the visibility of the address lsit

        private string _allFilterShown;         //String to be shwn with current filter
        private string _addressesShown;         //String to be sh
        private string _dateShown;
        private string _daysShown;
        private string _unEvenShown;
        private string _timeShown;

        private bool _isFiltering;
        private bool _isFilteringPopUpShown;
        /// <summary>
        /// Weekday numbers with Monday as 1 and Sunday as 7, as computed in FilterTrips. Empty
        /// means every day.
        /// </summary>
        public List<int> daysToFilter;
        /// <summary>
        /// With both week flags false, or both true, every week passes.
        /// </summary>
        public bool OddWeeks;
        public bool EvenWeeks;
        /// <summary>
        /// FilterTrips compares these with yesterday and today and may move StartDateFilter to
        /// today's midnight. If both keep their default value, every trip passes the date check.
        /// </summary>
        public DateTime StartDateFilter;
        public DateTime EndDateFilter;
        /// <summary>
        /// Both at 00:00 means no time restriction. Otherwise the start is inclusive and the end
        /// exclusive.
        /// </summary>
        public TimeSpan StartTimeFilter;
        public TimeSpan EndTimeFilter;
        /// <summary>
        /// Street names kept in step by AddressItemClicked. Null or empty means every address
        /// passes.
        /// </summary>
        public List<string> AddressListFilter;

        /// <summary>
        /// True from the start of FilterTrips until the filter is cleared, closed or fails. While
        /// it is true, OnAppearing skips its normal rebuild, and UpdateTravelers and the theme
        /// handler rerun FilterTrips.
        /// </summary>
        public bool IsFiltering
        {
            get => _isFiltering;
            set
            {
                _isFiltering = value;
                OnPropertyChanged("IsFiltering");
            }
        }
        /// <summary>
        /// Guards ShowFilterClicked against opening the popup twice and is cleared about one second
        /// after the popup is pushed. The setter raises the IsFiltering notification.
        /// </summary>
        public bool IsFilteringPopUpShown
        {
            get => _isFilteringPopUpShown;
            set
            {
                _isFilteringPopUpShown = value;
                OnPropertyChanged("IsFiltering");
            }
        }

        private string _noOfTripsShown;

        public string NOfTripsShown
        {
            get => _noOfTripsShown;
            set
            {
                _noOfTripsShown = value;
                OnPropertyChanged("NOfTripsShown");
            }
        }

        public bool FilterAddressesVisible
        {
            get => _filterAddressesVisible;
            set
            {
                _filterAddressesVisible = value;
                OnPropertyChanged("FilterAddressesVisible");
            }
        }

        public bool FilterDatesVisible
        {
            get => _filterDatesVisible;
            set
            {
                _filterDatesVisible = value;
                OnPropertyChanged("FilterDatesVisible");
            }
        }

        private bool _filterDatesVisible;   //Controls the visibility of the dates during filtering

        /// <summary>
        /// Flips the flag through the property so bindings are notified.
        /// </summary>
        public async Task FilterToggleAddresses()
        {
            if (_filterAddressesVisible)
            {
                FilterAddressesVisible = false;
            }
            else
            {
                FilterAddressesVisible = true;
            }
        }
        /// <summary>
        /// Flips the dates section's visibility through the property so bindings are notified.
        /// </summary>
        public async Task FilterToggleDates()
        {
            if (_filterDatesVisible)
            {
                FilterDatesVisible = false;
            }
            else
            {
                FilterDatesVisible = true;
            }
        }
        /// <summary>
        /// Clears IsFiltering and pops the popup without waiting for the pop to finish.
        /// </summary>
        private async Task CloseFilterClicked()
        {
            IsFiltering = false;
            PopupNavigation.PopAsync(true);
        }

        /// <summary>
        /// Only clears IsFiltering. The popup stack is not touched.
        /// </summary>
        private async Task CloseFilterPopupClicked()
        {
            IsFiltering = false;
        }

        /// <summary>
        /// Returns early while the popup guard is set, so quick repeated taps open one popup. The
        /// addresses are built before the popup opens so it can list them.
        /// </summary>
        private async Task ShowFilterClicked()
        {
            if (IsFilteringPopUpShown)
            {
                return;
            }

            IsFilteringPopUpShown = true;
            await SetAddresses();

            await ShowFilterAsPopUp();
        }
        /// <summary>
        /// Shows all upcoming trips again, limited only by ShowTrips. The filter fields keep their
        /// values for the next run.
        /// </summary>
        private async Task RinseFilterClicked()
        {
            IsFiltering = false;
            await SetFilteredTrips(trips);
        }
        /// <summary>
        /// Adds a checked address once and removes an unchecked one, creating the list on first
        /// use. It reads IsChecked as already holding the new state.
        /// </summary>
        private async void AddressItemClicked(AddressItem adr)
        {
            if (adr == null)
                return;

            if (AddressListFilter == null)
            {
                AddressListFilter = new List<string>();
            }
            if (adr.IsChecked && !AddressListFilter.Contains(adr.Address))
            {
                AddressListFilter.Add(adr.Address);
            }
            else if (!adr.IsChecked && AddressListFilter.Contains(adr.Address))
            {
                AddressListFilter.Remove(adr.Address);
            }
        }
        private void ttt()
        {
            var week = ISOWeek.GetWeekOfYear(DateTime.Now);
        }
        /// <summary>
        /// Both branches pass the new theme name to the trip palette. The trips are then recoloured
        /// and both lists rebuilt on the UI thread so the items are recreated with the new colours;
        /// an active filter is run again.
        /// </summary>
        private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            if (e.RequestedTheme == OSAppTheme.Light)
            {
                StyleConstants.SetTripColors(e.RequestedTheme.ToString());
            }
            else
            {
                StyleConstants.SetTripColors(e.RequestedTheme.ToString()); 
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The colours were set on each trip when it loaded, so they are set again first.
                trips.ForEach(t => TripHelper.SetTrip(t, t.traveler));
                oldTrips.ForEach(t => TripHelper.SetTrip(t, t.traveler));
                await (IsFiltering ? FilterTrips() : SetFilteredTrips(trips));
                await SetFilteredOldTrips(oldTrips);
            });

          }

        /// <summary>
        /// Applies the current theme's trip colours each time the page appears. On the first
        /// unfiltered visit it builds Travelers and loads trips; on later unfiltered visits it only
        /// rebuilds the shown list from trips. With a filter active, it reruns FilterTrips only
        /// when IsChangedFromDetails is set. Errors end in a logout, as in LoadTrips.
        /// </summary>
        public async void OnAppearing()
        {
            bool hasError = false;
            try
            {
                IsBusy = true;
                await Storage.GetData("istoggled");

                var requestedTheme = Application.Current.RequestedTheme;
                StyleConstants.SetTripColors(requestedTheme.ToString());

                if (!IsFiltering)
                {
                    if (!IsInitialized)
                    {
                        setTravelers();
                        await LoadTrips(30);
                        await SetFilteredTrips(trips);
                        // Set after the load step even when that load failed, since LoadTrips
                        // catches its own errors.
                        IsInitialized = true;
                    }
                    else
                    {
                        await SetFilteredTrips(trips);
                    }
                }
                else
                {
                    if (IsChangedFromDetails)
                    {
                        await FilterTrips();
                    }
                }
                IsChangedFromDetails = false;
                IsBusy = false;
            }
            catch (TripserviceApiException ex)
            {
                hasError = true;
                await App.MainApplication.HandleError(ex, ex.ErrorResponse.ErrorMessage, false);
            }
            catch (Exception e)
            {
                hasError = true;
                await App.MainApplication.HandleError(e);
            }
            UserDialogs.Instance.HideLoading();
            if (hasError)
            {
                LogoutViewModel logoutViewModel = new LogoutViewModel();
                await logoutViewModel.LogOut();
            }
        }

        /// <summary>
        /// Fetches only when IsOldInitialized is false, which is at first and after each successful
        /// upcoming load. Otherwise it rebuilds from the cached oldTrips so ShowTrips changes
        /// appear.
        /// </summary>
        public async void OnOldTripsAppearing()
        {
            if (IsOldInitialized)
            {
                await SetFilteredOldTrips(oldTrips);
            }
            else
            {
                await LoadAndSetOldTrips();
            }
        }

        /// <summary>
        /// On iOS, a "tripontheway" event (in any letter case) sets CurrentTrip to a new Trip with
        /// the event's id and state; other events clear it. On Android, CurrentTrip is cleared. On
        /// both, the upcoming trips are reloaded and shown without the filter. The raw message is
        /// always logged as an analytics event, and errors are logged, not rethrown.
        /// </summary>
        private async void OnSilentMessageReceived(object sender, string msg)
        {
            try
            {
                if (TelteRex.Platform.AppContext.Instance.Platform.GetName() == "ios")
                {
                    var notification = JsonConvert.DeserializeObject<IosConvertObject>(msg);
                    if (notification.aps._event.name.ToLower() == "tripontheway")
                    {
                        Trip trip = new Trip();
                        trip.id = notification.aps._event.data.id;
                        trip.currentState = notification.aps._event.data.currentState;

                        CurrentTrip = trip;
                        CurrentTrip.lastUpdated = DateTime.Now;
                    }
                    else
                    {
                        CurrentTrip = null;
                    }


                    await LoadTrips(30);
                    await SetFilteredTrips(trips);
                }
                else if (TelteRex.Platform.AppContext.Instance.Platform.GetName() == "android")
                {
                    var message = msg;
                    // Message to process
                    if (msg.Contains("@@"))
                    {
                        message = msg.Split("@@")[2];
                    }

                    // A payload that is not valid JSON for Event throws here, so no reload happens
                    // and the error is logged.
                    var notificationEvent = JsonConvert.DeserializeObject<TelteRex.Models.Notifications.Event>(message);

                    CurrentTrip = null;
                    await LoadTrips(30);

                    await SetFilteredTrips(trips);
                }
                var properties = new Dictionary<string, string>
                  {
                      { "SilentNotification", msg },
                  };

                AppCenterAnalyze.AnalyzeEvent("VeldeBex Silent", properties);
            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }

        /// <summary>
        /// iOS only: clears CurrentTrip and showLoading and reloads the upcoming trips whatever the
        /// event name is. On other platforms it does nothing.
        /// </summary>
        private async void OnAlertMessageReceived(object sender, string msg)
        {
            try
            {
                if (TelteRex.Platform.AppContext.Instance.Platform.GetName() == "ios")
                {
                    var notification = JsonConvert.DeserializeObject<IosConvertObject>(msg);
                    var type = notification.aps._event.name;

                    CurrentTrip = null;
                    showLoading = false;

                    await LoadTrips(30);
                    await SetFilteredTrips(trips);
                }

            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var properties = new Dictionary<string, string>
                  {
                      { method.ReflectedType.Name + ":" + method.Name, ex.ToString() },
                  };

                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }

        // Popup for errors
        public async Task PopUpError(string headline, string errorText)
        {
            // Clears IsFiltering before pushing the popup. The popup's button runs
            // Success_onButtonPress, which shows all upcoming trips again.
            IsFiltering = false;
            var page = new RgSuccess("error.json", headline, errorText, "Ok");
            page.onButtonPress += Success_onButtonPress;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
        }
        public async Task ShowFilterAsPopUp()
        {
            // After the page is pushed, a background task clears the popup guard about one second
            // later.
            var page = new RgFilterPage();
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
            // Not awaited, so this method returns as soon as the page is on the stack.
            Task.Run(async () =>
                {
                    DelayIsPopUpFilterShowing();
                });
        }
        /// <summary>
        /// Blocks its thread for 1000 ms before clearing the guard. ShowFilterAsPopUp runs it on a
        /// pool thread, so the UI thread is not held.
        /// </summary>
        private async void DelayIsPopUpFilterShowing()
        {
            try
            {
                Thread.Sleep(1000);
                IsFilteringPopUpShown = false;

            }
            catch (Exception ex)
            {

            }
        }
        private void Success_onButtonPress()
        {
            IsFiltering = false;
            // The returned task is discarded, so the rebuild runs without being awaited.
            _ = SetFilteredTrips(trips);
        }



        public Xamarin.Forms.Extended.InfiniteScrollCollection<Trip> Items { get; set; }

        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Returns one page of the full trips list after a 100 ms delay. With PageSize 20, page 0
        /// is items 0 to 19, and a page past the end is empty.
        /// </summary>
        public async Task<List<Trip>> GetItemsAsync(int pageIndex, int pageSize)
        {
            await Task.Delay(100);

            return trips.Skip(pageIndex * pageSize).Take(pageSize).ToList();

        }

        public bool IsWorking { get; set; }
        /// <summary>
        /// Creates Items with a loader that works out the next page from the loaded count and sets
        /// RefreshCommand to clear and reload. It then starts loading the first page. Setup
        /// exceptions are ignored.
        /// </summary>
        public void setInitialTestInfiniteScroll()
        {
            try
            {
                Items = new Xamarin.Forms.Extended.InfiniteScrollCollection<Trip>
                {
                    OnLoadMore = async () =>
                    {
                        // load the next page
                        var pageIndex = (Items.Count + PageSize - 1) / PageSize;

                        // For example, 20 loaded items give page 1, which is items 20 to 39. A page
                        // that came back part full was the last: 7 loaded items also give page 1,
                        // which is empty, so the list stops growing.
                        var items = await GetItemsAsync(pageIndex, PageSize);

                        // return the items that need to be added
                        return items;
                    }
                };

                RefreshCommand = new Command(() =>
                {
                    // clear the current items
                    Items.Clear();

                    // invoke LoadMore to have the initial set of items loaded
                    Items.LoadMoreAsync();
                });

                // initial items
                Items.LoadMoreAsync();
            }
            catch (Exception)
            {
                
            }
        }

        
        public bool IsWorkingTrips { get; set; }
        public ICommand RefreshCommandTrips { get; private set; }

        /// <summary>
        /// Pages through Trips, the shown upcoming list, not the full trips list.
        /// </summary>
        public async Task<List<Trip>> GetTripsCurrentAsync(int pageIndex, int pageSize)
        {
            await Task.Delay(100);
            return this.Trips.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }
        /// <summary>
        /// Builds TripsInfinite over Trips and sets RefreshCommandTrips to clear it and load again.
        /// Setup exceptions are ignored.
        /// </summary>
        private void setInitialTripsInfiniteScroll()
        {
            try
            {
                TripsInfinite = new Xamarin.Forms.Extended.InfiniteScrollCollection<Trip>
                {
                    OnLoadMore = async () =>
                    {
                        // load the next page
                        var pageIndex = this.TripsInfinite.Count / PageSize;

                        var items = await GetTripsCurrentAsync(pageIndex + 1, PageSize);

                        // return the items that need to be added
                        return items;
                    }
                };

                RefreshCommandTrips = new Command(() =>
                {
                    // clear the current items
                    this.TripsInfinite.Clear();

                    // invoke LoadMore to have the initial set of items loaded
                    this.TripsInfinite.LoadMoreAsync();
                });

                // initial items
                this.TripsInfinite.LoadMoreAsync();
            }
            catch (Exception)
            {

            }
        }


        public bool IsWorkingOldTrips { get; set; }
        public ICommand RefreshCommandOld { get; private set; }

        /// <summary>
        /// Pages through OldTrips, the shown past list. Page n is items n*20 to n*20+19.
        /// </summary>
        public async Task<List<Trip>> GetTripsOldAsync(int pageIndex, int pageSize)
        {
            await Task.Delay(100);
            return this.OldTrips.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }
        private void setInitialOldTripsInfiniteScroll()
        {
            try
            {
                // The loader takes the page number from Count / PageSize, so 20 loaded items
                // request page 1, which is items 20 to 39.
                OldTripsInfinite = new Xamarin.Forms.Extended.InfiniteScrollCollection<Trip>
                {
                    OnLoadMore = async () =>
                    {
                        // load the next page
                        var pageIndex = this.OldTripsInfinite.Count / PageSize;

                        var items = await GetTripsOldAsync(pageIndex, PageSize);

                        // return the items that need to be added
                        return items;
                    }
                };

                RefreshCommandOld = new Command(() =>
                {
                    // clear the current items
                    this.OldTripsInfinite.Clear();

                    // invoke LoadMore to have the initial set of items loaded
                    this.OldTripsInfinite.LoadMoreAsync();
                });

                // initial items
                this.OldTripsInfinite.LoadMoreAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears OldTripsInfinite, waits for its first page, then raises the change notification.
        /// It does nothing until setInitialOldTripsInfiniteScroll has created the collection, and
        /// errors are ignored.
        /// </summary>
        private async Task RefreshOldTrips()
        {
            try
            {
                if (OldTripsInfinite != null)
                {
                    this.OldTripsInfinite.Clear();
                    await this.OldTripsInfinite.LoadMoreAsync();
                    OnPropertyChanged("OldTripsInfinite");
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The three text values below notify through SetProperty. TesterCode starts as an empty
        /// string and the other two as null.
        /// </summary>
        private string _testPhone;

        public string TestPhone
        {
            set => SetProperty(ref _testPhone, value);
            get => _testPhone;
        }

        private string _testEmail;

        public string TestEmail
        {
            set => SetProperty(ref _testEmail, value);
            get => _testEmail;
            
        }
        private string _testerCode = "";

        public string TesterCode
        {
            set => SetProperty(ref _testerCode, value);
            get => _testerCode;
        }

    }
}
