/*
 * Builds, in code, a page of past trips. A horizontal strip of traveller chips sits above a list
 * of old trips, and both are bound to the view model held by the app context. The constructor
 * builds the view tree first and assigns the binding context afterwards, so the binding paths set
 * during construction resolve once the view model is attached. Each chip shows a check or a cross
 * and a name button according to the traveller's ShowTrips flag, and tapping the chip sends that
 * traveller to TravelerOldCommand. While IsWorkingOldTrips is true, the list footer shows a
 * loading label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelteRex.Models;
using TelteRex.ViewModels;
using TelteRex.Styles;
using Xamarin.Forms.Internals;
using Trip = TelteRex.Models.Trips.Trip;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOldTripsPage : ContentPage
    {
        /// <summary>
        /// This is the shared instance from the app context, not one created per page, so state
        /// such as the filtered trips and the selection outlives this page.
        /// </summary>
        MyTripsViewModel _viewModel;
        private MyOldTripsPage MyOldTripPage;
        private CollectionView TravelerList;
        private ListView OldTripList;

        public MyOldTripsPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Calls the view model on every appearance, not only the first, because the same page
            // can be shown again.
            _viewModel.OnOldTripsAppearing();
        }

        async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = ((ListView)sender).SelectedItem as Trip;
            return;
        }

        /// <summary>
        /// Clearing the selection after each tap lets the same trip be tapped again, and through
        /// the two-way binding it also resets SelectedTrip to null.
        /// </summary>
        void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Builds the whole view tree by hand. Each DataTemplate gets its LoadTemplate delegate
        /// from a small loader object, so item views are created lazily as rows and chips are
        /// realised.
        /// </summary>
        private void InitializeComponent() {
            MyOldTripPage = this;

            Shell.SetNavBarIsVisible(this, true);
            Shell.SetTabBarIsVisible(this, true);
            this.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty,
                FindResourceValue("TripBackgroundColor"),
                FindResourceValue("TripBackgroundColorDark"));

            var content = new StackLayout();

            var travelerPanel = new StackLayout {
                Padding = new Thickness(0, 10, 0, 0)
            };

            TravelerList = new CollectionView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.Single,
                HeightRequest = 35d,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) {
                    ItemSpacing = 10d
                }
            };
            TravelerList.SetBinding(ItemsView.ItemsSourceProperty, "Travelers");

            var travelerTemplate = new DataTemplate();
            var travelerTemplateLoader = new TravelerItemTemplate {
                parentValues = new object[] { travelerTemplate, TravelerList, travelerPanel, content, this },
                root = this
            };
            ((IDataTemplate)travelerTemplate).LoadTemplate = travelerTemplateLoader.LoadDataTemplate;
            TravelerList.ItemTemplate = travelerTemplate;

            travelerPanel.Children.Add(TravelerList);
            content.Children.Add(travelerPanel);

            OldTripList = new ListView(ListViewCachingStrategy.RecycleElement) {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 200,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false
            };
            OldTripList.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty,
                FindResourceValue("AppStackColorLight"),
                FindResourceValue("AppStackColorDark"));
            OldTripList.SetBinding(ListView.ItemsSourceProperty, "FilteredOldTrips");
            OldTripList.SetBinding(VisualElement.IsVisibleProperty, "HasOldTripItems");
            OldTripList.ItemSelected += TripList_ItemSelected;
            OldTripList.ItemTapped += TripList_ItemTapped;
            OldTripList.SetBinding(ListView.SelectedItemProperty, "SelectedTrip", BindingMode.TwoWay);
            OldTripList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommandOld");

            var tripTemplate = new DataTemplate();
            var tripTemplateLoader = new TripItemTemplate {
                parentValues = new object[] { tripTemplate, OldTripList, content, this },
                root = this
            };
            ((IDataTemplate)tripTemplate).LoadTemplate = tripTemplateLoader.LoadDataTemplate;
            OldTripList.ItemTemplate = tripTemplate;

            var footer = new Grid {
                Padding = new Thickness(6)
            };
            var loadingLabel = new Label {
                Text = "Laddar...",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            loadingLabel.SetBinding(VisualElement.IsVisibleProperty, "IsWorkingOldTrips");
            footer.Children.Add(loadingLabel);
            OldTripList.Footer = footer;

            content.Children.Add(OldTripList);
            Content = content;
        }

        /// <summary>
        /// Looks in the page's resources first, then in the application's, and returns null when
        /// neither has the key; a theme colour that is missing on the page is therefore taken from
        /// the app.
        /// </summary>
        private object FindResourceValue(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Returns a template whose factory builds one chip per traveller, with the traveller as
        /// the binding context of its views.
        /// </summary>
        private DataTemplate CreateOldTravelerTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    CornerRadius = 10,
                    Margin = new Thickness(0),
                    HasShadow = false,
                    BorderColor = Color.FromRgb(54, 54, 54),
                    Padding = new Thickness(10, 0, 10, 0),
                    IsClippedToBounds = true,
                    HeightRequest = 35
                };
                frame.SetBinding(VisualElement.BackgroundColorProperty, "BodyColor");

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };

                // The tap on the whole chip runs the same command as the button, with the
                // traveller as the parameter, so a tap on the icon or the padding also counts.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tap.SetBinding(TapGestureRecognizer.CommandProperty, CreateTravelerCommandBinding());
                layout.GestureRecognizers.Add(tap);

                // Each pair is split by the inverse flag. When ShowTrips is true, only the check
                // and the hide button are visible; when it is false, only the cross and the show
                // button.
                layout.Children.Add(CreateStateLabel(IconFont.Check, false));
                layout.Children.Add(CreateStateLabel(IconFont.Times, true));
                layout.Children.Add(CreateTravelerButton("Tryck för att inte visa resor för denna person", false));
                layout.Children.Add(CreateTravelerButton("Tryck för att visa resor för denna person", true));

                frame.Content = layout;
                return frame;
            });
        }

        private Label CreateStateLabel(string glyph, bool inverse)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = glyph,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = "FontAwesome",
                Margin = new Thickness(0)
            };
            label.SetBinding(VisualElement.IsVisibleProperty, CreateShowTripsBinding(inverse));
            label.SetBinding(AutomationProperties.NameProperty, "FriendlyName");
            label.SetBinding(Label.TextColorProperty, "TextColor");
            // The icon is kept out of the accessibility tree because the visible button already
            // carries the traveller's name.
            AutomationProperties.SetIsInAccessibleTree(label, false);
            return label;
        }

        private Button CreateTravelerButton(string helpText, bool inverse)
        {
            // On Android the button gets a negative top margin of 3; other platforms get none.
            var button = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, -3, 0, 0) : new Thickness(0),
                FontFamily = "WorkSansRegular"
            };
            button.SetBinding(VisualElement.IsVisibleProperty, CreateShowTripsBinding(inverse));
            button.SetBinding(AutomationProperties.NameProperty, "FriendlyName");
            AutomationProperties.SetHelpText(button, helpText);
            button.SetBinding(Button.TextProperty, "FriendlyName");
            button.SetBinding(Button.TextColorProperty, "TextColor");
            button.SetBinding(Button.CommandParameterProperty, ".");
            button.SetBinding(Button.CommandProperty, CreateTravelerCommandBinding());
            return button;
        }

        private Binding CreateShowTripsBinding(bool inverse)
        {
            // The inverse binding depends on InverseBoolConverter being in the page or app
            // resources. Without it, FindConverter returns null and both elements of a pair follow
            // ShowTrips unchanged.
            return inverse
                ? new Binding("ShowTrips", converter: FindConverter("InverseBoolConverter"))
                : new Binding("ShowTrips");
        }

        /// <summary>
        /// The chip's own context is the traveller, so the command is found on the nearest ancestor
        /// whose binding context is a MyTripsViewModel.
        /// </summary>
        private static Binding CreateTravelerCommandBinding()
        {
            return new Binding("TravelerOldCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MyTripsViewModel)));
        }

        /// <summary>
        /// A resource found under the key that is not an IValueConverter also yields null.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }

        /// <summary>
        /// Loads the traveller chip for the list above the trips.
        /// </summary>
        private sealed class TravelerItemTemplate
        {
            internal object[] parentValues;
            internal MyOldTripsPage root;

            /// <summary>
            /// Each call builds a new DataTemplate and returns its freshly created content.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateOldTravelerTemplate().CreateContent();
        }

        private sealed partial class TripItemTemplate
        {
            internal object[] parentValues;
            internal MyOldTripsPage root;
        }
    }
}
