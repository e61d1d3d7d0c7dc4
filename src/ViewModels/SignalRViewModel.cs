/*
 * Wraps a SignalRClient for the map and test pages. It creates the client on first use, starts its
 * hub connection when it is not running, and forwards each position change through
 * MessagingCenter. StartListeningToCar and StopListeningToCar record the followed car and delegate
 * to the client. They need UpdatePositions or StartCommand to have created positionService first.
 */
using TelteRex.Models.Positions;
using TelteRex.Services.SignalR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelteRex.ViewModels
{
    public class SignalRViewModel : BaseViewModel
    {
        public Dictionary<string, List<PositionEventArgs>> Cars { get; set; }
        public SignalRClient positionService { get; set; }
        public SignalRViewModel()
        {
            Cars = new Dictionary<string, List<PositionEventArgs>>();

            StartCommand = new Command(async () => await Start());
        }

        // The map page's back button.
        public ICommand GoBackCommand
        {
            // A new Command is built on each read of the property, and it navigates back one
            // level.
            get { return new Command(async () => await Shell.Current.GoToAsync("..")); }
        }

        // The test page's button: starts the hub and tells in MessageText whether it runs.
        public ICommand StartCommand { get; }

        string messageText;
        public string MessageText
        {
            get { return messageText; }
            set { SetProperty(ref messageText, value); }
        }

        private async Task Start()
        {
            await UpdatePositions();
            // Connection state is checked after UpdatePositions completes, so the message reflects
            // the attempt just made.
            MessageText = await positionService.CheckIfServiceIsRunning() ? "SignalR är ansluten" : "SignalR kunde inte ansluta";
        }

       
        public async Task UpdatePositions()
        {
            // The client setup and connection run on the thread pool, and the caller awaits them.
            await Task.Run(() => { return runPositions(); });
            
        }

        private async Task runPositions()
        {
           
                // The client is created only once, so the PositionChanged handler is attached only
                // once.
                if (positionService == null)
                {
                    positionService = new SignalRClient();

                    positionService.PositionChanged += PositionService_PositionChanged;
                }

                if (!await positionService.CheckIfServiceIsRunning())
                {
                    await positionService.StartSignalService();
                }
            
        }


        public string CurrentCar { get; set; }
        
        public async Task StartListeningToCar(string carId)
        {
            CurrentCar = carId;
            await positionService.StartListenToCar(carId);
        }

        public async Task StopListeningToCar(string carId)
        {
            CurrentCar = null;
            await positionService.StopListenToCar(carId);
        }

        /// <summary>
        /// The message name matches the one NotificationViewModel subscribes to, but the argument
        /// here is PositionEventArgs. Only subscribers registered for &lt;object,
        /// PositionEventArgs&gt; receive it.
        /// </summary>
        private void PositionService_PositionChanged(object sender, PositionEventArgs e)
        {
            MessagingCenter.Send<object, PositionEventArgs>(this, "NotificationReceived", e);
        }
    }
}
