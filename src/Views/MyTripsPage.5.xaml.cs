using TelteRex.Models;
using TelteRex.Services;
using TelteRex.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTripsPage : ContentPage
    {
        /// <summary>
        /// Code-behind for the trip list; the view model is created in XAML as the page's
        /// BindingContext, and the handlers below rely on that.
        /// </summary>
        public MyTripsPage()
        {
            InitializeComponent();
        }

        private async void OnFilterClicked(object sender, EventArgs e)
        {
            // The popup receives this page's own view model, so filters it applies act on the list
            // shown here.
            var popup = new MyTripsFiltersPopup((MyTripsViewModel)BindingContext);
            await PopupNavigation.Instance.PushAsync(popup);
        }

        private async void OnEdit(object sender, EventArgs e)
        {
            var button = sender as Button;
            // Inside the item template a button's BindingContext is the TripDto of its row; that
            // is how the tapped trip is found.
            var station = button.BindingContext as TripDto;
            // Navigation only runs when the app root is a Shell with a ContentPage on top, since
            // that page shows the error alert.
            if (button != null && Application.Current.MainPage is Shell shell &&
                shell.CurrentPage is ContentPage currentPage)
            {
                try
                {
                    await Shell.Current.GoToAsync($"{nameof(MyTripEditPage)}?tripId={station.Id}");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
                    await currentPage.DisplayAlert("Ошибка", "Произошла ошибка при переходе", "ОК");
                }
            }
        }

        private async void OnView(object sender, EventArgs e)
        {
            var button = sender as Button;
            var station = button.BindingContext as TripDto;
            if (button != null && Application.Current.MainPage is Shell shell &&
                shell.CurrentPage is ContentPage currentPage)
            {
                try
                {
                    // The details page reads the trip through the SelectedTripId query key, not
                    // tripId.
                    await Shell.Current.GoToAsync($"{nameof(MyTripDetailsPage)}?SelectedTripId={station.Id}");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
                    await currentPage.DisplayAlert("Ошибка", "Произошла ошибка при переходе", "ОК");
                }
            }
        }

        private async void OnCreateTripClicked(object sender, EventArgs e)
        {
            // This opens the edit page by a plain push with no tripId, unlike the toolbar item.
            await Navigation.PushAsync(new MyTripEditPage());
        }

        // ToolbarItem для открытия страницы создания путешествия
        private async void OnCreateClick(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync($"{nameof(MyTripEditPage)}?tripId=1");
        }
    }
}
