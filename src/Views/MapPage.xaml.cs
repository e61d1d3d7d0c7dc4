/*
 * Shows the current trip on a map as three pins (car, pickup and drop-off) and moves the car pin
 * as live positions arrive. The constructor builds the pins once through UpdateMap. While the page
 * is visible, it subscribes to "NotificationReceived" messages and asks the live-position view
 * model to start listening to the current car. Each message is passed to the main thread, where
 * MoveCar moves the car pin and recentres the map. OnDisappearing reverses both steps, using the
 * CarId that OnAppearing stored.
 */
using TelteRex.Analytic;
using TelteRex.Models.Cars;
using TelteRex.Models.Positions;
using TelteRex.Models.Trips;
using TelteRex.Platform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using static TelteRex.Models.Trips.Trip;
using AppContext = TelteRex.Platform.AppContext;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Holds the pins UpdateMap creates, and is handed to customMap.CustomPins, so both map
        /// collections hold the same pin objects. Each UpdateMap call adds three pins.
        /// </summary>
        List<CustomPin> customPins = new List<CustomPin>();


        public MapPage()
        {
            InitializeComponent();
            // The back button binds GoBackCommand of the live-position view model.
            BindingContext = AppContext.Instance.signalRViewModel;
            Task.Delay(2000);
            // UpdateMap is async void, so the constructor returns without waiting for geocoding,
            // and the pins appear when its awaits finish. Its errors are caught and logged inside
            // it.
            UpdateMap();
        }
        public string CarId { get; set; }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // OnDisappearing removes this subscription by the same page and message name, so
                // the name must stay identical in both places.
                MessagingCenter.Subscribe<object, PositionEventArgs>(this, "NotificationReceived", OnMessageReceived);
                // call manualy after calling subscription to take current position when you enter Page
                await AppContext.Instance.signalRViewModel.UpdatePositions();

                // Stored so OnDisappearing stops the same car that was started here, even if
                // CurrentCar changes while the page is open. When it is null, neither start nor
                // stop is called.
                CarId = AppContext.Instance.signalRViewModel.CurrentCar;
                if (CarId != null)
                {
                    await AppContext.Instance.signalRViewModel.StartListeningToCar(CarId);
                }
            }
            catch (Exception ex)
            {

                // Errors are routed to the app handler, because an exception left inside an async
                // void method cannot be caught by the caller.
                await App.MainApplication.HandleError(ex);
            }
        }

        //stop listen to position if user leave the page
        protected override async void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // Unsubscribing before stopping means no further position reaches MoveCar while
                // the listener shuts down.
                MessagingCenter.Unsubscribe<object, PositionEventArgs>(this, "NotificationReceived");

                if (CarId != null)
                {
                    await AppContext.Instance.signalRViewModel.StopListeningToCar(CarId);
                }
            }
            catch (Exception ex)
            {

                await App.MainApplication.HandleError(ex);
            }
        }

        //Notice The use of device begin to Main thread because the changes also effect ui threat.
        private void OnMessageReceived(object sender, PositionEventArgs msg)
        {
            // MoveCar changes a pin position and the visible map region, which are UI state and
            // must be changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                MoveCar(msg);
            });
        }

        /// <summary>
        /// Adds pins only when the global trips view model and its CurrentTrip both exist;
        /// otherwise the map stays empty. Pins are added in the order car, pickup, drop-off.
        /// </summary>
        private async void UpdateMap()
        {
            try
            {
                if (AppContext.Instance.MyGlobalTripsViewModel != null)
                {

                    if (AppContext.Instance.MyGlobalTripsViewModel != null && AppContext.Instance.MyGlobalTripsViewModel.CurrentTrip != null)
                    {
                        Trip trip = AppContext.Instance.MyGlobalTripsViewModel.CurrentTrip;

                        // The car starts at fixed coordinates until MoveCar receives a position.
                        // MoveCar finds this pin by its TypeOfFlag "Car".
                        CustomPin pinCar = new CustomPin
                        {
                            //Default if not saved

                            Type = PinType.SearchResult,
                            Position = new Position(59.32692547243731, 18.07255624809456),
                            Label = "Bil",
                            Address = "Startposition",
                            Name = "Bil",
                            Url = "http://xamarin.com/about/",
                            TypeOfFlag = "Car"
                        };

                        customPins.Add(pinCar);

                        Position positionPickUp;
                        // Stored coordinates count only when both are above zero. Zero or negative
                        // values send the address (street + "," + city) to geocoding, and the
                        // first result is used; with none, the stored coordinates are.
                        if (trip.pickup.latitude > 0 & trip.pickup.longitude > 0)

                        {
                            positionPickUp = new Position(trip.pickup.latitude, trip.pickup.longitude);
                        }
                        else
                        {
                            // Example: latitude 0 and longitude 18 fails the check, so
                            // "street,city" is geocoded. If no result comes back, a Location(0,
                            // 18) is used instead. Any southern or western coordinate is always
                            // geocoded.
                            Location location = (await Geocoding.GetLocationsAsync(trip.pickup.street + "," + trip.pickup.city))
                           ?.FirstOrDefault() ?? new Location(trip.pickup.latitude, trip.pickup.longitude);
                            positionPickUp = new Position(location.Latitude, location.Longitude);
                        }
                        CustomPin pinPickup = new CustomPin
                        {

                            Type = PinType.SearchResult,
                            Position = positionPickUp,
                            Label = trip.pickup.description,
                            Address = trip.pickup.street + ", " + trip.pickup.city,
                            Name = "Hämtas",
                            Url = "http://xamarin.com/about/",
                            TypeOfFlag = "Pin"
                        };
                        customPins.Add(pinPickup);

                        // Uses the same rule as the pickup: stored coordinates when both are
                        // positive, otherwise the first geocoding result, or the stored values if
                        // there is none.
                        Position positionDropOff = new Position();
                        if (trip.dropOff.latitude > 0 & trip.dropOff.longitude > 0)
                        {
                            positionDropOff = new Position(trip.dropOff.latitude, trip.dropOff.longitude);
                        }
                        else
                        {
                            Location location = (await Geocoding.GetLocationsAsync(trip.dropOff.street + "," + trip.dropOff.city))
                          ?.FirstOrDefault() ?? new Location(trip.dropOff.latitude, trip.dropOff.longitude);
                            positionDropOff = new Position(location.Latitude, location.Longitude);
                        }

                        CustomPin pinDropOff = new CustomPin
                        {

                            Type = PinType.SearchResult,
                            Position = positionDropOff,
                            Label = trip.dropOff.description,
                            Address = trip.dropOff.street + ", " + trip.dropOff.city,
                            Name = "Lämnas",
                            Url = "http://xamarin.com/about/",
                            TypeOfFlag = "Pin"
                        };
                        customPins.Add(pinDropOff);

                        // After the pins are added, the map is centred on the pickup position with
                        // a 10 km radius.
                        customMap.CustomPins = customPins;

                        customMap.Pins.Add(pinCar);
                        customMap.Pins.Add(pinPickup);
                        customMap.Pins.Add(pinDropOff);

                        //Way to move map to a position
                        customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                  new Position(positionPickUp.Latitude, positionPickUp.Longitude),
                      Distance.FromKilometers(10)));



                    }
                }


            }
            catch (Exception e)
            {

                // Errors here go only to analytics, keyed "MapPage:UpdateMap" with the full
                // exception text. No error handler is shown to the user, and the map keeps
                // whatever pins were added before the failure.
                var errorsAnalyze = new Dictionary<string, string> {
                                     { nameof(MapPage) + ":" + nameof(UpdateMap),e.ToString() }
                                 };
                AppCenterAnalyze.AnalyzeError(e, errorsAnalyze);
            }
        }

        private async void MoveCar(PositionEventArgs pos)
        {
            try
            {
                // Walks every pin on the map, and only pins whose TypeOfFlag is "Car" are moved.
                foreach (var p in customMap.Pins)
                {
                    var pin = (CustomPin)p;
                    if (p != null && pin.TypeOfFlag == "Car")
                    {
                        // A position with a zero or negative coordinate is ignored. For example,
                        // latitude 59.3 with longitude 0 leaves both the pin and the view
                        // unchanged. A valid position recentres the map on the car with a 1 km
                        // radius, closer than the initial 10 km view.
                        if (pos.Longitude > 0 && pos.Latitude > 0)
                        {
                            double longi = pos.Longitude;
                            double lati = pos.Latitude;

                            p.Position = new Position(lati, longi);
                            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                          new Position(lati, longi),
                              Distance.FromKilometers(1)));
                        }


                    }
                }

            }
            catch (Exception e)
            {
                // Failures while moving the pin go to the app error handler, unlike UpdateMap,
                // which only logs them.
                await App.MainApplication.HandleError(e);
            }
        }
    }
}
