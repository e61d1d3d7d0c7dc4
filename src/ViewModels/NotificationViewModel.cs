/*
 * Turns incoming push notification payloads into popup pages, and registers the device with a
 * notification backend, tagged with traveler ids. The constructor resolves the device installation
 * service and subscribes to two MessagingCenter messages; only "NotificationReceived" leads to a
 * popup. That handler parses by platform name: "ios" deserializes the message as JSON into
 * IosConvertObject, while "android" expects a title, a body and event JSON joined by "@@". Either
 * way a TripNotification is built, with default header and message texts replaced by non-null
 * incoming values, then pushed, and an analytics event with the raw message follows. Exceptions
 * are caught and reported to analytics, never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelteRex.Analytic;
using TelteRex.Models.Environment;
using TelteRex.Models.Notifications;
using TelteRex.Models.Positions;
using TelteRex.Models.Trips;
using TelteRex.Models.Travelers;
using TelteRex.Platform;
using TelteRex.Services;
using TelteRex.Services.SignalR;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using TelteRex.Views.Popups;
using Rg.Plugins.Popup.Pages;

namespace TelteRex.ViewModels
{
    public class NotificationViewModel
    {
        public bool ShallNavigate { get; set; }

        readonly IDeviceInstallationService provider;
        public DeviceInstallationRequest deviceInstallationRequest { get; set; }

        public NotificationViewModel()
        {

            this.provider = ServiceContainer.Resolve<IDeviceInstallationService>();
            this.provider.OnConfigurationCompleted += Provider_OnConfigurationCompleted;

            // MessagingCenter matches subscribers on message name and on the sender and argument
            // types. This subscription therefore receives only sends typed <object, string> under
            // "NotificationReceived".
            MessagingCenter.Subscribe<object, string>(this, "NotificationReceived", (sender, msg) =>
            {
              
                OnMessageReceived(sender, msg);
            });

            MessagingCenter.Subscribe<object, string>(this, "GenericNotificationReceived", (sender, msg) =>
            {
                
                OnGenericMessageReceived(sender, msg);
            });
          
        }


        /// <summary>
        /// Sends this device's installation record, with traveler ids as its tags, to the
        /// notification API of the active environment. A non-success status throws, and the catch
        /// reports it like any other failure.
        /// </summary>
        public async Task RegisterDeviceForNotifications()
        {
            try
            {
                provider.GetDeviceId();
                List<Traveler> travelers = TelteRex.Platform.AppContext.Instance.MyGlobalTripsViewModel.AllTravelers;

                List<string> travelersIds = new List<string>();
                // At most the first 100 travelers become tags. For example, with 130 travelers
                // only the first 100 ids are sent.
                foreach (Traveler t in travelers.Take(100).ToList())
                {
                    travelersIds.Add(t.id.ToString());

                }

                using HttpClient httpClient = new HttpClient();
                // The request path below starts with "/", so under URI resolution it replaces any
                // path in this base address and keeps only its scheme and host.
                httpClient.BaseAddress = new Uri(EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointNotification);

                // Register the device with the Notifications Hub 
                var deviceRegistration = provider.GetDeviceInstallation();
                // The installation's tags are replaced by the traveler ids, not added to.
                deviceRegistration.Tags = travelersIds;
                var content = new StringContent(JsonConvert.SerializeObject(deviceRegistration), Encoding.UTF8, "application/json");
                // A refused registration is reported as an error, as one that fails.
                (await httpClient.PostAsync("/api/notifications/register", content)).EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { nameof(NotificationViewModel) + ":" + nameof(RegisterDeviceForNotifications), e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }
        }

        private void Provider_OnConfigurationCompleted(object sender, EventArgs e)
        {
           
        }

        private async void OnGenericMessageReceived(object sender, string msg)
        {
           
        }

        /// <summary>
        /// Runs as async void from the MessagingCenter callback, so every failure must be handled
        /// here. The analytics event at the end is sent only when nothing before it threw.
        /// </summary>
        private async void OnMessageReceived(object sender, string msg)
        {
            try
            {
              
                // Platform names are compared exactly. Any other name skips the popup but still
                // logs the analytics event.
                if (TelteRex.Platform.AppContext.Instance.Platform.GetName() == "ios")
                {
                var pushObj = JsonConvert.DeserializeObject<IosConvertObject>(msg);
                  // The popup is built and pushed inside Task.Run, and that work is awaited before
                  // the analytics event is sent.
                  await Task.Run(async () =>
                {
                
                      await PopUpConfirmation(pushObj);
                });
                }
                else if (TelteRex.Platform.AppContext.Instance.Platform.GetName() == "android")
                {
                    // For example, "Hi@@Body@@{...}" splits into title "Hi", body "Body" and event
                    // JSON "{...}". With fewer than three parts the indexing throws, the catch
                    // reports it, and no popup or event follows.
                    var tempArray = msg.Split("@@");
                    var title = tempArray[0];
                    var body = tempArray[1];
                    Event _event =  JsonConvert.DeserializeObject<Event>(tempArray[2]);
                                      
                    await Task.Run(async () =>
                    {

                        await PopUpConfirmation(title, body, _event);
                    });
                }

                var eventDict = new Dictionary<string, string>
                {
                    { "Notification", msg}
                };
                AppCenterAnalyze.AnalyzeEvent("VeldeBex Alert", eventDict);
            }
            catch (Exception e)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }
        }


        /// <summary>
        /// Builds the Android popup. The default header and message are replaced only when _event
        /// is non-null and the matching text is non-null. For example, a null _event with title
        /// "Hi" keeps the default header.
        /// </summary>
        private PopupPage GetPopUpAndroid(string title, string body, Event _event)
        {
            string header = "Titel";
            string message = "Meddelande";
            List<Traveler> list = new List<Traveler>();
            try
            {
                
                list.Find(x => x.id == _event.data.travelerId);
               
            }
            catch (Exception e)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }

            if (_event != null)
            {
                if (title != null)
                {
                    header = title;
                }

                if (body != null)
                {
                    message = body;
                }
            }

            string continueText = "Ok";

            return new TripNotification(header, message, continueText);
        }

        /// <summary>
        /// Builds the iOS popup from aps.title and aps.message, each replacing its default only
        /// when non-null. For example, title "Trip" with a null message gives header "Trip" and the
        /// default message. A non-null pushObj with a null aps throws at the title check, and the
        /// caller reports that.
        /// </summary>
        private PopupPage GetPopup(IosConvertObject pushObj)
        {
            string header = "Titel";
            string message = "Meddelande";
            try
            {
                List<Traveler> list = new List<Traveler>();
                list.Find(x => x.id == pushObj.aps._event.data.travelerId);
            }
            catch (Exception e)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }

            if (pushObj != null)
            {
                if (pushObj.aps.title != null)
                {
                    header = pushObj.aps.title;
                }

                if (pushObj.aps.message != null)
                {
                    message = pushObj.aps.message;
                }
            }

            string continueText = "Ok";

            return new TripNotification(header, message, continueText);
        }

        /// <summary>
        /// Failures are reported here and not rethrown, so OnMessageReceived still goes on to log
        /// its analytics event.
        /// </summary>
        public async Task PopUpConfirmation(IosConvertObject pushObj)
        {
            try
            {
                
                await PopupNavigation.Instance.PushAsync(GetPopup(pushObj));

            }
            catch (Exception e)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }

        }

        /// <summary>
        /// This is the Android overload. Like the iOS one, it reports failures instead of passing
        /// them up.
        /// </summary>
        public async Task PopUpConfirmation(string title, string body, Event _event)
        {
            try
            {
                PopupPage page = GetPopUpAndroid(title, body, _event);
                await PopupNavigation.Instance.PushAsync(page);
               
            }
            catch (Exception e)
            {
                var method = System.Reflection.MethodBase.GetCurrentMethod();
                System.Collections.Generic.Dictionary<string, string> eventDict = new System.Collections.Generic.Dictionary<string, string>
                {
                    { method.ReflectedType.Name + ":" + method.Name, e.ToString() }
                };
                Analytic.AppCenterAnalyze.AnalyzeError(e, eventDict);
            }

        }


        private void _onButton2Press()
        {
                    }

       

        private void _onButton1Press()
        {
                    }
    }
}
