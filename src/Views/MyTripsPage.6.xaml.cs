using TelteRex.ViewModels;
using TelteRex.Views;
using MvvmHelpers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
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
        /// Builds one card per call with no shared state, so it can serve as a list cell template.
        /// Every binding path is a plain string resolved against the row's BindingContext. A
        /// misspelt or renamed property fails silently at runtime and leaves the element at its
        /// default.
        /// </summary>
        private ViewCell CreateTripCell()
        {
            var header = new FlexLayout();
            // Only the header strip takes its colour from the data. The body and the frame follow
            // the app theme instead.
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
            // A relative basis: the date takes 40% of the header width and the traveller label
            // 60%. The traveller label may also grow into any space left over.
            FlexLayout.SetBasis(dateLabel, new FlexBasis(0.4f, true));
            // This label carries the accessible name for the whole header. The other text labels
            // are removed from the accessible tree, so a screen reader does not read the same trip
            // piecemeal.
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
            FlexLayout.SetBasis(travelerLabel, new FlexBasis(0.6f, true));
            FlexLayout.SetGrow(travelerLabel, 1f);
            travelerLabel.SetBinding(Label.TextProperty, "traveler.FriendlyName");
            AutomationProperties.SetIsInAccessibleTree(travelerLabel, false);
            header.Children.Add(travelerLabel);

            var stateRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // All icons are always added and share the one iconColor binding. Which of them appear
            // depends only on each bound flag. If several flags are true, several icons show side
            // by side; if none is true, only the text shows.
            stateRow.Children.Add(CreateStateIcon("\uF274", "isStateBooked"));
            stateRow.Children.Add(CreateStateIcon("\uF5E4", "isStateInCar"));
            stateRow.Children.Add(CreateStateIcon("\uF058", "isStateDropOff"));
            stateRow.Children.Add(CreateStateIcon("\uF06A", "isStateBom"));
            stateRow.Children.Add(CreateStateIcon("\uF05E", "isStateCancelled"));
            stateRow.Children.Add(CreateStateIcon("\uF4D7", "isStateOnTheWayToTraveler"));
            stateRow.Children.Add(CreateStateIcon("\uF013", "isStateDefault"));
            stateRow.Children.Add(CreateStateIcon("\uF057", "isStateLateCancelled"));
            stateRow.Children.Add(CreateStateIcon("\uF059", "isStateUnknown"));

            var stateLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelStatusStyleSmall"),
                FontFamily = "PoppinsLight",
                Padding = new Thickness(0, 5, 0, 0)
            };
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
            addresses.Children.Add(CreateAddressRow("Från: ", "pickup.street", "friendlyPickupTime"));
            var dropOffRow = CreateAddressRow("Till: ", "dropOff.street", "friendlyDropoffTime");
            // Only the drop-off row is centred; the pickup row keeps the default options.
            dropOffRow.VerticalOptions = LayoutOptions.Center;
            addresses.Children.Add(dropOffRow);

            var body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                Margin = new Thickness(0)
            };
            // FindResource may return null for either theme key, and then that theme gets no
            // background colour.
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

            // With zero padding and clipping, the header's background runs to the rounded edge and
            // is cut by the corner radius rather than drawn square.
            var card = new Frame
            {
                CornerRadius = 20,
                Margin = new Thickness(15),
                HasShadow = true,
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                Content = content
            };
            // Same colours as the body, so the frame shows no seam around it whatever the theme.
            card.SetOnAppTheme(VisualElement.BackgroundColorProperty, FindResource("TripCardColorLight"), FindResource("TripCardColorDark"));

            return new ViewCell { View = card };
        }

        /// <summary>
        /// The glyph is drawn with the FontAwesome family, so it only renders if that font is
        /// registered under that name.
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
            // Visibility is bound per icon, so the caller picks which state flag each glyph
            // answers to.
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            return icon;
        }

        /// <summary>
        /// A caption, a street and a time in one horizontal row. Street and time take their text
        /// from the given binding paths.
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
        /// Looks up the page's own resources first, so a key defined here overrides the
        /// application-wide one. It returns null when neither dictionary has the key, and nothing
        /// here throws on that.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
