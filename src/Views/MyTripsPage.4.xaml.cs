namespace TelteRex.Views {
    
    
    /// <summary>
    /// MyTripsPage
    /// </summary>
    public partial class MyTripsPage : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class be {
            
            /// <summary>
            /// Builds one traveler row for the list; the row's binding context is one traveler
            /// item, so every plain Path binding here reads from that item, while only the command
            /// bindings climb to the page view model.
            /// </summary>
            internal object LoadDataTemplate() {
            global::Xamarin.Forms.Frame frame = new global::Xamarin.Forms.Frame();
            frame.CornerRadius = 10F;
            frame.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                // BodyColor and TextColor are read from each traveler item, so every traveler can
                // have a different row colour and text colour.
                bindingExtension.Path = "BodyColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                frame.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, bindingBase);
            }
            frame.HasShadow = false;
            frame.BorderColor = global::Xamarin.Forms.Color.FromRgba(54, 54, 54, 255);
            frame.Padding = new global::Xamarin.Forms.Thickness(10, 0, 10, 0);
            frame.IsClippedToBounds = true;
            // The fixed height of 35 with a vertical padding of zero keeps every row the same
            // height; larger fonts may be cut off because IsClippedToBounds is set.
            frame.HeightRequest = 35;
            global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
            stackLayout.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
            stackLayout.Padding = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            {
                global::Xamarin.Forms.Xaml.BindingExtension parameterExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                // Path "." passes the whole traveler item as the command parameter, so
                // TravelerCommand receives the row's item and can toggle that person's ShowTrips.
                parameterExtension.Path = ".";
                global::Xamarin.Forms.BindingBase parameterBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)parameterExtension).ProvideValue(null);
                global::Xamarin.Forms.TapGestureRecognizer tapGestureRecognizer = new global::Xamarin.Forms.TapGestureRecognizer();
                {
                    global::Xamarin.Forms.Xaml.RelativeSourceExtension relativeSource = new global::Xamarin.Forms.Xaml.RelativeSourceExtension();
                    // The command lives on MyTripsViewModel, not on the traveler item, so the
                    // binding searches the ancestors for that view model type; the page's binding
                    // context must be a MyTripsViewModel or the tap has no command.
                    relativeSource.AncestorType = typeof(global::TelteRex.ViewModels.MyTripsViewModel);
                    global::Xamarin.Forms.RelativeBindingSource relativeBindingSource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.RelativeBindingSource>)relativeSource).ProvideValue(null);
                    global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                    bindingExtension.Source = relativeBindingSource;
                    bindingExtension.Path = "TravelerCommand";
                    global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                    tapGestureRecognizer.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, bindingBase);
                }
                // The parameter binding is separate from the command binding: the command comes
                // from the ancestor view model while the parameter stays bound to the row's own
                // item.
                tapGestureRecognizer.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, parameterBinding);
                // The tap recognizer sits on the whole StackLayout, so tapping anywhere in the
                // row, not only on a button, invokes the same command with the same item.
                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);
            }
            global::Xamarin.Forms.Label checkLabel = new global::Xamarin.Forms.Label();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                // The check icon and the cross icon are bound to ShowTrips and to its inverse, so
                // exactly one of them is visible for any boolean value.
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
            // The text is a glyph code in the FontAwesome font set on this label; it draws as the
            // check icon only while that font family is loaded.
            checkLabel.Text = "\uF00C";
            checkLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Label));
            checkLabel.FontFamily = "FontAwesome";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "TextColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                checkLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, bindingBase);
            }
            checkLabel.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            // Both icons are left out of the accessibility tree; the buttons below carry the
            // traveler's name and a help text, so a screen reader hears each row once.
            checkLabel.SetValue(global::Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, (bool?)false);
            stackLayout.Children.Add(checkLabel);
            global::Xamarin.Forms.Label crossLabel = new global::Xamarin.Forms.Label();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                // InverseBoolConverter is resolved when the row is created, from the nearest
                // parent resources or else the application resources.
                bindingExtension.Converter = (global::Xamarin.Forms.IValueConverter)FindResource("InverseBoolConverter");
                bindingExtension.Path = "ShowTrips";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                crossLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, bindingBase);
            }
            crossLabel.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            crossLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
            crossLabel.Text = "\uF00D";
            crossLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Label));
            crossLabel.FontFamily = "FontAwesome";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "TextColor";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                crossLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, bindingBase);
            }
            crossLabel.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            crossLabel.SetValue(global::Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, (bool?)false);
            stackLayout.Children.Add(crossLabel);
            global::Xamarin.Forms.Button hideButton = new global::Xamarin.Forms.Button();
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "ShowTrips";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                // The hide and show buttons repeat the ShowTrips and inverse split, so one button
                // is visible at a time; their help texts tell a screen reader user what a tap will
                // do in each state.
                hideButton.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, bindingBase);
            }
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = "FriendlyName";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
                hideButton.SetBinding(global::Xamarin.Forms.AutomationProperties.NameProperty, bindingBase);
            }
            // The help text says that tapping hides this person's trips, which matches this button
            // being visible only while ShowTrips is true.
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
            // The name buttons keep Start placement while the icons use EndAndExpand, so the icons
            // are pushed to the right edge and the name stays on the left.
            hideButton.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            hideButton.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            hideButton.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Button));
            // On Android the button gets a top margin of -3 and zero elsewhere, so its text sits
            // centred with the icons on each platform.
            hideButton.Margin = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.Android ? new global::Xamarin.Forms.Thickness(0, -3, 0, 0) : new global::Xamarin.Forms.Thickness(0, 0, 0, 0);
            hideButton.FontFamily = "WorkSansRegular";
            {
                global::Xamarin.Forms.Xaml.BindingExtension bindingExtension = new global::Xamarin.Forms.Xaml.BindingExtension();
                bindingExtension.Path = ".";
                global::Xamarin.Forms.BindingBase bindingBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(null);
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
                // The button binds to the same TravelerCommand and item as the row tap, so a tap
                // on the button or anywhere else on the row does the same thing.
                hideButton.SetBinding(global::Xamarin.Forms.Button.CommandProperty, bindingBase);
            }
            stackLayout.Children.Add(hideButton);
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
            // This is the opposite help text to the hide button's, for the state where ShowTrips
            // is false and a tap shows the trips again.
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
            return frame;
        }

            /// <summary>
            /// Resolves a StaticResource by walking parentValues in order and taking the first
            /// VisualElement whose Resources holds the key, so a nearer resource shadows one with
            /// the same key further up and in the application.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is global::Xamarin.Forms.VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value)) {
                        return value;
                    }
                }
                // Application resources are the fallback only after no parent element held the
                // key; a null Application.Current or null Resources skips this step instead of
                // throwing.
                if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out object applicationValue)) {
                    return applicationValue;
                }
                // An unknown key ends template creation with an exception rather than a null
                // converter, so a renamed or removed InverseBoolConverter fails as soon as a row
                // is built.
                throw new global::System.Collections.Generic.KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
