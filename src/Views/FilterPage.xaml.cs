/*
 * Collects trip filter choices (date range, time range, weekdays, even or odd weeks, addresses)
 * and writes each one straight into the shared MyTripsViewModel held by AppContext.Instance, which
 * is also the page's binding context. The constructor binds that view model and gives it a fresh
 * weekday list. Each time the page appears, it reloads the addresses, unchecks them and resets the
 * address filter, visibility flags and week flags. The XAML control handlers then push each change
 * into the view model as it happens; no filtering is applied by this page itself.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using TelteRex.Models;
using TelteRex.Models.Filter;
using TelteRex.Platform;
using TelteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPage : ContentPage
    {
        /// <summary>
        /// The shared global instance, not a page-owned copy, so every value set here is visible to
        /// other code holding AppContext.Instance.MyGlobalTripsViewModel.
        /// </summary>
        MyTripsViewModel _viewModel;
        public FilterPage()
        {
            InitializeComponent();

            // InitializeComponent runs before this line, so control events raised while XAML is
            // loaded see _viewModel as null; the time picker handlers guard for that.
            BindingContext = _viewModel = TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel;
            // Must be non-null before any weekday checkbox fires, since those handlers call
            // Contains on it. It is only reset here, not in OnAppearing, so weekday picks carry
            // over when the page reappears.
            _viewModel.daysToFilter = new List<int>();
            addressListView.RowHeight = 30;
            
        }

        /// <summary>
        /// The address reload is awaited before the reset steps, so the unchecking loop runs over
        /// the freshly loaded list. base.OnAppearing is called last, after that await.
        /// </summary>
        protected override async void OnAppearing()
        {
            // The address choices are made from the upcoming trips, as the filter popup's are.
            await _viewModel.SetAddresses();
            // SetAddresses may leave the list null, in which case no unchecking or notification
            // happens.
            if(_viewModel.AddressList != null)
            {
                foreach (AddressItem item in _viewModel.AddressList)
                {
                    item.IsChecked = false;
                }
                // This is the page's own BindableObject.OnPropertyChanged, so the change is raised
                // on the page under that name, not on the view model.
                OnPropertyChanged("AddressList");
            }
           
            _viewModel.FilterDatesVisible = false;
            _viewModel.FilterAddressesVisible = false;
            // Replaced with a new empty list rather than cleared, so no address starts out
            // filtered.
            _viewModel.AddressListFilter = new List<string>();
            _viewModel.EvenWeeks = false;
            _viewModel.OddWeeks = false;
            base.OnAppearing();
        }

        /// <summary>
        /// One handler serves both date pickers; any sender other than endDatePicker is treated as
        /// the start picker.
        /// </summary>
        async void OnDateSelected(object sender, DateChangedEventArgs args)
        {
            var date = args.NewDate;

            if (sender == endDatePicker)
            {
                _viewModel.EndDateFilter = date;
            }
            else
            {
                _viewModel.StartDateFilter = date;
            }
        }

        void OnSwitchToggled(object sender, ToggledEventArgs args)
        {
            Recalculate();
        }

        void Recalculate()
        {
            
        }

        /// <summary>
        /// Weekdays are stored as Monday 1 through Sunday 7, so Sunday is 7, not the 0 of
        /// System.DayOfWeek; the Contains checks keep each day in the list at most once even if the
        /// same value is raised twice.
        /// </summary>
        private void ckbMonday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(1))
                {
                    _viewModel.daysToFilter.Add(1);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(1))
                {
                    _viewModel.daysToFilter.Remove(1);
                }
            }
        }

        private void ckbTeusday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(2))
                {
                    _viewModel.daysToFilter.Add(2);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(2))
                {
                    _viewModel.daysToFilter.Remove(2);
                }
            }
        }

        private void ckbWednesday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(3))
                {
                    _viewModel.daysToFilter.Add(3);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(3))
                {
                    _viewModel.daysToFilter.Remove(3);
                }
            }
        }

        private void ckbThursday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(4))
                {
                    _viewModel.daysToFilter.Add(4);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(4))
                {
                    _viewModel.daysToFilter.Remove(4);
                }
            }
        }

        private void ckbFriday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(5))
                {
                    _viewModel.daysToFilter.Add(5);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(5))
                {
                    _viewModel.daysToFilter.Remove(5);
                }
            }
        }

        private void ckbSaturday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(6))
                {
                    _viewModel.daysToFilter.Add(6);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(6))
                {
                    _viewModel.daysToFilter.Remove(6);
                }
            }
        }

        private void ckbSunday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(7))
                {
                    _viewModel.daysToFilter.Add(7);
                }
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(7))
                {
                    _viewModel.daysToFilter.Remove(7);
                }
            }
        }

        /// <summary>
        /// Mirrors the checkbox into the flag; nothing here stops EvenWeeks and OddWeeks from both
        /// being true.
        /// </summary>
        private void ckbEvenWeeks_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                _viewModel.EvenWeeks = true;
            }
            else
            {
                _viewModel.EvenWeeks = false;
            }
        }

        private void ckbUnevenWeeks_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                _viewModel.OddWeeks = true;
            }
            else
            {
                _viewModel.OddWeeks = false;
            }
        }

        /// <summary>
        /// PropertyChanged fires for any property of the picker, not only Time, so the current Time
        /// is copied again on every change. A sender that is not a TimePicker makes the cast throw,
        /// which the catch absorbs.
        /// </summary>
        private void startTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                TimePicker timePicker = (TimePicker)sender;

                if(_viewModel != null)
                {
                    _viewModel.StartTimeFilter = timePicker.Time;
                }
            }
            catch(Exception ex)
            {
                
            }
        }

        private void endTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                TimePicker timePicker = (TimePicker)sender;

                if (_viewModel != null)
                {
                    _viewModel.EndTimeFilter = timePicker.Time;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Clearing the selection after each tap lets the same row be tapped again and keeps no row
        /// highlighted; the address check state itself lives on each AddressItem.
        /// </summary>
        private void addressListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = (ListView)sender;
            listView.SelectedItem = null;
        }

        private void addressListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = ((ListView)sender).SelectedItem as AddressItem;
        }
    }
}
