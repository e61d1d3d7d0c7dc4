using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelteRex.ViewModels;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOldTripsPage : ContentPage
    {
        public MyOldTripsPage()
        {
            InitializeComponent();
        }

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

                var tap = new TapGestureRecognizer();
                // The tap on the whole row and the button share the same command and parameter, so
                // tapping anywhere in the row toggles the same traveller.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tap.SetBinding(TapGestureRecognizer.CommandProperty, CreateTravelerCommandBinding());
                layout.GestureRecognizers.Add(tap);

                // Each state has a paired icon and button: the first pair shows while ShowTrips is
                // true, the second while it is false, so exactly one pair is visible per row.
                layout.Children.Add(CreateStateLabel("\uF00C", false));
                layout.Children.Add(CreateStateLabel("\uF00D", true));
                // The help text describes the action a tap performs from the current state, so the
                // visible-when-shown button offers hiding and the other offers showing.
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
            // The icon is kept out of the accessibility tree because the adjacent button already
            // announces the traveller's name and the tap action.
            AutomationProperties.SetIsInAccessibleTree(label, false);
            return label;
        }

        private Button CreateTravelerButton(string helpText, bool inverse)
        {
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
            return inverse
                ? new Binding("ShowTrips", converter: FindConverter("InverseBoolConverter"))
                : new Binding("ShowTrips");
        }

        private static Binding CreateTravelerCommandBinding()
        {
            // The command lives on the page's MyTripsViewModel, not on the row item, so the
            // binding walks up to the nearest ancestor whose BindingContext is that type; the row
            // item itself is passed as the parameter.
            return new Binding("TravelerOldCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MyTripsViewModel)));
        }

        private IValueConverter FindConverter(string key)
        {
            // Page resources are searched before application resources, so a page-level converter
            // with the same key takes precedence; if neither holds the key, the binding gets no
            // converter and the inverse pair would show the raw value.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
