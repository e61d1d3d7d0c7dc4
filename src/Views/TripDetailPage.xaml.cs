/*
 * Backs the trip detail page. The constructor makes a view model the binding context, fills the
 * extra services list with a label template built in code, and wires the cancel switch and driver
 * phone button to handlers. Each appearance resets the view model's trip flag. The phone handler
 * opens the dialer and reports failures to analytics. The template styles each label from page or
 * application resources.
 */
using TelteRex.Analytic;
using TelteRex.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDetailPage : ContentPage
    {
        bool hasAppeared;
        TripDetailViewModel _viewModel;

        public TripDetailPage()
        {
            InitializeComponent();
            // Shell hands the page's query (TripId, TravelerId) on to this binding context.
            BindingContext = _viewModel = new TripDetailViewModel();
            // This has to follow InitializeComponent, because ExtraServicesList is only assigned
            // there; each item in the list's bound source becomes one label.
            BindableLayout.SetItemTemplate(ExtraServicesList, CreateAdditionalInfoTemplate());
            // The switch's new on/off state (e.Value) is passed to the view model and awaited
            // inside the async lambda.
            CancelSwitch.Toggled += async (sender, e) => await _viewModel.CancelToggled(e.Value);
            DriverPhoneButton.Clicked += async (sender, e) => await dPhone_Clicked(_viewModel.trip.driver.phone);
        }

        protected override async void OnAppearing()
        {
            try
            {
                hasAppeared = true;
                // The flag is cleared on every appearance, including returns from other pages, not
                // only the first time the page is shown.
                _viewModel.isTripSet = false;
            }
            catch (Exception ex)
            {

            }
            base.OnAppearing();
        }

        /// <summary>
        /// Both catch branches use the same dictionary key and neither rethrows, so the button's
        /// handler never receives an exception from here.
        /// </summary>
        private async Task dPhone_Clicked(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // The dictionary key is built as "Type:Method" from the names (reflection inside an
                // async method names the compiler's state machine), which identifies where the
                // error was raised in the analytics report.
                Dictionary<string, string> properties = new Dictionary<string, string> () { { nameof(TripDetailPage) + ":" + nameof(dPhone_Clicked),  fnsEx.ToString() } };
                AppCenterAnalyze.AnalyzeError(fnsEx, properties);
                // Phone Dialer is not supported on this device.
            }
            catch(Exception ex)
            {
                // Other error has occurred.
                Dictionary<string, string> properties = new Dictionary<string, string> () { { nameof(TripDetailPage) + ":" + nameof(dPhone_Clicked),  ex.ToString() } };
                AppCenterAnalyze.AnalyzeError(ex, properties);
            }
        }

        private DataTemplate CreateAdditionalInfoTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Padding = new Thickness(0),
                    FontAttributes = FontAttributes.None,
                    FontFamily = "WorkSansRegular"
                };
                // The text comes from each item's description property.
                label.SetBinding(Label.TextProperty, "description");

                // Page resources are searched first, then application resources; if neither holds
                // the key, the label keeps only the settings made above.
                if (Resources.TryGetValue("LabelTripStyleSmall", out var style)
                    || Application.Current.Resources.TryGetValue("LabelTripStyleSmall", out style))
                {
                    label.Style = (Style)style;
                }

                return label;
            });
        }
    }
}
