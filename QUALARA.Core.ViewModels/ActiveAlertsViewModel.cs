/*
 * Keeps a snapshot of the alert service's active alerts and exposes it through count and flag
 * properties, along with commands that lower an alert or show and hide chat through the message
 * relay. When an AlertsChangedMessage with Active set arrives, it copies the service's active
 * alerts, logs the count and raises change notifications on the UI thread. A LogoutMessage only
 * raises the notifications again and does not re-read the list. The user-based properties read the
 * current user on every get.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QUALARA.Core.ViewModels
{
    public class ActiveAlertsViewModel : ViewModelBase
    {
        private readonly IAlertService alertService;
        private readonly IMessageRelay messageRelay;
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// The whole list is replaced rather than changed in place; it starts empty so the count
        /// and Any-based properties work before the first message arrives.
        /// </summary>
        public List<ActiveAlert> ActiveAlerts { get; private set; } = new List<ActiveAlert>();

        public ActiveAlertsViewModel(IAlertService alertService, IMessageRelay messageRelay, IAuthenticationService authenticationService)
        {
            this.alertService = alertService;
            this.messageRelay = messageRelay;
            this.authenticationService = authenticationService;

            // Only the alert's Id is handed to the service; the command does not update
            // ActiveAlerts itself.
            LowerAlert = new Command<ActiveAlert>(a => this.alertService.LowerAlert(a.Id));
            ShowChat = new Command<ActiveAlert>(a =>
            {
                this.messageRelay.Publish(new ShowChatMessage(a.Id));

                return Task.CompletedTask;
            });
            HideChat = new Command(() =>
            {
                this.messageRelay.Publish(new HideChatMessage());

                return Task.CompletedTask;
            });

            // Messages with Active false are ignored here; ToList takes a copy, so later changes
            // in the service show only after the next message.
            this.messageRelay.Subscribe<AlertsChangedMessage>(msg =>
            {
                if (msg.Active)
                {
                    ActiveAlerts = alertService.ActiveAlerts.ToList();
                    messageRelay.Publish(LogMessage.Info("Active alerts count number is: " + ActiveAlerts.Count));
                    UpdateProperties();
                }
            });

            // On logout the list is not cleared; views are only told to re-read the properties.
            this.messageRelay.Subscribe<LogoutMessage>(async _ => await UpdateProperties());
        }

        public bool HasActiveAlerts
        {
            get
            {
                return ActiveAlerts.Any();
            }
        }

        public int ActiveAlertsCount
        {
            get
            {
                return ActiveAlerts.Count;
            }
        }

        /// <summary>
        /// Unlike ActiveAlerts, this reads the service live on every get and keeps alerts whose
        /// cancel window has passed; at 10:00:05 an alert with CanCancelUntil 10:00:03 is kept,
        /// while one with 10:00:08 is not.
        /// </summary>
        public List<ActiveAlert> ActiveAlertsWithoutDelay => alertService.ActiveAlerts.Where(x => x.CanCancelUntil <= DateTime.Now).ToList();

        /// <summary>
        /// A user may have no company; only a company user gets the tray's silent alerts.
        /// </summary>
        public bool IsUserCompanyEnterprise => authenticationService.CurrentUser?.CompanyId != null;

        public int PermissionLevel
        {
            get
            {
                // Reads CurrentUser on every get; with no user signed in there is no permission.
                return authenticationService.CurrentUser?.PermissionLevel ?? 0;
            }
        }

        public Command<ActiveAlert> ShowChat { get; }
        public Command<ActiveAlert> LowerAlert { get; }
        public Command HideChat { get; }

        /// <summary>
        /// HasActiveAlerts and ActiveAlertsCount are derived from ActiveAlerts, so they are
        /// notified together with it on the UI thread.
        /// </summary>
        private Task UpdateProperties()
        {
            return InvokeOnUIThread(() =>
            {
                RaisePropertyChanged(() => ActiveAlerts);
                messageRelay.Publish(LogMessage.Info("Active alerts count number is: " + ActiveAlerts.Count));
                RaisePropertyChanged(() => ActiveAlertsCount);
                RaisePropertyChanged(() => HasActiveAlerts);
            });
        }
    }
}
