using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TelteRex.Views {

    public partial class MyOldTripsPage : ContentPage {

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
            var travelerTemplateLoader = new au {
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
            var tripTemplateLoader = new av {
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
        /// Looks up the page's own resources first, then the application's; returns null when
        /// neither holds the key, leaving that theme color unset.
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
    }
}
