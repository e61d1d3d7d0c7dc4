/*
 * Shows the current trip on a map as three places, the car, the pickup and the dropoff, and moves
 * the car's pin as position messages arrive. The constructor builds the places once from the trip,
 * geocoding each address. OnAppearing subscribes to "NotificationReceived" and starts listening to
 * the current car, and OnDisappearing undoes both. Each message is passed to the main thread, and
 * MoveCar then looks for the pin labelled "Bil", the name UpdateMap gives the car's place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Threading.Tasks;
using TelteRex.Models;
using Xamarin.Essentials;
using Map = Xamarin.Forms.Maps.Map;
using Position = Xamarin.Forms.Maps.Position;
using Location = TelteRex.Models.Places.Location;
using AppContext = TelteRex.Platform.AppContext;
using TelteRex.ViewModels;
using Newtonsoft.Json;
using TelteRex.Platform;
using TelteRex.Models.Places;

namespace TelteRex.Views
{
	[DesignTimeVisible(false)]
	public partial class MyMap : ContentPage
	{
		private Place currentPlace;
		/// <summary>
		/// Read from the view model on each appearance and used again on disappearing, so listening
		/// stops for the same car it started for.
		/// </summary>
		public string CarId { get; set; }

		/// <summary>
		/// Holds car, pickup and dropoff in that order and becomes the map's ItemsSource.
		/// </summary>
		private List<Place> placesList = new List<Place>();

		public MyMap()
		{
			InitializeComponent();
			Task.Delay(2000);

			// UpdateMap is async void, so the constructor returns before geocoding finishes.
			UpdateMap();
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// Pairs with the Unsubscribe in OnDisappearing, which uses the same key and message
			// type.
			MessagingCenter.Subscribe<Object, Models.Positions.PositionEventArgs>(this, "NotificationReceived", (sender, message) =>
			{
				OnMessageReceived(sender, message);
			});

			// Positions are refreshed before CurrentCar is read.
			await AppContext.Instance.signalRViewModel.UpdatePositions();

			CarId = AppContext.Instance.signalRViewModel.CurrentCar;

			// With no current car, nothing is listened to and no messages are expected.
			if (CarId != null)
			{
				await AppContext.Instance.signalRViewModel.StartListeningToCar(CarId);
			}
		}


		protected async override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<Object, Models.Positions.PositionEventArgs>(this, "NotificationReceived");

			if (CarId != null)
			{
				await AppContext.Instance.signalRViewModel.StopListeningToCar(CarId);
			}
		}


		void OnMessageReceived(Object sender, Models.Positions.PositionEventArgs msg)
		{
			// Map and pin changes must run on the UI thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				MoveCar(msg);
			});
		}

		private async void UpdateMap()
		{


			try
			{
				// If the trip or one of its stops is null, the exception is caught below and
				// logged.
				var trip = AppContext.Instance.MyGlobalTripsViewModel.CurrentTrip;

				Place car = new Place();
				car.PlaceName ="Bil";
				// The car starts at the pickup address.
				car.Address = trip.pickup.street + ", " + trip.pickup.city;				
				Location carLocation = new Location();
				// The first geocoding result is used, and the trip's stored coordinates are used
				// when the lookup returns none; the float casts keep about seven significant
				// digits.
				Xamarin.Essentials.Location geocodedCar = (await Geocoding.GetLocationsAsync(trip.pickup.street + "," + trip.pickup.city))?.FirstOrDefault()
					?? new Xamarin.Essentials.Location(trip.pickup.latitude, trip.pickup.longitude);
				carLocation.lat = (float)geocodedCar.Latitude;
				carLocation.lng = (float)geocodedCar.Longitude;
				car.Location = carLocation;
				car.Position = new Position(carLocation.lat, carLocation.lng);

				placesList.Add(car);
                currentPlace = car;

				Place pickup = new Place();
				pickup.PlaceName = trip.pickup.description;
				pickup.Address = trip.pickup.street + ", " + trip.pickup.city;
				Location pickupLocation = new Location();
				Xamarin.Essentials.Location geocodedPickup = (await Geocoding.GetLocationsAsync(trip.pickup.street + "," + trip.pickup.city))?.FirstOrDefault()
					?? new Xamarin.Essentials.Location(trip.pickup.latitude, trip.pickup.longitude);
				pickupLocation.lat = (float)geocodedPickup.Latitude;
				pickupLocation.lng = (float)geocodedPickup.Longitude;
				pickup.Location = pickupLocation;
				pickup.Position = new Position(pickupLocation.lat, pickupLocation.lng);

				placesList.Add(pickup);

				Place dropoff = new Place();
				dropoff.PlaceName = trip.dropOff.description;
				dropoff.Address = trip.dropOff.street + ", " + trip.dropOff.city;
				Location dropoffLocation = new Location();
				Xamarin.Essentials.Location geocodedDropoff = (await Geocoding.GetLocationsAsync(trip.dropOff.street + "," + trip.dropOff.city))?.FirstOrDefault()
					?? new Xamarin.Essentials.Location(trip.dropOff.latitude, trip.dropOff.longitude);
				dropoffLocation.lat = (float)geocodedDropoff.Latitude;
				dropoffLocation.lng = (float)geocodedDropoff.Longitude;
				dropoff.Location = dropoffLocation;
				dropoff.Position = new Position(dropoffLocation.lat, dropoffLocation.lng);

				placesList.Add(dropoff);

				
				// Assigned once, after all three places are in the list.
				TheMap.ItemsSource = placesList;

				// Lås på pickup
				TheMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(geocodedPickup.Latitude, geocodedPickup.Longitude), Distance.FromKilometers(10)));
			}
		
			catch(Exception e)
			{
				var errorsAnalyze = new Dictionary<string, string> {
					{ nameof(MyMap) + ":" + nameof(UpdateMap), e.ToString() }
				};
				// Logged under the key "MyMap:UpdateMap" with the full exception text.
				Analytic.AppCenterAnalyze.AnalyzeError(e, errorsAnalyze);
			}

		}


		private async Task StartTimer()
		{

			// Returning true makes the callback repeat every five seconds.
			Device.StartTimer(TimeSpan.FromSeconds(5), () =>
			{
				MoveCar(new Models.Positions.PositionEventArgs());
				return true;
			});
		}

		private void MoveCar(Models.Positions.PositionEventArgs pos)
		{
			foreach (var pin in TheMap.Pins)
			{
				if (pin != null && pin.Label == "Bil")
				{
					// Only positive coordinates move the pin, so a latitude of 59.3 with a
					// longitude of 18.1 is used, while a longitude of -0.1 or zero is ignored.
					if (pos.Longitude > 0 && pos.Latitude > 0)
					{

						// Get current position and update pin with new Lat and Lng
						double newLng = pos.Longitude;
						double newLat = pos.Latitude;
						 
						// The view is then re-centred on the car with a 10 km radius.
						pin.Position = new Position(newLat, newLng);

						// Lås på bil
						TheMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(newLat, newLng), Distance.FromKilometers(10)));
					}
				}
			}
		}
	}
}
