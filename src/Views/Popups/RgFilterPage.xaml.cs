/*
 * Shows a popup that collects trip filter choices and writes them straight into the shared trips
 * view model held by the app context. The constructor binds the page to that view model and starts
 * an empty weekday list. Each time the popup appears, it resets the address check marks, the
 * section visibility flags, the address filter, the week parity flags and the start and end dates.
 * The date, time and checkbox handlers then copy each change into the matching view model property
 * as it happens. Closing the popup only pops it, and the chosen values stay on the view model.
 */
using TelteRex.Analytic;
using TelteRex.Helpers;
using TelteRex.Platform;
using TelteRex.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RgFilterPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Same instance as BindingContext, taken from AppContext, so changes made here are seen
        /// wherever that instance is used.
        /// </summary>
        MyTripsViewModel _viewModel;

        public RgFilterPage()
        {
            InitializeComponent();

            try
            { 
                // Both are set in one expression, so the XAML bindings and the code-behind
                // handlers act on the same object.
                BindingContext = _viewModel = TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel;
                if (_viewModel != null)
                {
                    // Unlike the other filters, this list is not reset in OnAppearing. It is
                    // created once per page instance, so weekday choices carry over if the same
                    // page is shown again.
                    _viewModel.daysToFilter = new List<int>();
                }
                addressListView.RowHeight = 30;

            }
            catch (Exception ex)
            {
                // The full exception text is sent with the error report, keyed by a label naming
                // this constructor.
                var propsList = new Dictionary<string, string>
                {
                    { " RgFilterPage : Constructor :: ", ex.ToString()}
                };
                AppCenterAnalyze.AnalyzeError(ex, propsList);
            }
        }


        protected async override void OnAppearing()
        {
            if (_viewModel != null)
            {
                if (_viewModel.AddressList != null)
                {
                    // Unchecks every address so the list starts with no address selected each time
                    // the popup is shown.
                    foreach (var item in _viewModel.AddressList)
                    {
                        item.IsChecked = false;
                    }

                    OnPropertyChanged("AddressList");
                }
                _viewModel.FilterDatesVisible = false;
                _viewModel.FilterAddressesVisible = false;

                _viewModel.AddressListFilter = new List<string>();
                _viewModel.EvenWeeks = false;
                _viewModel.OddWeeks = false;
                // new DateTime() is DateTime.MinValue, and both dates keep that value until a
                // picker raises OnDateSelected.
                _viewModel.StartDateFilter = new DateTime();
                _viewModel.EndDateFilter = new DateTime();

               
            }
            base.OnAppearing();
        }

        void OnDateSelected(object sender, DateChangedEventArgs args)
        {
            // Any sender other than endDatePicker counts as the start picker, so every other
            // picker wired to this handler sets the start date.
            if (sender == endDatePicker)
            {
                _viewModel.EndDateFilter = args.NewDate;
            }
            else
            {
                _viewModel.StartDateFilter = args.NewDate;
            }
        }

        void OnSwitchToggled(object sender, ToggledEventArgs args)
        {
            Recalculate();
        }

        void Recalculate()
        {
        }
        private void ckbMonday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Weekdays are stored as 1 for Monday through 7 for Sunday. The Contains checks keep
            // each number in the list at most once. For example, checking Wednesday and then
            // Friday gives [3, 5], and unchecking Wednesday leaves [5].
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(1))
                    _viewModel.daysToFilter.Add(1);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(1))
                    _viewModel.daysToFilter.Remove(1);
            }
        }
        private void ckbTeusday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(2))
                    _viewModel.daysToFilter.Add(2);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(2))
                    _viewModel.daysToFilter.Remove(2);
            }
        }
        private void ckbWednesday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(3))
                    _viewModel.daysToFilter.Add(3);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(3))
                    _viewModel.daysToFilter.Remove(3);
            }
        }
        private void ckbThursday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(4))
                    _viewModel.daysToFilter.Add(4);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(4))
                    _viewModel.daysToFilter.Remove(4);
            }
        }
        private void ckbFriday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(5))
                    _viewModel.daysToFilter.Add(5);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(5))
                    _viewModel.daysToFilter.Remove(5);
            }
        }
        private void ckbSaturday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(6))
                    _viewModel.daysToFilter.Add(6);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(6))
                    _viewModel.daysToFilter.Remove(6);
            }
        }
        private void ckbSunday_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Sunday is stored as 7, whereas System.DayOfWeek.Sunday is 0.
            if (e.Value == true)
            {
                if (!_viewModel.daysToFilter.Contains(7))
                    _viewModel.daysToFilter.Add(7);
            }
            else
            {
                if (_viewModel.daysToFilter.Contains(7))
                    _viewModel.daysToFilter.Remove(7);
            }
        }
        private void ckbEvenWeeks_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Mirrors the checkbox state. The even and odd flags are set independently, so both
            // can be true at once.
            if (e.Value == true)
                _viewModel.EvenWeeks = true;
            else
                _viewModel.EvenWeeks = false;
        }
        private void ckbUnevenWeeks_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
                _viewModel.OddWeeks = true;
            else
                _viewModel.OddWeeks = false;
        }

        private void startTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // PropertyChanged fires for any property of the picker, not only Time, so the
                // current Time is copied on every such change.
                var timePicker = (TimePicker)sender;

                if (_viewModel != null)
                {
                    _viewModel.StartTimeFilter = timePicker.Time;
                }
            }
            catch (Exception)
            {
            }
        }

        private void endTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                var timePicker = (TimePicker)sender;

                // The null check lets the handler run before a view model is available without
                // writing anything.
                if (_viewModel != null)
                {
                    _viewModel.EndTimeFilter = timePicker.Time;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clearing SelectedItem removes the row highlight so the same row can be tapped again. It
        /// also raises ItemSelected with a null selection.
        /// </summary>
        private void addressListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        private void addressListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = ((ListView)sender).SelectedItem as Models.Filter.AddressItem;
        }

        private async void closeFilterButton_Clicked(object sender, EventArgs e)
        {
            // Pops this popup from the popup navigation stack, and the filter values already
            // written remain on the shared view model.
            await this.Navigation.PopPopupAsync(); 
        }
    }
}
