/*
 * Keeps one SignalR connection to the notification endpoint and turns vehicle positions into
 * PositionChanged events. StartSignalService builds and starts the connection with the stored API
 * token. Broadcast positions, and the latest position fetched when StartListenToCar joins a
 * vehicle's group, reach CheckPosition on a pool thread. When joining or leaving a group fails,
 * RestartSignalRWithNewToken tries a silent login, saves the new token and expiry, rebuilds the
 * connection and retries the group call once. Failures are reported to analytics rather than
 * thrown.
 */
using TelteRex.Analytic;
using TelteRex.Helpers;
using TelteRex.Models.Environment;
using TelteRex.Models.Positions;
using TelteRex.Services.Settings;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using TelteRex.Platform;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TelteRex.Services.SignalR
{

    /*
   * Helper class för SignalR så man kan lyssna på ändringar i bildatan.
   */
    public class SignalRClient
    {
        /// <summary>
        /// Both services are fetched from Startup.ServiceProvider when the client is created, so
        /// they must be registered before then.
        /// </summary>
        private readonly IUserSettings _userSettings;
        private readonly IB2CAuthClient _b2cauthClient;
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// Null until StartSignalService runs, and replaced by a new connection on each restart.
        /// </summary>
        HubConnection digorHub = null;

        public string token { get; set; }

        public SignalRClient()
        {
            _userSettings = Startup.ServiceProvider.GetService<IUserSettings>();
            _b2cauthClient = Startup.ServiceProvider.GetService<IB2CAuthClient>();
        }

        public async Task<bool> CheckIfServiceIsRunning()
        {
            // A non-empty ConnectionId is taken to mean the connection is up.
            if (digorHub != null && !string.IsNullOrEmpty(digorHub.ConnectionId))
            {
                // IS connected
                return true;
            }
            return false;
        }
        /*
         * En metod som startar hubben, både för Android och iOS
         */
        public async Task<bool> StartSignalService()
        {
            try
            {
                // The path "/api" is added to the active environment's notification endpoint.
                var hubUrl = EnvironmentSettings.Instance.ActiveEnvironment.ApiEndPointNotification + "/api";
                // Each call builds a new connection and replaces the field; the previous
                // connection is stopped and disposed first, so its events do not come twice.
                if (digorHub != null)
                {
                    await digorHub.DisposeAsync();
                }
                this.digorHub = new HubConnectionBuilder()
                    .WithAutomaticReconnect()
                    .WithUrl(hubUrl, options =>
                    {
                        // The token is read through ApiToken.Get whenever the connection needs
                        // one, so a token saved by SetNewTokenIfPossible is used on the next
                        // connect.
                        options.AccessTokenProvider = _userSettings.ApiToken.Get;
                    })
                    .Build();
                digorHub.On("OnBroadcast", (NorvaniaVehiclePosition message) =>
                {
                    // Messages without an Id are dropped; the rest are handed to a pool thread, so
                    // event handlers do not run inside the connection's callback.
                    if (message != null && message.Id != null)
                    {
                        Task.Run(() =>
                        {
                            CheckPosition(message);
                        });
                    }
                });

                await digorHub.StartAsync();
                return true;
            }
            catch (Exception ex)
            {
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                   };
                AppCenterAnalyze.AnalyzeError(ex,properties);
                // A failed start leaves digorHub holding the unstarted connection and returns
                // false.
                return false;
            }
        }

        /// <summary>
        /// If StartSignalService has not run, digorHub is null and this call throws, which leads
        /// into the restart path below and so starts the connection.
        /// </summary>
        public async Task StartListenToCar(string vehicleId)
        {
            try
            {
                var vehiclePosition =
                       await digorHub.InvokeAsync<NorvaniaVehiclePosition>("GetLatestPositionById", vehicleId);
                if (vehiclePosition != null)
                {
                    // Only positions with both coordinates above zero are raised, so a position at
                    // latitude 0 or with a negative coordinate is skipped; the group is joined
                    // either way.
                    if (vehiclePosition.Latitude > 0 && vehiclePosition.Longitude > 0)
                    {
                        Task.Run(() =>
                        {
                            CheckPosition(vehiclePosition);
                        });
                    }
                }
                else
                {
                    // The event records the vehicle id and the local time to the minute.
                    Dictionary<string, string> properties =
                            new Dictionary<string, string> {
                        { "Car", $"VehicleId : {vehicleId}, Tid : {DateTime.Now.ToString("yyyy-MM-dd HH:mm")}" }
                            };
                    AppCenterAnalyze.AnalyzeEvent("NoLatestPosition", properties);
                }

                await digorHub.InvokeAsync("JoinGroup", vehicleId);
            }
            catch (Exception ex)
            {
                // handle exception 
                // ev. check token and handle refresh if needed. 
                try
                {
                    // Only JoinGroup is retried after a restart; the latest position is not
                    // fetched again.
                    bool started = await RestartSignalRWithNewToken();
                    if (started)
                    {
                        await digorHub.InvokeAsync("JoinGroup", vehicleId);
                    }
                    else
                    {
                        // No new hub: the first failure is reported below.
                        throw;
                    }

                }
                catch (Exception e2)
                {
                    MethodBase method = MethodInfo.GetCurrentMethod();
                    var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, e2.ToString() }
                   };
                    AppCenterAnalyze.AnalyzeError(e2,properties);
                }
            }
        }
        public async Task StopListenToCar(string vehicleId)
        {
            try
            {
                await digorHub.InvokeAsync("LeaveGroup", vehicleId);
            }
            catch (Exception ex)
            {
                // handle exception 
                // ev. check token and handle refresh if needed. 
                try
                {
                    bool started = await RestartSignalRWithNewToken();
                    if (started)
                    {
                        await digorHub.InvokeAsync("LeaveGroup", vehicleId);
                    }
                    else
                    {
                        throw;
                    }

                }
                catch (Exception e2)
                {
                    MethodBase method = MethodInfo.GetCurrentMethod();
                    var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, e2.ToString() }
                   };
                    AppCenterAnalyze.AnalyzeError(e2,properties);
                }
            }
        }

        /// <summary>
        /// True only when a new token was saved and the connection started again.
        /// </summary>
        private async Task<bool> RestartSignalRWithNewToken()
        {
            bool tokenSet = await SetNewTokenIfPossible();
            if (tokenSet)
            {
                var started = await StartSignalService();
                if (started)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A login that returns no token gives false without a report; a thrown error goes to
        /// Crashes.TrackError instead of AppCenterAnalyze.
        /// </summary>
        private async Task<bool> SetNewTokenIfPossible()
        {

            try
            {

                var authResult = await _b2cauthClient.SilentLogin();
                if (authResult?.AccessToken != null)
                {
                    await _userSettings.ApiToken.Set(authResult.AccessToken);
                    var exires = CommonHelper.GetExpireDate(authResult);
                    await _userSettings.TokenExpires.Set(exires);
                    return true;
                }
            }

            catch (Exception ex)
            {
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                   };
                Crashes.TrackError(ex, properties);
            }
            return false;
        }

        /// <summary>
        /// Exceptions from event handlers are reported rather than passed to the caller. From the
        /// hub paths above this runs on a pool thread, so handlers that touch the UI must switch
        /// threads themselves.
        /// </summary>
        public void CheckPosition(NorvaniaVehiclePosition pos)
        {
            PositionEventArgs args = new PositionEventArgs(pos);
            try
            {
                OnPositionUpdated(args);
            }
            catch (Exception ex)
            {
                MethodBase method = MethodInfo.GetCurrentMethod();
                var properties = new Dictionary<string, string> {
                        { method.ReflectedType.Name + ":" + method.Name, ex.ToString() }
                   };
                AppCenterAnalyze.AnalyzeError(ex,properties);

            }
        }
        /// <summary>
        /// Virtual, so a subclass can change how the event is raised; with no subscribers nothing
        /// happens.
        /// </summary>
        protected virtual void OnPositionUpdated(PositionEventArgs e)
        {
            PositionChanged?.Invoke(this, e);
        }
    }
}
