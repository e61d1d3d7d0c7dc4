using Xamarin.Forms;

namespace TelteRex
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Builds the footer template. The labels bind to the inherited BindingContext, which must
        /// expose VersionNumber and BuildNumber.
        /// </summary>
        private static DataTemplate CreateVersionTemplate()
        {
            // The factory runs on each instantiation, so every footer gets its own grid and
            // labels.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(20, 80, 20, 80),
                    BackgroundColor = Color.Transparent,
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var versionStack = new StackLayout
                {
                    AnchorX = 100,
                    AnchorY = 1000,
                    Orientation = StackOrientation.Horizontal,
                };

                Grid.SetRow(versionStack, 2);

                var smallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                var versionCaption = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = Color.White,
                    Text = "Version:",
                };

                var versionValue = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = Color.White,
                };
                // The binding is by property name only. If the context lacks the property, the
                // label stays blank and no exception is thrown.
                versionValue.SetBinding(Label.TextProperty, new Binding("VersionNumber"));

                var buildCaption = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = Color.White,
                    Text = "Build:",
                };

                var buildValue = new Label
                {
                    FontSize = smallFontSize,
                    TextColor = Color.White,
                };
                buildValue.SetBinding(Label.TextProperty, new Binding("BuildNumber"));

                // The order of adding sets the left-to-right order: "Version:", value, "Build:",
                // value.
                versionStack.Children.Add(versionCaption);
                versionStack.Children.Add(versionValue);
                versionStack.Children.Add(buildCaption);
                versionStack.Children.Add(buildValue);

                grid.Children.Add(versionStack);

                return grid;
            });
        }
    }
}
