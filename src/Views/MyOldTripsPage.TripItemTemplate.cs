/*
 * Builds, in code, the list cell for one past trip: a rounded card whose header shows the date and
 * the traveler, and whose body holds a row of status icons with a status text, followed by pickup
 * and drop-off rows that each show a street and a time. LoadDataTemplate assembles the view tree,
 * and the Create helpers make the repeated labels, most of them bound by string paths to the item
 * set as the cell's binding context. Styles and theme colors come from FindResource, which tries
 * the entries of parentValues before application resources. Each call builds a new, separate tree,
 * so no views are shared between cells.
 */
using Xamarin.Forms;
using TelteRex.Styles;

namespace TelteRex.Views
{
    public partial class MyOldTripsPage
    {
        private sealed partial class TripItemTemplate
        {
            /// <summary>
            /// Returns a fresh ViewCell on each call. Every binding below is a plain string path
            /// into the trip item, so a renamed item property is not caught at compile time.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                // Zero padding plus clipping lets the colored header run to the card's rounded
                // corners instead of being inset.
                var card = new Frame
                {
                    CornerRadius = 20f,
                    Margin = new Thickness(15, 15, 15, 15),
                    HasShadow = true,
                    Padding = new Thickness(0),
                    IsClippedToBounds = true
                };
                // The light and dark colors are looked up once here, and the card switches between
                // them when the app theme changes.
                card.SetOnAppTheme(VisualElement.BackgroundColorProperty, FindResource("TripCardColorLight"), FindResource("TripCardColorDark"));

                var cardLayout = new StackLayout { Orientation = StackOrientation.Vertical };

                var header = new FlexLayout();
                // The header takes its color per item from the bound headerColor, while the card
                // and body use the theme colors.
                header.SetBinding(VisualElement.BackgroundColorProperty, "headerColor");

                var dateLabel = new Label
                {
                    Margin = new Thickness(10, 10, 0, 10),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = (Style)FindResource("LabelTripStyleSmall"),
                    TextDecorations = TextDecorations.Underline,
                    FontFamily = "PoppinsLight"
                };
                // A relative basis of 0.4 gives the date 40% of the header's width, and the
                // traveler label below takes 60% and grows into any space left.
                FlexLayout.SetBasis(dateLabel, new FlexBasis(0.4f, true));
                // The date label carries the tripInfo text as its accessible name, while the other
                // labels in the cell are removed from the accessibility tree, so a screen reader
                // hears the trip through this one element.
                dateLabel.SetBinding(AutomationProperties.NameProperty, "tripInfo");
                dateLabel.SetBinding(Label.TextProperty, "friendlyDate");
                header.Children.Add(dateLabel);

                var travelerLabel = new Label
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)FindResource("LabelTripStyleSmall"),
                    TextDecorations = TextDecorations.Underline,
                    FontFamily = "PoppinsLight"
                };
                FlexLayout.SetBasis(travelerLabel, new FlexBasis(0.6f, true));
                FlexLayout.SetGrow(travelerLabel, 1f);
                // Nested path: the text comes from FriendlyName on the item's traveler object.
                travelerLabel.SetBinding(Label.TextProperty, "traveler.FriendlyName");
                AutomationProperties.SetIsInAccessibleTree(travelerLabel, false);
                header.Children.Add(travelerLabel);

                cardLayout.Children.Add(header);

                var bodyLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The body repeats the card's theme colors so it covers the card below the bound
                // header color.
                bodyLayout.SetOnAppTheme(VisualElement.BackgroundColorProperty, FindResource("TripCardColorLight"), FindResource("TripCardColorDark"));

                var statusLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                // There is one icon per state flag, and each one shows only while its boolean path
                // is true. All of them share the iconColor binding. If more than one flag is true,
                // the icons appear in the order added here, followed by the status text.
                statusLayout.Children.Add(CreateStatusIcon(IconFont.CalendarCheck, "isStateBooked"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.CarSide, "isStateInCar"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.CheckCircle, "isStateDropOff"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.ExclamationCircle, "isStateBom"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.Ban, "isStateCancelled"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.Route, "isStateOnTheWayToTraveler"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.Cog, "isStateDefault"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.TimesCircle, "isStateLateCancelled"));
                statusLayout.Children.Add(CreateStatusIcon(IconFont.Help, "isStateUnknown"));

                var statusLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("LabelStatusStyleSmall"),
                    FontFamily = "PoppinsLight",
                    Padding = new Thickness(0, 5, 0, 0)
                };
                // Nested path: the text is stateDescription on the item's currentState object.
                statusLabel.SetBinding(Label.TextProperty, "currentState.stateDescription");
                AutomationProperties.SetIsInAccessibleTree(statusLabel, false);
                statusLayout.Children.Add(statusLabel);

                bodyLayout.Children.Add(statusLayout);

                // The fixed 50-unit height has to fit both the pickup row and the drop-off row.
                var addressLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 50,
                    Padding = new Thickness(10, 0, 0, 0)
                };

                var pickupLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Each row is a fixed title, then the street, then the time. The widths requested
                // in the helpers (60, 250, 60) keep the columns lined up between the two rows.
                pickupLayout.Children.Add(CreateAddressTitle("Från: "));
                pickupLayout.Children.Add(CreateStreetLabel("pickup.street"));
                pickupLayout.Children.Add(CreateTimeLabel("friendlyPickupTime"));
                addressLayout.Children.Add(pickupLayout);

                var dropOffLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                dropOffLayout.Children.Add(CreateAddressTitle("Till: "));
                dropOffLayout.Children.Add(CreateStreetLabel("dropOff.street"));
                dropOffLayout.Children.Add(CreateTimeLabel("friendlyDropoffTime"));
                addressLayout.Children.Add(dropOffLayout);

                bodyLayout.Children.Add(addressLayout);
                cardLayout.Children.Add(bodyLayout);

                card.Content = cardLayout;
                // The card is the cell's whole view. The cell is returned without a binding
                // context, which the list sets per item.
                cell.View = card;
                return cell;
            }

            /// <summary>
            /// The glyph is shown as text in the FontAwesome font, so it must be a codepoint from
            /// that font. The size is the platform's Large named size for labels.
            /// </summary>
            private Label CreateStatusIcon(string glyph, string visibilityPath)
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
            /// Makes an unbound, fixed-text title in the semibold font, 60 units wide and hidden
            /// from accessibility.
            /// </summary>
            private Label CreateAddressTitle(string text)
            {
                var title = new Label
                {
                    Text = text,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("LabelTripStyleSmall"),
                    Margin = new Thickness(0, 0, 0, 0),
                    FontFamily = "WorkSansSemiBold",
                    WidthRequest = 60,
                    VerticalTextAlignment = TextAlignment.Center
                };
                AutomationProperties.SetIsInAccessibleTree(title, false);
                return title;
            }

            /// <summary>
            /// Long street names are cut at the tail so they stay within the requested 250-unit
            /// width instead of wrapping.
            /// </summary>
            private Label CreateStreetLabel(string streetPath)
            {
                var street = new Label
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
                street.SetBinding(Label.TextProperty, streetPath);
                AutomationProperties.SetIsInAccessibleTree(street, false);
                return street;
            }

            /// <summary>
            /// Makes the bound time label, starting left, with a 10-unit right margin that keeps it
            /// off the card's edge.
            /// </summary>
            private Label CreateTimeLabel(string timePath)
            {
                var time = new Label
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
                time.SetBinding(Label.TextProperty, timePath);
                AutomationProperties.SetIsInAccessibleTree(time, false);
                return time;
            }

            /// <summary>
            /// Resolves a resource by key for the whole template. The Style casts at the call sites
            /// throw if the value found is not a Style.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Each entry of parentValues is tried in order and the first one that has a
                    // resource under the key wins.
                    if (parent is VisualElement provider && provider.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Reached when no entry of parentValues holds the key, including when it has no
                // entries. The dictionary indexer throws KeyNotFoundException if the application
                // lacks the key too.
                return Application.Current.Resources[key];
            }
        }
    }
}
