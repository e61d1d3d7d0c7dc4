/*
 * Shows the text of incoming notification messages in a label while the page is visible, and asks
 * the device installation service for the device id once its configuration completes. Every
 * subscription made in OnAppearing is removed in OnDisappearing.
 */
using TelteRex.Services;
using TelteRex.Services.Notifications;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and used by the appearing, disappearing and
        /// configuration handlers.
        /// </summary>
        readonly IDeviceInstallationService provider;

        public PushPage()
        {
            InitializeComponent();
            provider = ServiceContainer.Resolve<IDeviceInstallationService>();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Added on every appearance, so the matching removal in OnDisappearing keeps the
            // handler from being attached twice.
            provider.OnConfigurationCompleted += Provider_OnConfigurationCompleted;

            MessagingCenter.Subscribe<object, string>(this, "NotificationReceived", OnMessageReceived);
            MessagingCenter.Subscribe<object, string>(this, "GenericNotificationReceived", OnGenericMessageReceived);
        }

        void Provider_OnConfigurationCompleted(object sender, EventArgs e)
        {
            try
            {
                // The returned id is not used, and any exception is swallowed, so a failure leaves
                // the page unchanged.
                provider.GetDeviceId();
            }
            catch (Exception)
            {
            }
        }

        async void OnGenericMessageReceived(object sender, string msg)
        {
            // The label is set on the main thread because this handler does not control which
            // thread the message arrives on.
            Device.BeginInvokeOnMainThread(() => lblMsg.Text = msg);
        }

        async void OnMessageReceived(object sender, string msg)
        {
            // Writes to the same label as the generic handler, so whichever message arrives last
            // is the one shown.
            Device.BeginInvokeOnMainThread(() => lblMsg.Text = msg);
        }

        protected override void OnDisappearing()
        {
            provider.OnConfigurationCompleted -= Provider_OnConfigurationCompleted;
            base.OnDisappearing();
            // Uses the same message names and type arguments as the subscriptions, so they match
            // and the page stops receiving messages once it is hidden.
            MessagingCenter.Unsubscribe<object, string>(this, "NotificationReceived");
            MessagingCenter.Unsubscribe<object, string>(this, "GenericNotificationReceived");
        }

    }
}
