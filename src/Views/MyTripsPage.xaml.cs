/*
 * Builds the trips page entirely in code: a horizontal strip of traveler chips, a filter summary
 * panel and a pull-to-refresh list of trip cards. All of these bind to one shared MyTripsViewModel
 * taken from AppContext. The constructor runs InitializeComponent, then BuildPage to create the
 * views and their bindings, and only then sets BindingContext, which is when those bindings get a
 * source. Each list gets its item template from a small nested loader whose LoadDataTemplate is
 * plugged into DataTemplate.LoadTemplate. The traveler loader builds every chip itself and looks
 * up resources through its own parent chain, while the trip loader calls back into the page's
 * CreateTripCell. Trip selection flows two-way through SelectedTrip, and a tap clears it again.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using TelteRex.Models;
using TelteRex.Platform;
using TelteRex.ViewModels;
using TelteRex.Models.Trips;
using TelteRex.Models.Travelers;
using TelteRex.Styles;
using Xamarin.Forms.Internals;
using AppContext = TelteRex.Platform.AppContext;
using Trip = TelteRex.Models.Trips.Trip;

namespace TelteRex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyTripsPage : ContentPage
	{
		/// <summary>
		/// Holds the same object that becomes BindingContext, so OnAppearing and every binding act
		/// on one view model instance.
		/// </summary>
		MyTripsViewModel _viewModel;

		/// <summary>
		/// Builds the visual tree before assigning the context, so every path binding created in
		/// BuildPage resolves against the view model as soon as BindingContext is set.
		/// </summary>
		public MyTripsPage()
		{
			InitializeComponent();
			BuildPage();
			// The view model is read from AppContext.Instance, not created here, so any other code
			// reading MyGlobalTripsViewModel sees the same state. The chained assignment stores
			// that one reference in both places.
			BindingContext = _viewModel = AppContext.Instance.MyGlobalTripsViewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Forwards every appearance of the page to the view model after the base call. It
			// relies on _viewModel having been set in the constructor.
			_viewModel.OnAppearing();
		}

		/// <summary>
		/// Paints the tapped element with a fixed hex color, but only when the sender is a
		/// StackLayout. Any other sender is ignored, and nothing here changes the color back.
		/// </summary>
		async void Traveler_Tapped(object sender, EventArgs e)
		{
				var layout = sender as StackLayout;
				if (layout != null)
				{
					layout.BackgroundColor = Color.FromHex("#F95F62");
				}
		}
		async void TripList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			// The cast yields null when the selection is cleared, for example by
			// TripList_ItemTapped, or when the item is not a Trip.
			var item = ((ListView)sender).SelectedItem as Trip;
		}

		/// <summary>
		/// Clearing SelectedItem after a tap also pushes null into SelectedTrip through the two-way
		/// binding set in BuildPage, so the row does not stay highlighted.
		/// </summary>
		void TripList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

        /// <summary>
        /// Uses the ResourceDictionary indexer, which throws KeyNotFoundException for a missing
        /// key. This differs from the page's FindResource, which returns null. It only reads
        /// application-level resources.
        /// </summary>
        private static object Resource(string key) => Application.Current.Resources[key];

        private void BuildPage()
        {
            // Registers a name scope on the page so that name lookups such as FindByName can
            // resolve MyTripPage, TravelerList and TripList, which are built in code here rather
            // than loaded from markup.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);

            // Assigns the page's named fields as the views are created, so later code can reach
            // them directly as well as through the name scope.
            MyTripPage = this;
            nameScope.RegisterName("MyTripPage", this);

            Shell.SetNavBarIsVisible(this, true);
            Shell.SetTabBarIsVisible(this, true);
            // Chooses between TripBackgroundColor for the light theme and TripBackgroundColorDark
            // for the dark theme. A missing key throws from Resource before the cast.
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Resource("TripBackgroundColor"),
                (Color)Resource("TripBackgroundColorDark"));

            // Draws the toolbar icon as a FontAwesome glyph, sized like a Subtitle label, instead
            // of using an image file.
            var filterItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesome",
                    Size = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                    Glyph = IconFont.Filter
                }
            };
            // The path resolves against the page's BindingContext, so the toolbar item runs the
            // view model's FilterCommand once the context is set.
            filterItem.SetBinding(MenuItem.CommandProperty, "FilterCommand");
            ToolbarItems.Add(filterItem);

            var rootStack = new StackLayout();

            // Adds 10 units of top padding above the traveler strip and none on the other sides.
            var travelerStack = new StackLayout { Padding = new Thickness(0, 10, 0, 0) };

            // Creates a horizontal single-selection strip. Its HeightRequest of 35 matches the
            // 35-unit chip frame built by TravelerItemTemplate, and EmptyView supplies fixed text
            // to show when Travelers has no items.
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
            // Each traveler in Travelers becomes the BindingContext of one chip, so the chip's
            // paths such as ShowTrips and FriendlyName are read from the traveler, not from the
            // page.
            TravelerList.SetBinding(ItemsView.ItemsSourceProperty, "Travelers");

            var travelerTemplate = new DataTemplate();
            // parentValues sets the search order for the loader's FindResource: template,
            // TravelerList, travelerStack, rootStack, then the page. The first VisualElement whose
            // Resources hold the key wins. The DataTemplate is not a VisualElement, so the search
            // passes over it.
            var travelerTemplateLoader = new TravelerItemTemplate
            {
                parentValues = new object[] { travelerTemplate, TravelerList, travelerStack, rootStack, this },
                root = this
            };
            ((IDataTemplate)travelerTemplate).LoadTemplate = travelerTemplateLoader.LoadDataTemplate;
            // LoadTemplate was set on the template just above, so every realized traveler item
            // calls LoadDataTemplate and gets a fresh chip.
            TravelerList.ItemTemplate = travelerTemplate;

            travelerStack.Children.Add(TravelerList);
            rootStack.Children.Add(travelerStack);

            // The whole filter panel is shown only while the view model's IsFiltering is true.
            var filterStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.Transparent
            };
            filterStack.SetBinding(VisualElement.IsVisibleProperty, "IsFiltering");

            // This single recognizer on the panel handles taps anywhere in it, including on the
            // clear-filter label, which has no command of its own.
            var rinseFilterTap = new TapGestureRecognizer();
            // Binding to "." passes the panel's own BindingContext, the view model it inherits
            // from the page, as the command parameter.
            rinseFilterTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // The relative source walks up to the first ancestor BindingContext of type
            // MyTripsViewModel and binds RinseFilterCommand on that object.
            rinseFilterTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("RinseFilterCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MyTripsViewModel))));
            filterStack.GestureRecognizers.Add(rinseFilterTap);

            // Lays out three rows: row 0 sizes to the summary text, row 1 is 30 high for the count
            // and clear labels, and row 2 is 2 high for the divider. Column 0 is a fixed 230 wide
            // and column 1 takes the rest.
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

            // Shows AllFilterShown across both columns. It wraps at word boundaries so a long
            // filter description grows row 0 instead of being cut off.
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

            // Shows NOfTripsShown in the fixed 230-wide left cell of row 1.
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

            // Shows fixed, underlined text in the right cell of row 1. Tapping it reaches the
            // panel's recognizer, which runs RinseFilterCommand.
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

            // Draws a 0.5-high line inside the 2-high bottom row, spanning both columns.
            var divider = new BoxView
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The light-theme value is TripCardColorDark and the dark-theme value is
            // TripCardColorLight. This is the reverse of the order used for the cards themselves.
            divider.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Resource("TripCardColorDark"),
                (Color)Resource("TripCardColorLight"));
            Grid.SetColumnSpan(divider, 2);
            Grid.SetRow(divider, 2);
            filterGrid.Children.Add(divider);

            filterStack.Children.Add(filterGrid);
            rootStack.Children.Add(filterStack);

            // Builds the trip list. HasUnevenRows lets each row size to its card, and
            // IsPullToRefreshEnabled turns on the pull gesture that RefreshCommand handles below.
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
            // Shows FilteredTrips rather than the full set, so the list follows whatever filter
            // the view model applies.
            TripList.SetBinding(ListView.ItemsSourceProperty, "FilteredTrips");
            // Hides the whole list while HasTripItems is false.
            TripList.SetBinding(VisualElement.IsVisibleProperty, "HasTripItems");
            TripList.ItemSelected += TripList_ItemSelected;
            TripList.ItemTapped += TripList_ItemTapped;
            // TwoWay lets a user selection set SelectedTrip and lets the view model select or
            // clear a row by setting SelectedTrip.
            TripList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedTrip", BindingMode.TwoWay));
            // A pull runs LoadTripsCommand. The spinner stays visible until the view model sets
            // IsTripsRefreshing back to false.
            TripList.SetBinding(ListView.RefreshCommandProperty, "LoadTripsCommand");
            TripList.SetBinding(ListView.IsRefreshingProperty, "IsTripsRefreshing");
            AutomationProperties.SetIsInAccessibleTree(TripList, true);

            var tripTemplate = new DataTemplate();
            // parentValues is filled the same way as for travelers, but TripItemTemplate builds
            // its cells through root, so resource lookups for trip cards go through the page's
            // FindResource.
            var tripTemplateLoader = new TripItemTemplate
            {
                parentValues = new object[] { tripTemplate, TripList, rootStack, this },
                root = this
            };
            ((IDataTemplate)tripTemplate).LoadTemplate = tripTemplateLoader.LoadDataTemplate;
            TripList.ItemTemplate = tripTemplate;

            rootStack.Children.Add(TripList);

            // Content is assigned only after the whole tree is assembled, making rootStack the
            // page's single child.
            Content = rootStack;
        }

        private sealed partial class TravelerItemTemplate {
            /// <summary>
            /// Holds the objects searched in order by FindResource before it falls back to
            /// application resources.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Holds the owning page, set by BuildPage at the same time as parentValues.
            /// </summary>
            internal MyTripsPage root;
            
            /// <summary>
            /// Builds one traveler chip: a rounded Frame around a horizontal stack holding a check
            /// glyph, a cross glyph and two buttons. ShowTrips decides which pair is visible: when
            /// it is true the check and hideButton show, and when it is false the inverse-bool
            /// converter shows the cross and showButton. Both buttons and the stack's tap run the
            /// same TravelerCommand with the traveler as parameter. Every call returns a new,
            /// unshared tree.
            /// </summary>
            internal object LoadDataTemplate() {
            global::Xamarin.Forms.Frame frame = new global::Xamarin.Forms.Frame();
            frame.CornerRadius = 10F;
            frame.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            {
                // ProvideValue with a null service provider turns the extension into an ordinary
                // path Binding, here to the traveler's BodyColor.
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "BodyColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                frame.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, bindingBase);
            }
            frame.HasShadow = false;
            // Uses a fixed opaque border color for every chip, whatever its BodyColor.
            frame.BorderColor = global::Xamarin.Forms.Color.FromRgba(54, 54, 54, 255);
            frame.Padding = new global::Xamarin.Forms.Thickness(10, 0, 10, 0);
            // Clipping makes the content follow the 10-unit corner radius set above.
            frame.IsClippedToBounds = true;
            // Matches the 35-unit HeightRequest of TravelerList.
            frame.HeightRequest = 35;
            global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
            stackLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
            stackLayout.Padding = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            {
                // Binding to "." passes the whole traveler object as the command parameter.
                global::Xamarin.Forms.Xaml.BindingExtension parameterExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                parameterExtension.Path = ".";
                global::Xamarin.Forms.BindingBase parameterBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)parameterExtension).ProvideValue(null);
                global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer = new global::Xamarin.Forms.TapGestureRecognizer();
                {
                    // The chip's own context is the traveler, so the command is found by climbing
                    // to the first ancestor BindingContext of type MyTripsViewModel, which is the
                    // page's view model.
                    global::Xamarin.Forms.Xaml.RelativeSourceExtension relativeSource = new global::Xamarin.Forms.Xaml.RelativeSourceExtension();
                    relativeSource.AncestorType = typeof(global::TelteRex.ViewModels.MyTripsViewModel);
                    global::Xamarin.Forms.RelativeBindingSource relativeBindingSource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.RelativeBindingSource>)relativeSource).ProvideValue(null);
                    global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                    bindingExtension.Source = relativeBindingSource;
                    bindingExtension.Path = "TravelerCommand";
                    global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                    tapGestureRecognizer.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, bindingBase);
                }
                // The gesture on the stack and both buttons use the same command and parameter, so
                // tapping anywhere on the chip acts like tapping its button.
                tapGestureRecognizer.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, parameterBinding);
                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);
            }
            // Shown only while ShowTrips is true, as the visual mark for a traveler whose trips
            // are included.
            global::Xamarin.Forms.Label checkLabel = new global::Xamarin.Forms.Label();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "ShowTrips";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                checkLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "FriendlyName";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                checkLabel.SetBinding(global::Xamarin.Forms.AutomationProperties.NameProperty, bindingBase);
            }
            checkLabel.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            checkLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
            // Sets a FontAwesome check glyph. FontFamily below must name that icon font, or the
            // glyph will not render.
            checkLabel.Text = IconFont.Check;
            checkLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Label));
            checkLabel.FontFamily = "FontAwesome";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "TextColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                checkLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, bindingBase);
            }
            checkLabel.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            // Removed from the accessibility tree so screen readers announce the visible button,
            // which carries the name and help text, instead of the glyph.
            checkLabel.SetValue(global::Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, false);
            stackLayout.Children.Add(checkLabel);
            // Mirror of checkLabel. Through InverseBoolConverter it shows a cross glyph only while
            // ShowTrips is false.
            global::Xamarin.Forms.Label crossLabel = new global::Xamarin.Forms.Label();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                // The converter is resolved once per chip through the parentValues chain. If no
                // parent and no application resource holds the key, FindResource throws and the
                // chip is not built.
                bindingExtension.Converter = (global::Xamarin.Forms.IValueConverter)FindResource("InverseBoolConverter");
                bindingExtension.Path = "ShowTrips";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                crossLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, bindingBase);
            }
            crossLabel.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            crossLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
            crossLabel.Text = IconFont.Times;
            crossLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Label));
            crossLabel.FontFamily = "FontAwesome";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "TextColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                crossLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, bindingBase);
            }
            crossLabel.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            crossLabel.SetValue(global::Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, false);
            stackLayout.Children.Add(crossLabel);
            // Visible while ShowTrips is true. It shows the traveler's FriendlyName and its fixed
            // help text describes hiding that person's trips.
            global::Xamarin.Forms.Button hideButton = new global::Xamarin.Forms.Button();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "ShowTrips";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                hideButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "FriendlyName";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                hideButton.SetBinding(global::Xamarin.Forms.AutomationProperties.NameProperty, bindingBase);
            }
            hideButton.SetValue(global::Xamarin.Forms.AutomationProperties.HelpTextProperty, "Tryck för att inte visa resor för denna person");
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "FriendlyName";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                hideButton.SetBinding(global::Xamarin.Forms.Button.TextProperty, bindingBase);
            }
            hideButton.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "TextColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                hideButton.SetBinding(global::Xamarin.Forms.Button.TextColorProperty, bindingBase);
            }
            hideButton.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            hideButton.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            hideButton.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Button));
            // Shifts the button 3 units up on Android and leaves it unshifted on every other
            // platform.
            hideButton.Margin = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.Android ? new global::Xamarin.Forms.Thickness(0, -3, 0, 0) : new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            hideButton.FontFamily = "WorkSansRegular";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = ".";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                // Passes the traveler itself, matching the stack's tap parameter.
                hideButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.RelativeSourceExtension relativeSource = new global::Xamarin.Forms.Xaml.RelativeSourceExtension();
                relativeSource.AncestorType = typeof(global::TelteRex.ViewModels.MyTripsViewModel);
                global::Xamarin.Forms.RelativeBindingSource relativeBindingSource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.RelativeBindingSource>)relativeSource).ProvideValue(null);
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Source = relativeBindingSource;
                bindingExtension.Path = "TravelerCommand";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                hideButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, bindingBase);
            }
            stackLayout.Children.Add(hideButton);
            // Visible only while ShowTrips is false, through the inverse converter. Apart from its
            // help text, it matches hideButton, so exactly one of the two buttons is shown at any
            // time.
            global::Xamarin.Forms.Button showButton = new global::Xamarin.Forms.Button();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Converter = (global::Xamarin.Forms.IValueConverter)FindResource("InverseBoolConverter");
                bindingExtension.Path = "ShowTrips";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                showButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "FriendlyName";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                showButton.SetBinding(global::Xamarin.Forms.AutomationProperties.NameProperty, bindingBase);
            }
            showButton.SetValue(global::Xamarin.Forms.AutomationProperties.HelpTextProperty, "Tryck för att visa resor för denna person");
            showButton.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "FriendlyName";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                showButton.SetBinding(global::Xamarin.Forms.Button.TextProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "TextColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                showButton.SetBinding(global::Xamarin.Forms.Button.TextColorProperty, bindingBase);
            }
            showButton.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            showButton.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            showButton.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Button));
            // Uses the same Android-only upward shift as hideButton, so swapping between the two
            // buttons does not move the text.
            showButton.Margin = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.Android ? new global::Xamarin.Forms.Thickness(0, -3, 0, 0) : new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            showButton.FontFamily = "WorkSansRegular";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = ".";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                showButton.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.RelativeSourceExtension relativeSource = new global::Xamarin.Forms.Xaml.RelativeSourceExtension();
                relativeSource.AncestorType = typeof(global::TelteRex.ViewModels.MyTripsViewModel);
                global::Xamarin.Forms.RelativeBindingSource relativeBindingSource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.RelativeBindingSource>)relativeSource).ProvideValue(null);
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Source = relativeBindingSource;
                bindingExtension.Path = "TravelerCommand";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                showButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, bindingBase);
            }
            stackLayout.Children.Add(showButton);
            frame.Content = stackLayout;
            // Returned as object because DataTemplate.LoadTemplate expects a Func returning
            // object.
            return frame;
        }

            /// <summary>
            /// Searches parentValues in array order, skipping entries that are not VisualElements,
            /// then application resources. It throws KeyNotFoundException when nothing holds the
            /// key. For example, InverseBoolConverter is taken from TravelerList, travelerStack,
            /// rootStack or the page if any of them define it, and from Application.Current
            /// otherwise.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is global::Xamarin.Forms.VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value)) {
                        return value;
                    }
                }
                if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out object applicationValue)) {
                    return applicationValue;
                }
                throw new global::System.Collections.Generic.KeyNotFoundException("StaticResource not found for key " + key);
            }
        }

        /// <summary>
        /// Loads the trip card for the list of trips.
        /// </summary>
        private sealed class TripItemTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Holds the page whose CreateTripCell builds every trip cell.
            /// </summary>
            internal MyTripsPage root;

            /// <summary>
            /// Each call builds a fresh ViewCell on the page. Resource lookups for trip cards
            /// therefore go through the page's FindResource, which returns null instead of
            /// throwing.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateTripCell();
        }

        /// <summary>
        /// Builds one trip card. A FlexLayout header holds the date and the traveler name, a body
        /// holds the state icons with their description and the pickup and drop-off rows, and a
        /// rounded Frame wraps it all. Every path binds to the Trip that is the row's context,
        /// using its lower-case names such as headerColor, friendlyDate and
        /// currentState.stateDescription. Missing style or color keys come back as null from
        /// FindResource, leaving that property at its default.
        /// </summary>
        private ViewCell CreateTripCell()
        {
            var header = new FlexLayout();
            header.SetBinding(VisualElement.BackgroundColorProperty, "headerColor");

            var dateLabel = new Label
            {
                Margin = new Thickness(10, 10, 0, 10),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)FindResource("LabelTripStyleSmall"),
                TextDecorations = TextDecorations.Underline,
                FontFamily = "PoppinsLight"
            };
            // A relative basis of 0.4 reserves 40 percent of the header width for the date, before
            // any growth.
            FlexLayout.SetBasis(dateLabel, new FlexBasis(0.4f, true));
            // Sets the date label's accessible name from tripInfo. The other labels on the card
            // are removed from the accessibility tree, so this label alone represents the card to
            // screen readers.
            dateLabel.SetBinding(AutomationProperties.NameProperty, "tripInfo");
            dateLabel.SetBinding(Label.TextProperty, "friendlyDate");
            header.Children.Add(dateLabel);

            var travelerLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindResource("LabelTripStyleSmall"),
                TextDecorations = TextDecorations.Underline,
                FontFamily = "PoppinsLight"
            };
            // Starts the traveler name at 60 percent of the header width. Grow 1 then gives it any
            // space left over, and its text is right-aligned.
            FlexLayout.SetBasis(travelerLabel, new FlexBasis(0.6f, true));
            FlexLayout.SetGrow(travelerLabel, 1f);
            // A dotted path reads FriendlyName from the trip's traveler object. If traveler is
            // null, the label stays empty.
            travelerLabel.SetBinding(Label.TextProperty, "traveler.FriendlyName");
            AutomationProperties.SetIsInAccessibleTree(travelerLabel, false);
            header.Children.Add(travelerLabel);

            var stateRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // Adds one icon per state, each shown only while its flag is true. If several flags
            // are true, several icons show, and if none are true, none show.
            stateRow.Children.Add(CreateStateIcon(IconFont.CalendarCheck, "isStateBooked"));
            stateRow.Children.Add(CreateStateIcon(IconFont.CarSide, "isStateInCar"));
            stateRow.Children.Add(CreateStateIcon(IconFont.CheckCircle, "isStateDropOff"));
            stateRow.Children.Add(CreateStateIcon(IconFont.ExclamationCircle, "isStateBom"));
            stateRow.Children.Add(CreateStateIcon(IconFont.Ban, "isStateCancelled"));
            stateRow.Children.Add(CreateStateIcon(IconFont.Route, "isStateOnTheWayToTraveler"));
            stateRow.Children.Add(CreateStateIcon(IconFont.Cog, "isStateDefault"));
            stateRow.Children.Add(CreateStateIcon(IconFont.TimesCircle, "isStateLateCancelled"));
            stateRow.Children.Add(CreateStateIcon(IconFont.Help, "isStateUnknown"));

            var stateLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelStatusStyleSmall"),
                FontFamily = "PoppinsLight",
                Padding = new Thickness(0, 5, 0, 0)
            };
            // A nested path into currentState. The label updates when the trip raises a change for
            // currentState or when the state object raises one for stateDescription.
            stateLabel.SetBinding(Label.TextProperty, "currentState.stateDescription");
            AutomationProperties.SetIsInAccessibleTree(stateLabel, false);
            stateRow.Children.Add(stateLabel);

            var addresses = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 0, 0)
            };
            // Each row pairs a fixed caption with a street path and a time path on the trip. The
            // drop-off row is also centered vertically within the 50-high address block.
            addresses.Children.Add(CreateAddressRow("Från: ", "pickup.street", "friendlyPickupTime"));
            var dropOffRow = CreateAddressRow("Till: ", "dropOff.street", "friendlyDropoffTime");
            dropOffRow.VerticalOptions = LayoutOptions.Center;
            addresses.Children.Add(dropOffRow);

            var body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                Margin = new Thickness(0)
            };
            // Both card layers use TripCardColorLight for the light theme and TripCardColorDark
            // for the dark theme, so the body matches the Frame's color behind it.
            body.SetOnAppTheme(VisualElement.BackgroundColorProperty, FindResource("TripCardColorLight"), FindResource("TripCardColorDark"));
            body.Children.Add(stateRow);
            body.Children.Add(addresses);

            var content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };
            content.Children.Add(header);
            content.Children.Add(body);

            // Clipping with the 20-unit corner radius keeps the header's own background inside the
            // rounded corners. The 15-unit margin separates neighboring cards.
            var card = new Frame
            {
                CornerRadius = 20,
                Margin = new Thickness(15),
                HasShadow = true,
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                Content = content
            };
            card.SetOnAppTheme(VisualElement.BackgroundColorProperty, FindResource("TripCardColorLight"), FindResource("TripCardColorDark"));

            // ListView templates must produce a Cell, so the card is wrapped in a ViewCell.
            return new ViewCell { View = card };
        }

        /// <summary>
        /// Makes one large FontAwesome state glyph. Its color comes from the trip's shared
        /// iconColor, and only its visibility flag differs between states. It is static because it
        /// reads no page state or resources.
        /// </summary>
        private static Label CreateStateIcon(string glyph, string visibilityPath)
        {
            var icon = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Text = glyph,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontFamily = "FontAwesome"
            };
            icon.SetBinding(Label.TextColorProperty, "iconColor");
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            return icon;
        }

        /// <summary>
        /// Builds one horizontal address line with a caption 60 wide, a street label 250 wide that
        /// is truncated at the end, and a time label 60 wide. The caption is fixed text, while
        /// street and time are bound by the given paths on the trip.
        /// </summary>
        private StackLayout CreateAddressRow(string caption, string streetPath, string timePath)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };

            var captionLabel = new Label
            {
                Text = caption,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelTripStyleSmall"),
                Margin = new Thickness(0),
                FontFamily = "WorkSansSemiBold",
                WidthRequest = 60,
                VerticalTextAlignment = TextAlignment.Center
            };
            AutomationProperties.SetIsInAccessibleTree(captionLabel, false);
            row.Children.Add(captionLabel);

            var streetLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)FindResource("LabelTripStyleSmall"),
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = new Thickness(0),
                FontFamily = "WorkSansRegular",
                WidthRequest = 250,
                VerticalTextAlignment = TextAlignment.Center
            };
            streetLabel.SetBinding(Label.TextProperty, streetPath);
            AutomationProperties.SetIsInAccessibleTree(streetLabel, false);
            row.Children.Add(streetLabel);

            var timeLabel = new Label
            {
                Style = (Style)FindResource("LabelTripStyleSmall"),
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = "WorkSansRegular",
                WidthRequest = 60,
                HorizontalTextAlignment = TextAlignment.Start
            };
            timeLabel.SetBinding(Label.TextProperty, timePath);
            AutomationProperties.SetIsInAccessibleTree(timeLabel, false);
            row.Children.Add(timeLabel);

            return row;
        }

        /// <summary>
        /// Looks in the page's own Resources first, then in application resources, and returns null
        /// when neither has the key. This is unlike the traveler loader's FindResource, which
        /// throws, and Resource, which uses the throwing indexer.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Only Application.Current is checked for null before its Resources dictionary is
            // used.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
	}

}
