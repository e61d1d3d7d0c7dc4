/*
 * Sets up the application's navigation shell. It binds to a settings view model taken from an
 * app-wide singleton, and it builds a flyout footer that shows version and build values through
 * bindings. It also sets up the flyout icon with accessibility texts and registers routes for
 * pages reached by pushing them. A property-changed handler watches the flyout's open state and,
 * on opening, sends a spoken accessibility message through a platform service on a background
 * task. Menu handlers open fixed web pages in the browser, and they report any exception to App
 * Center analytics under a key built from the class and method name.
 */
using TelteRex.CustomComponents;
using TelteRex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelteRex.Analytic;
using System.Reflection;
using TelteRex.Views;
using TelteRex.Views.Administration;

namespace TelteRex
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Same instance as the shell's BindingContext, kept here as a typed reference.
        /// </summary>
        SettingsViewModel _viewModel;

        public AppShell()
        {
            InitializeComponent();
            // The view model comes from a shared singleton, so the shell and any other code using
            // that instance read and change the same settings state.
            BindingContext = _viewModel = TelteRex.Platform.AppContext.Instance.settingsViewModel;
            FlyoutFooterTemplate = CreateVersionTemplate();
            // Subscribed in the constructor so that every change of FlyoutIsPresented, including
            // the first opening, reaches the handler.
            PropertyChanged += AppShell_PropertyChanged;
            setFlyout();

            // Pages reached by pushing a route on top of the current one.
            Routing.RegisterRoute(nameof(TripDetailPage), typeof(TripDetailPage));
            // Each route name comes from nameof, so it is the page type's name, for example
            // "MapPage" for MapPage.
            Routing.RegisterRoute(nameof(MapPage), typeof(MapPage));
            Routing.RegisterRoute(nameof(TestSettingPage), typeof(TestSettingPage));
            Routing.RegisterRoute(nameof(AdminTravelerUsersPage), typeof(AdminTravelerUsersPage));
            Routing.RegisterRoute(nameof(AdminTravelerEmailPage), typeof(AdminTravelerEmailPage));
            Routing.RegisterRoute(nameof(AdminSetUserPage), typeof(AdminSetUserPage));
            Routing.RegisterRoute(nameof(AdminControlUserPage), typeof(AdminControlUserPage));
            Routing.RegisterRoute(nameof(AdminEditUserPage), typeof(AdminEditUserPage));
            Routing.RegisterRoute(nameof(AdminRemoveUserPage), typeof(AdminRemoveUserPage));
            Routing.RegisterRoute(nameof(AdminAddUserPage), typeof(AdminAddUserPage));
            Routing.RegisterRoute(nameof(MyTripsTabPage), typeof(MyTripsTabPage));
            Routing.RegisterRoute(nameof(MyTripFilterPage), typeof(MyTripFilterPage));
            Routing.RegisterRoute(nameof(FilterPage), typeof(FilterPage));
            Routing.RegisterRoute(nameof(MyMap), typeof(MyMap));
            Routing.RegisterRoute(nameof(SignalRTest), typeof(SignalRTest));
            Routing.RegisterRoute(nameof(PushPage), typeof(PushPage));
            Routing.RegisterRoute(nameof(TestTabPage), typeof(TestTabPage));
        }

        private void AppShell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Shell raises PropertyChanged for many properties; only the flyout's open state is
            // acted on, and its current value picks the branch.
            if (e.PropertyName.Equals("FlyoutIsPresented"))
            {
                if (FlyoutIsPresented)
                   OnFlyoutOpened(e);
                else
                    OnFlyoutClosed(e);
            }
        }
        #region FlyoutMenu
        private void OnFlyoutClosed(PropertyChangedEventArgs e)
        {
        }

        private async Task PlayMessage()
        {

            // Gets the platform implementation registered with DependencyService; the Swedish text
            // is announced through the platform's accessibility service.
            var handler = DependencyService.Get<IAccessibilityManager>();
            handler.sendAccessibility(" nu öppnas menyn");
        }
        private void OnFlyoutOpened(PropertyChangedEventArgs e)
        {
            // Runs the announcement on a thread-pool thread so the property-changed handler
            // returns without waiting; nothing observes the task's result.
            Task.Run(() =>
            {
                PlayMessage();
                return;
            });
        }


        private void setFlyout()
        {
            try
            {
                Title = "VeldeBex";
                // A default icon is created only when none was set, so an icon from XAML is kept;
                // the accessibility texts below are applied in both cases.
                if (FlyoutIcon == null)
                {
                    FlyoutIcon = new FontImageSource()
                    {
                        Glyph = "\uF0C9",
                        FontFamily = "FontAwesome",
                        Size = 24
                    };

                }
                // Help text and name are Swedish strings that screen readers read for the flyout
                // button.
                FlyoutIcon.SetValue(AutomationProperties.HelpTextProperty, "Tryck här för att se menyn");
                FlyoutIcon.SetValue(AutomationProperties.NameProperty, "Veldebex meny");


            }
            catch (Exception)
            {
            }
        }
        #endregion
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// An async void event handler has no caller that can observe a failure, so the catch block
        /// reports errors to analytics itself.
        /// </summary>
        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            try
            {

                Uri uri = new Uri("https://resor.travel.example/terms-of-use");
                await OpenBrowser(uri);

            }
            catch (Exception ex)
            {
                // The key joins the reflected type name and the method name with a colon; the
                // value is the full exception text, ToString including the stack trace.
                var method = MethodBase.GetCurrentMethod();
                var parameters = new Dictionary<string, string>{
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString() 
                    }
                    };
                AppCenterAnalyze.AnalyzeError(ex, parameters);


            }
        }

        /// <summary>
        /// Opens the same address as OnMenuItemClicked, with the same error reporting.
        /// </summary>
        private async void OnMenuItemClickedUserPolicy(object sender, EventArgs e)
        {
            try
            {

                Uri uri = new Uri("https://resor.travel.example/terms-of-use");
                await OpenBrowser(uri);

            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var parameters = new Dictionary<string, string>{
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString()
                    }
                    };
                AppCenterAnalyze.AnalyzeError(ex, parameters);

            }
        }
        /// <summary>
        /// Same pattern as the other menu handlers, but opens the help page.
        /// </summary>
        private async void OnMenuItemClickedHelp(object sender, EventArgs e)
        {
            try
            {

                Uri uri = new Uri("https://resor.travel.example/help");
                await OpenBrowser(uri);

            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var parameters = new Dictionary<string, string>{{ method.ReflectedType.Name + ":" + method.Name, ex.ToString() 
            }
                    };
                AppCenterAnalyze.AnalyzeError(ex, parameters);

            }
        }
        /// <summary>
        /// Same pattern, but opens the feedback and complaints page.
        /// </summary>
        private async void OnMenuItemClickedDeviation(object sender, EventArgs e)
        {
            try
            {

                Uri uri = new Uri("https://travel.example/kontakta-oss/synpunkter-och-reklamation/");
                await OpenBrowser(uri);

            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var parameters = new Dictionary<string, string>{
                    {  method.ReflectedType.Name+":"+ method.Name, ex.ToString()
                    }
                    };
                AppCenterAnalyze.AnalyzeError(ex, parameters);
            }
        }
  


        /// <summary>
        /// Catches and reports its own failures, so the handlers' catch blocks run only for errors
        /// outside the browser call, such as from the Uri constructor.
        /// </summary>
        private async Task OpenBrowser(Uri uri)
        {
            try
            {
                // SystemPreferred uses an in-app browser view where the platform offers one, and
                // otherwise the external browser.
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                var method = MethodBase.GetCurrentMethod();
                var parameters = new Dictionary<string, string>{
                    { method.ReflectedType.Name + ":" + method.Name, ex.ToString()
                    }
                    };
                AppCenterAnalyze.AnalyzeError(ex, parameters);

            }


        }

        /// <summary>
        /// The lambda runs each time the template is instantiated, so every footer gets a new grid
        /// and new labels.
        /// </summary>
        private static DataTemplate CreateVersionTemplate()
        {
            return new DataTemplate(() =>
            {
                // Padding is 20 on the left and right and 80 on the top and bottom; the
                // transparent background lets the flyout's own background show through.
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

                // The Small named size is resolved per platform, so the font size can differ
                // between iOS and Android.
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
                // The binding has no explicit source, so VersionNumber is read from whatever
                // binding context the created grid ends up with.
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
                // Resolved the same way as VersionNumber, from the grid's binding context.
                buildValue.SetBinding(Label.TextProperty, new Binding("BuildNumber"));

                // The order of adding sets the horizontal sequence: caption, version, caption,
                // build.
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
