/*
 * Keeps the signed-in user's alert types and active alerts in memory and keeps them current from
 * the API and from relay messages. The constructor wires handlers for login, logout, chat, raised
 * and ended alerts, network changes, sync requests and location changes, and creates an idle timer
 * whose ticks call Synchronize. A login runs Initialize, which starts the timer on non-mobile
 * builds and synchronizes once; a logout stops the timer, cancels pending alerts and empties both
 * lists. RaiseAlert may run a cancellable countdown, then posts the alert to the API under a
 * semaphore and resynchronizes. Every list change is announced with AlertsChangedMessage, where
 * Active = true means the active-alert list changed.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QUALARA.Core.Services
{
    public sealed class AlertService : IAlertService
    {
        private readonly IApiClient apiClient;
        private readonly IMessageRelay messageRelay;
        private readonly IAuthenticationService authenticationService;
        private readonly ISettingsService settingsService;
        private readonly ILocationProvider locationProvider;
        private readonly Configuration configuration;
        /// <summary>
        /// Created last in the constructor with infinite due time and period, so it stays idle
        /// until Initialize, a SynchronizeMessage or a regained network changes it.
        /// </summary>
        private readonly Timer synchronizationTimer;

        private readonly List<AlertType> alerts = new List<AlertType>();
        private readonly List<ActiveAlert> activeAlerts = new List<ActiveAlert>();
        /// <summary>
        /// Serializes the AlertRaisedMessage handler, so two messages for the same alert cannot
        /// both pass the duplicate check and add it twice.
        /// </summary>
        private readonly SemaphoreSlim alertSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes the final re-check and API post in RaiseAlert, so repeated presses cannot
        /// raise the same type twice.
        /// </summary>
        private readonly SemaphoreSlim raiseAlertSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set by a non-forced Initialize and cleared on logout; a regained network only restarts
        /// synchronization while it is set.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// True while a cancellable countdown runs; any other cancellable raise during that time
        /// returns false at once.
        /// </summary>
        private bool timeoutActive;
        /// <summary>
        /// Starts true; the network handler compares it with each new value to detect the change
        /// from offline to online.
        /// </summary>
        private bool networkAvailable = true;

        /// <summary>
        /// UserCanLowerAlert grants lowering only on an exact match with one of these two levels.
        /// </summary>
        public static int Group_Admin_Permission_Level = 3;
        public static int Company_Admin_Permission_Level = 4;

        // Readers get copies taken under the list's lock, because a timer tick synchronizes on a
        // pool thread while handlers and the UI read and change the same lists.
        public IEnumerable<AlertType> Alerts { get { lock (this.alerts) return this.alerts.ToList(); } }
        public IEnumerable<ActiveAlert> ActiveAlerts { get { lock (this.activeAlerts) return this.activeAlerts.ToList(); } }

        /// <summary>
        /// Set to null when Synchronize starts and to the current time after each successful fetch,
        /// so null means no successful sync yet, no user, or a sync in progress.
        /// </summary>
        public DateTime? LastSynchronization { get; private set; }

        public AlertService(IApiClient apiClient, IMessageRelay messageRelay, ISettingsService settingsService, IAuthenticationService authenticationService, ILocationProvider locationProvider, Configuration configuration)
        {
            this.apiClient = apiClient;
            this.messageRelay = messageRelay;
            this.settingsService = settingsService;
            this.authenticationService = authenticationService;
            this.configuration = configuration;

            this.locationProvider = locationProvider;

            // Repeated logins without a logout do nothing, because Initialize(false) returns once
            // initialized is set.
            this.messageRelay.Subscribe<LoginMessage>(async _ => await Initialize(false));
            this.messageRelay.Subscribe<LogoutMessage>(m =>
            {
                this.initialized = false;
                // Passing -1 for due time and period stops the timer.
                this.synchronizationTimer.Change(-1, -1);
                // Only alerts whose CanCancelUntil is still in the future get their token sources
                // cancelled; the loop runs over a copy, so the clears below cannot disturb it.
                foreach (var alert in this.ActiveAlerts.Where(x => x.CanCancelUntil > DateTime.Now).ToList())
                {
                    if (!alert.TokenSource.IsCancellationRequested)
                        alert.TokenSource.Cancel();
                }
                lock (this.alerts) this.alerts.Clear();
                lock (this.activeAlerts) this.activeAlerts.Clear();
                // Two messages are published because listeners tell the alert-type list (no Active
                // flag) from the active-alert list (Active = true).
                this.messageRelay.Publish(new AlertsChangedMessage());
                this.messageRelay.Publish(new AlertsChangedMessage() { Active = true });
                this.messageRelay.Publish(LogMessage.Info("Logging out"));
            });

            // Appends the chat message to its active alert; a repeat of a payload id already
            // present, or a message for an alert not held locally, is dropped.
            this.messageRelay.Subscribe<ChatMessage>(msg =>
            {
                var alert = this.ActiveAlerts.FirstOrDefault(x => x.Id == msg.Payload.AlertId);
                if (alert != null)
                {
                    if (!alert.Chat.Any(x => x.Payload.Id == msg.Payload.Id))
                        alert.Chat.Add(msg);
                }
            });

            this.messageRelay.Subscribe<AlertRaisedMessage>(async msg =>
            {
                this.messageRelay.Publish(
                    LogMessage.Info($"AlertRaisedMessage received (alert type id {msg.Payload.AlertId})"));
                // Every exit from the critical section below releases the semaphore before
                // returning.
                await this.alertSemaphore.WaitAsync();
                if (this.ActiveAlerts.Any(x => x.Id == msg.Payload.AlertId))
                {
                    this.alertSemaphore.Release();
                    return;
                }

                int userId = this.authenticationService.CurrentUser.Id;
                var alert = await this.apiClient.GetActiveAlert(msg.Payload.AlertId);

                // A failed fetch is skipped, as is any alert whose type is already active here, so
                // this path keeps at most one active alert per type.
                if (alert.Error || this.ActiveAlerts.Any(x => x.Alert.Id == alert.Value.AlertTypeId))
                {
                    this.alertSemaphore.Release();
                    return;
                }

                lock (this.activeAlerts) this.activeAlerts.Add(ActiveAlert.FromAlert(alert.Value, userId));

                // The sound plays only when enabled in settings, when the message is marked
                // Displayed, and when someone other than the current user raised the alert.
                if (this.settingsService.Settings.AlertSoundEnabled && msg.Payload.Displayed && alert.Value.RaisingUserId != userId)
                    this.messageRelay.Publish(new PlayAlertSoundMessage(true));
                this.messageRelay.Publish(new AlertsChangedMessage() { Active = true });
                this.messageRelay.Publish(new ShowChatMessage(alert.Value.Id, false));

                this.alertSemaphore.Release();
            });

            this.messageRelay.Subscribe<AlertEndedMessage>(msg =>
            {
                this.messageRelay.Publish(LogMessage.Info(
                    $"AlertEndedMessage received (alert id {msg.Payload})"));

                // An end for an id not held locally is ignored and publishes nothing.
                var alert = this.ActiveAlerts.FirstOrDefault(x => x.Id == msg.Payload);
                if (alert == null)
                    return;

                lock (this.activeAlerts) this.activeAlerts.Remove(alert);
                this.messageRelay.Publish(new AlertsChangedMessage() { Active = true });
            });

            this.messageRelay.Subscribe<NetworkChangedMessage>(msg =>
            {
                // Reacts only to an offline-to-online change after initialization: mobile syncs
                // once directly without awaiting, other builds restart the timer so it ticks now
                // and then every interval.
                if (msg.NetworkAvailable && !this.networkAvailable && this.initialized)
                {
                    if (this.configuration.IsMobile)
                        this.Synchronize();
                    else
                        this.synchronizationTimer.Change(TimeSpan.Zero, this.configuration.SynchronizationInterval);
                }

                // Recorded after the check, so the check above compares the old value with the new
                // one.
                this.networkAvailable = msg.NetworkAvailable;
            });

            // Forces an immediate tick and restarts the period; this also starts periodic ticks on
            // mobile builds, where Initialize leaves the timer idle.
            this.messageRelay.Subscribe<SynchronizeMessage>(m =>
                this.synchronizationTimer.Change(TimeSpan.Zero, this.configuration.SynchronizationInterval)
            );

            this.messageRelay.Subscribe<LocationSelectionChanged>(async _ =>
            {
                // Reloads only alert types, because those are filtered by the selected location;
                // skipped while LastSynchronization is null, before the first sync or while one is
                // running.
                if (this.LastSynchronization == null)
                    return;
                var userId = this.authenticationService.CurrentUser.Id;
                await this.GetAlertsByUserIdAsync(userId);
            });

            // Ticks run on pool threads; a Synchronize that outlasts the interval can overlap the
            // next tick.
            this.synchronizationTimer = new Timer(async _ => await this.Synchronize(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// With force, the initialized check is bypassed and the flag is left unchanged. On
        /// non-mobile builds the first tick comes one interval later, since the first sync is
        /// awaited here directly.
        /// </summary>
        public async Task Initialize(bool force)
        {
            if (!force && this.initialized) return;
            if (!force) this.initialized = true;

            this.messageRelay.Publish(LogMessage.Info($"Initializing alert service (forcefully: {force})"));

            if (!configuration.IsMobile)
                this.synchronizationTimer.Change(this.configuration.SynchronizationInterval, this.configuration.SynchronizationInterval);
            await this.Synchronize();
        }

        public Task<bool> Button1Pressed() => this.ButtonPressed(1);
        public Task<bool> Button2Pressed() => this.ButtonPressed(2);

        /// <summary>
        /// Returns true only after the API accepts the alert. It returns false when the type is
        /// already active (its chat is shown instead), when the type is unknown, when a cancellable
        /// alert is raised offline or during another countdown, when the countdown is cancelled,
        /// and when the API reports an error.
        /// </summary>
        public async Task<bool> RaiseAlert(int alertId, int hardwareButton = 0)
        {
            var activeAlert = this.ActiveAlerts.FirstOrDefault(x => x.Alert.Id == alertId);
            if (activeAlert != null)
            {
                this.messageRelay.Publish(new ShowChatMessage(activeAlert.Id));
                return false;
            }

            this.messageRelay.Publish(LogMessage.Info($"Raising alert {alertId}"));
            var alert = this.Alerts?.FirstOrDefault(x => x.Id == alertId);
            if (alert == null)
                return false;

            // A null or zero timeout means no countdown; a timeout of 5 gives a five-second window
            // in which the raise can be cancelled.
            bool canCancel = alert.CancellationTimeout != null && alert.CancellationTimeout != 0;

            // The offline check applies only to cancellable alerts; other alerts go straight to
            // the request even offline.
            if (!this.networkAvailable && canCancel)
            {
                this.messageRelay.Publish(new PopupMessage
                {
                    Title = "Network unavailable",
                    Content = "Your device is offline. Please check your network connection and try again."
                });
                return false;
            }

            if (canCancel && this.timeoutActive)
                return false;

            //Alert cancellation timeout

            if (canCancel)
            {
                this.timeoutActive = true;
                // Listeners to ShowDelayMessage cancel its token source to abort; Task.Delay then
                // throws TaskCanceledException, and the finally block clears timeoutActive on
                // every path.
                var message = new ShowDelayMessage(alert, new CancellationTokenSource());
                this.messageRelay.Publish(message);
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(alert.CancellationTimeout.Value), message.CancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    this.messageRelay.Publish(new AlertCanceledMessage());
                    this.messageRelay.Publish(LogMessage.Info($"Canceling alert {alertId}"));
                    return false;
                }
                finally
                {
                    this.timeoutActive = false;
                }
            }
            else
            {
                // Non-cancellable alerts still announce the delay, but with no token source, and
                // do not wait.
                var message = new ShowDelayMessage(alert, null);
                this.messageRelay.Publish(message);
            }

            //alert raised, proceeding with request

            var location = await this.locationProvider.GetLocation();

            // check if someone beat us to it
            await this.raiseAlertSemaphore.WaitAsync(); // needed if user activates raise alert button from mobile device multiple times
            // Checked again because a sync or an AlertRaisedMessage may have added this type
            // during the countdown or the location lookup.
            activeAlert = this.ActiveAlerts.FirstOrDefault(x => x.Alert.Id == alertId);
            if (activeAlert != null)
            {
                this.raiseAlertSemaphore.Release();
                this.messageRelay.Publish(new ShowChatMessage(activeAlert.Id));
                return false;
            }

            // A TagId of 0 means no tag, so both LocationId and LocationTag are sent as null.
            var locationTag = this.locationProvider.GetCurrentLocationTag();
            var alertResponse = await this.apiClient.RaiseAlert(new RaiseAlertRequest
            {
                AlertTypeId = alertId,
                RaisingUserId = this.authenticationService.CurrentUser.Id,
                IsRaisedByMobile = this.configuration.IsMobile,
                LocationId = locationTag.TagId == 0 ? (int?)null : locationTag.LocationId,
                LocationTag = locationTag.TagId == 0 ? null : locationTag.Tag,
                Latitude = location.latitude,
                Longitude = location.longitude
            }); // only way of getting activeAlert id
            this.raiseAlertSemaphore.Release();

            if (alertResponse.Error)
            {
                this.messageRelay.Publish(LogMessage.Warning("Failed to raise an alert. Service error message: " + alertResponse.Message));
                // Waits one second before reporting the failure, then resynchronizes so the lists
                // match the server.
                await Task.Delay(1000);
                this.messageRelay.Publish(new AlertRaisingFailedMessage { Message = alertResponse.Message });
                await this.Synchronize();
                return false;
            }
            // Button 1 uses the user's first button message and any other nonzero value the
            // second; a raise from the UI passes 0 and sends no chat message.
            if (hardwareButton != 0)
            {
                var msg = hardwareButton == 1 ? this.authenticationService.CurrentUser?.HardwareButton1Message : this.authenticationService.CurrentUser?.HardwareButton2Message;
                if (!string.IsNullOrWhiteSpace(msg))
                    await this.apiClient.SendChatMessage(alertResponse.Value.Id, msg);
            }

            if (!string.IsNullOrWhiteSpace(alertResponse.Value.EmergencyPhoneNumber))
            {
                this.messageRelay.Publish(new Call911PromptMessage() { EmergencyNumber = alertResponse.Value.EmergencyPhoneNumber });
            }

            await this.Synchronize();
            this.messageRelay.Publish(new ShowChatMessage(alertResponse.Value.Id));
            // Error is already known to be false here, so this returns true.
            return !alertResponse.Error;
        }

        /// <summary>
        /// On success it publishes AlertEndedMessage, which the handler above uses to remove the
        /// alert locally; an error response leaves everything unchanged.
        /// </summary>
        public async Task LowerAlert(int alertId)
        {
            var response = await this.apiClient.LowerAlert(alertId);
            if (!response.Error)
            {
                this.messageRelay.Publish(new AlertEndedMessage { Payload = alertId });
                this.messageRelay.Publish(new AlertsChangedMessage() { Active = true });
            }
        }

        /// <summary>
        /// Requires CurrentUser to be set; true when the user's main-alert settings include this
        /// type's id.
        /// </summary>
        public bool IsMain(AlertType alert) => this.authenticationService.CurrentUser.UserMainAlertSettings.Any(x => x.AlertTypeId == alert.Id);

        /// <summary>
        /// Returns with LastSynchronization still null when no user is signed in. Alert types are
        /// fetched before active alerts, and each fetch updates its own list.
        /// </summary>
        public async Task Synchronize()
        {
            this.LastSynchronization = null;
            if (this.authenticationService.CurrentUser == null) return;
            if (!configuration.IsMobile)
                this.messageRelay.Publish(LogMessage.Info("Synchronizing alert data"));
            var userId = this.authenticationService.CurrentUser.Id;
            await this.GetAlertsByUserIdAsync(userId);
            await this.GetActiveAlertsByUserIdAsync(userId);
        }

        private async Task<bool> ButtonPressed(int number)
        {
            this.messageRelay.Publish(LogMessage.Info($"Button {number} pressed"));
            // Takes the first hardware setting for this button with a type assigned; null when
            // none is configured.
            var alertTypeId = this.authenticationService.CurrentUser.UserHardwareSettings?.FirstOrDefault(x => x.ButtonNo == number && x.AlertTypeId != null)?.AlertTypeId;
            this.messageRelay.Publish(LogMessage.Info($"AlertTypeId is equal: {alertTypeId}"));

            // Reads types fresh from the API rather than from the cached list; alertType is null
            // when the id is missing or the call fails.
            var alertTypes = await this.apiClient.GetAlerts(this.authenticationService.CurrentUser.Id);
            var alertType = alertTypes.Value?.SingleOrDefault(x => x.Id == alertTypeId);

            try
            {
                // Mobile raises without E911 checks; a null alertTypeId makes .Value throw, which
                // the catch below logs before returning false.
                if (this.configuration.IsMobile)
                {
                    this.messageRelay.Publish(LogMessage.Info("Alert raised properly by pressing button on mobile device"));
                    return await this.RaiseAlert(alertTypeId.Value, number);
                }
                else if (!alertType.CallsE911 || alertType.E911AlertBehavior == E911AlertBehavior.RaiseImmediately)
                {
                    this.messageRelay.Publish(LogMessage.Info("Alert raised by pressing button properly"));
                    return await this.RaiseAlert(alertTypeId.Value, number);
                }
                else if (this.MessagePopupCanBeShown(alertType))
                {
                    this.messageRelay.Publish(new ShowPopupMessage
                    {
                        Title = "E911 Notice",
                        ContentKey = "E911AlertNotice",
                        Action = async () => await this.RaiseAlert(alertTypeId.Value, number),
                        ActionText = "Yes, raise alert",
                        E911AlertBehavior = alertType.E911AlertBehavior
                    });
                    this.messageRelay.Publish(LogMessage.Info("Alert raised by pressing button properly with timeout popup shown"));
                }
            }
            catch (Exception ex)
            {
                this.messageRelay.Publish(LogMessage.Info("Alert raising failed"));
                this.messageRelay.Publish(LogMessage.Error(ex.Message));
            }
            return false;
        }

        private bool MessagePopupCanBeShown(AlertType alertType) => (alertType.CallsE911 || alertType.E911AlertBehavior == E911AlertBehavior.AskWithTimeout || alertType.E911AlertBehavior == E911AlertBehavior.AskAndWait);

        /// <summary>
        /// On an API error the cached types stay unchanged. Clearing and refilling use separate
        /// locks, so a reader in between can briefly see an empty list.
        /// </summary>
        private async Task GetAlertsByUserIdAsync(int userId)
        {
            this.messageRelay.Publish(LogMessage.Info("Synchronizing alerts for userId: " + userId));
            var alertsResult = await this.apiClient.GetAlerts(userId);
            if (!alertsResult.Error)
            {
                lock (alerts) alerts.Clear();
                var alertItems = alertsResult.Value;
                var currentSelectedLocation = this.settingsService.Settings.SelectedLocation;

                // With a selected location of 7, types whose location ids are empty or [3, 7] are
                // kept and [3] is dropped; a null or 0 selection keeps all types.
                if (currentSelectedLocation.HasValue && currentSelectedLocation.Value != 0)
                {
                    var filteredAlertsByLocationId = alertsResult.Value.Where(x => x.LocationsIds.IsNullOrEmpty() || x.LocationsIds.Contains(currentSelectedLocation.Value));
                    alertItems = filteredAlertsByLocationId.ToList();
                }

                lock (alerts) alerts.AddRange(alertItems);
                this.LastSynchronization = DateTime.Now;
                this.messageRelay.Publish(new AlertsChangedMessage());
                if (!configuration.IsMobile)
                    this.messageRelay.Publish(LogMessage.Info("Found alert types: " +
                        string.Join(", ", this.Alerts.Select(x => $"{x.Id} ({x.CanBeLoweredByRaisingUser})"))));
            }
        }

        /// <summary>
        /// On an API error the cached active alerts stay unchanged; otherwise the list is replaced
        /// with the server's set, marked for the current user.
        /// </summary>
        private async Task GetActiveAlertsByUserIdAsync(int userId)
        {
            var activeAlertsResult = await this.apiClient.GetActiveAlerts();
            if (!activeAlertsResult.Error)
            {
                // Server ids not yet held, in server order: with server [4, 9, 12] and cached [4],
                // the result is 9 and 12, and only 9 is announced below.
                var newActiveAlertsAppeared = activeAlertsResult.Value.Select(x => x.Id).Except(this.ActiveAlerts.Select(x => x.Id));
                if (newActiveAlertsAppeared.Any())
                {
                    var newestRaisedAlertId = newActiveAlertsAppeared.First();
                    this.messageRelay.Publish(LogMessage.Info("Appearing of new active alert, trying to bring application to front"));
                    // Announced before the local list is replaced, so the handler's duplicate
                    // check runs against the old contents.
                    this.messageRelay.Publish(new AlertRaisedMessage
                    {
                        Type = "raiseAlert",
                        Payload = new AlertRaisedMessagePayload
                        {
                            AlertId = newestRaisedAlertId,
                            Displayed = true
                        }
                    });
                }

                lock (this.activeAlerts)
                {
                    this.activeAlerts.Clear();
                    this.activeAlerts.AddRange(activeAlertsResult.Value.Select(x => ActiveAlert.FromAlert(x, userId)));
                }
                this.LastSynchronization = DateTime.Now;
                this.messageRelay.Publish(new AlertsChangedMessage() { Active = true });
                if (!this.configuration.IsMobile && this.ActiveAlerts.Any())
                    this.messageRelay.Publish(LogMessage.Info("Found alerts: " +
                        string.Join(", ", this.ActiveAlerts.Select(x => $"{x.Id} of type {x.Alert.Id} by {x.RaisingUserId}"))));
            }
        }

        /// <summary>
        /// True when the user raised the alert and its type allows the raiser to lower it, or when
        /// the level is exactly 3 or 4; level 5, for example, returns false. A null alert only
        /// skips the first test.
        /// </summary>
        public bool UserCanLowerAlert(ActiveAlert alert, int permissionLevel)
        {
            this.messageRelay.Publish(LogMessage.Info($"Current user permission level: {permissionLevel}"));
            if (alert != null && alert.Alert.CanBeLoweredByRaisingUser && alert.RaisedByUser)
            {
                this.messageRelay.Publish(LogMessage.Info("Alert can be lower by raising user"));
                return true;
            }
            else if (Group_Admin_Permission_Level == permissionLevel || Company_Admin_Permission_Level == permissionLevel)
            {
                this.messageRelay.Publish(LogMessage.Info("Alert can be lower due to permission level"));
                return true;
            }
            else
                return false;
        }
    }
}
