/*
 * A Xamarin.Forms page that lists trips from the app-wide trips view model and feeds them to the
 * list in batches. The constructor prepares that shared view model and makes it the binding
 * context. As the list nears its end, the page copies further trips from the view model's OldTrips
 * in blocks of twenty, and a counter field records how many have been handed out so far.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelteRex.Models.Trips;
using TelteRex.Platform;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTripFilterPage : ContentPage
    {
        MyTripsViewModel _viewModel;
        private const int PageSize = 2;

        public ObservableCollection<Trip> TripsForList { get; set; }

        /// <summary>
        /// Number of OldTrips entries already handed out by GetMoreTrips, which is also the index
        /// where the next batch starts.
        /// </summary>
        int collectedTrips = 0;

        public MyTripFilterPage()
        {
      
            InitializeComponent();
            // The list binds Items and the Reload button RefreshCommand, made here from the trips
            // loaded so far.
            AppContext.Instance.MyGlobalTripsViewModel.setInitialTestInfiniteScroll();
            BindingContext = _viewModel = AppContext.Instance.MyGlobalTripsViewModel;
  
        }

     


        public InfiniteScrollCollection<Trip> Items { get; set; }


        private async System.Threading.Tasks.Task loadDataAsync()
        {
            // Requests the first page, starting at index 0 and holding PageSize (2) items.
            var loadedData = await _viewModel.GetItemsAsync(0, PageSize);
            Items.AddRange(loadedData);
            TripListFilter.ItemsSource = Items;
        }


        void TripListFilter_RemainingItemsThresholdReached(object sender, System.EventArgs e)
        {
            try
            {
                // Each time the threshold is reached, up to 20 more trips are appended to
                // TripsForList.
                var newTrips = GetMoreTrips(20);
                foreach (var trip in newTrips)
                {
                    TripsForList.Add(trip);
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies up to noOfTrips entries from OldTrips, starting at collectedTrips and stopping at
        /// the end of the list, then advances the counter. For example, with 45 old trips and 40
        /// already collected, a request for 20 returns indices 40 to 44 and sets the counter to 45,
        /// so the next call returns an empty list.
        /// </summary>
        List<Trip> GetMoreTrips(int noOfTrips)
        {
            var newTrips = new List<Trip>();
            try
            {
                var currentCount = _viewModel.OldTrips.Count;
                var startLoc = 0;
                if (collectedTrips > 0)
                {
                    startLoc = collectedTrips;
                }
                //then get new ones
                for (var index = startLoc; index < startLoc + noOfTrips && index < currentCount; index++)
                {
                    Trip trip = _viewModel.OldTrips[index];
                    newTrips.Add(trip);
                }
                collectedTrips = startLoc + newTrips.Count;
            }
            catch (System.Exception ex)
            {
            }

            return newTrips;
        }


        async void TripList_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = ((ListView)sender).SelectedItem as Models.Trip;
        }

        void TripList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

    }






}
