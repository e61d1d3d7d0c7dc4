using TelteRex.Helpers;
using TelteRex.Models;
using TelteRex.Services;
using TelteRex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTripsPage : ContentPage
    {
        public MyTripsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Indexing throws KeyNotFoundException when the key is absent from application resources.
        /// </summary>
        private static object Resource(string key) => Application.Current.Resources[key];

        /// <summary>
        /// Registers MyTripPage, TravelerList and TripList in the page's name scope so lookups by
        /// name can find them.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);

            MyTripPage = this;
            nameScope.RegisterName("MyTripPage", this);

            Shell.SetNavBarIsVisible(this, true);
            Shell.SetTabBarIsVisible(this, true);
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Resource("TripBackgroundColor"),
                (Color)Resource("TripBackgroundColorDark"));

            var filterItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesome",
                    Size = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                    Glyph = "\uF0B0"
                }
            };
            filterItem.SetBinding(MenuItem.CommandProperty, "FilterCommand");
            ToolbarItems.Add(filterItem);

            var rootStack = new StackLayout();

            var travelerStack = new StackLayout { Padding = new Thickness(0, 10, 0, 0) };

            TravelerList = new CollectionView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.Single,
                HeightRequest = 35,
                EmptyView = "Det finns inga resenärer",
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 10 }
            };
            nameScope.RegisterName("TravelerList", TravelerList);
            TravelerList.SetBinding(ItemsView.ItemsSourceProperty, "Travelers");

            var travelerTemplate = new DataTemplate();
            var travelerTemplateLoader = new TravelerItemTemplate
            {
                parentValues = new object[] { travelerTemplate, TravelerList, travelerStack, rootStack, this },
                root = this
            };
            ((IDataTemplate)travelerTemplate).LoadTemplate = travelerTemplateLoader.LoadDataTemplate;
            TravelerList.ItemTemplate = travelerTemplate;

            travelerStack.Children.Add(TravelerList);
            rootStack.Children.Add(travelerStack);

            var filterStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.Transparent
            };
            filterStack.SetBinding(VisualElement.IsVisibleProperty, "IsFiltering");

            var rinseFilterTap = new TapGestureRecognizer();
            rinseFilterTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            rinseFilterTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("RinseFilterCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MyTripsViewModel))));
            filterStack.GestureRecognizers.Add(rinseFilterTap);

            var filterGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(2) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(230) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var filterShownLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Resource("LabelStyleAdminSmall"),
                FontFamily = "WorkSans",
                LineBreakMode = LineBreakMode.WordWrap
            };
            filterShownLabel.SetBinding(Label.TextProperty, "AllFilterShown");
            AutomationProperties.SetIsInAccessibleTree(filterShownLabel, true);
            Grid.SetColumnSpan(filterShownLabel, 2);
            Grid.SetRow(filterShownLabel, 0);
            filterGrid.Children.Add(filterShownLabel);

            var tripCountLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 20, 0),
                FontFamily = "WorkSans",
                Style = (Style)Resource("ButtonStyleAdminSmall")
            };
            tripCountLabel.SetBinding(Label.TextProperty, "NOfTripsShown");
            Grid.SetColumn(tripCountLabel, 0);
            Grid.SetRow(tripCountLabel, 1);
            filterGrid.Children.Add(tripCountLabel);

            var clearFilterLabel = new Label
            {
                Text = "Rensa Filter",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 20, 0),
                FontFamily = "WorkSans",
                Style = (Style)Resource("ButtonStyleAdminSmall"),
                TextDecorations = TextDecorations.Underline
            };
            Grid.SetColumn(clearFilterLabel, 1);
            Grid.SetRow(clearFilterLabel, 1);
            filterGrid.Children.Add(clearFilterLabel);

            var divider = new BoxView
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            divider.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Resource("TripCardColorDark"),
                (Color)Resource("TripCardColorLight"));
            Grid.SetColumnSpan(divider, 2);
            Grid.SetRow(divider, 2);
            filterGrid.Children.Add(divider);

            filterStack.Children.Add(filterGrid);
            rootStack.Children.Add(filterStack);

            TripList = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 200,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            nameScope.RegisterName("TripList", TripList);
            TripList.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Resource("AppStackColorLight"),
                (Color)Resource("AppStackColorDark"));
            TripList.SetBinding(ListView.ItemsSourceProperty, "FilteredTrips");
            TripList.SetBinding(VisualElement.IsVisibleProperty, "HasTripItems");
            TripList.ItemSelected += TripList_ItemSelected;
            TripList.ItemTapped += TripList_ItemTapped;
            TripList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedTrip", BindingMode.TwoWay));
            TripList.SetBinding(ListView.RefreshCommandProperty, "LoadTripsCommand");
            TripList.SetBinding(ListView.IsRefreshingProperty, "IsTripsRefreshing");
            AutomationProperties.SetIsInAccessibleTree(TripList, true);

            var tripTemplate = new DataTemplate();
            var tripTemplateLoader = new TripItemTemplate
            {
                parentValues = new object[] { tripTemplate, TripList, rootStack, this },
                root = this
            };
            ((IDataTemplate)tripTemplate).LoadTemplate = tripTemplateLoader.LoadDataTemplate;
            TripList.ItemTemplate = tripTemplate;

            rootStack.Children.Add(TripList);

            Content = rootStack;
        }
    }
}
