/*
 * Builds alert button items from the alert service and splits them into main alerts, ordered by
 * the user's saved positions, and other alerts, filtered by a text query. An AlertsChangedMessage
 * with Active false rebuilds the items on the UI thread and raises every derived property. Every
 * AlertsChangedMessage also asks for a tray menu update. TryLoadSilentAlertTypes separately
 * collects alert types that have no cancellation timeout and do not call E911. Most properties are
 * computed from Alerts on each get, so views see changes only through the notifications raised
 * after a rebuild.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QUALARA.Core.ViewModels
{
    public class AlertListViewModel : ViewModelBase
    {
        private readonly IMessageRelay messageRelay;
        private readonly IAlertService alertService;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// This is the filter text for OtherAlerts; null or whitespace matches everything.
        /// </summary>
        private string query;

        public List<AlertItemViewModel> Alerts { get; } = new List<AlertItemViewModel>();

        /// <summary>
        /// Alert types the tray raises straight away: no cancellation countdown and no E911 step.
        /// </summary>
        public List<AlertType> SilentAlertTypes { get; } = new List<AlertType>();

        public AlertListViewModel(IAlertService alertService, IMessageRelay messageRelay, IAuthenticationService authenticationService)
        {
            this.messageRelay = messageRelay;
            this.alertService = alertService;
            this.authenticationService = authenticationService;

            this.messageRelay.Subscribe<AlertsChangedMessage>(msg =>
            {
                // Only changes with Active false rebuild the list, but the tray menu update is
                // published for both kinds of change.
                if (!msg.Active) UpdateAlerts();
                this.messageRelay.Publish(new UpdateTrayMenuMessage());
            });
        }

        public async void UpdateAlerts()
        {
            await InvokeOnUIThread(() =>
            {
                try
                {
                    // The list is refilled in place because the property has no setter, so views
                    // learn of the change only from the notifications below.
                    Alerts.Clear();
                    Alerts.AddRange(alertService.Alerts
                            .Select(x => AlertItemViewModel.FromModel(x, alertService)));

                    HasMain = Alerts.Any(x => x.IsMain);
                    HasNonMain = Alerts.Any(x => !x.IsMain);

                    // Resetting the backing flag shows the main section again after each rebuild,
                    // even if it had been turned off.
                    DisplayMainAlerts = HasMain;

                    RaisePropertyChanged(() => HasMain);
                    RaisePropertyChanged(() => HasNonMain);
                    RaisePropertyChanged(() => DisplayMainAlerts);
                    RaisePropertyChanged(() => HasAlerts);
                    RaisePropertyChanged(() => MainAlerts);
                    RaisePropertyChanged(() => OtherAlerts);
                    RaisePropertyChanged(() => AlertsCount);
                    RaisePropertyChanged(() => FirstMainAlert);
                    RaisePropertyChanged(() => HasSecondMain);
                    RaisePropertyChanged(() => SecondMainAlert);
                }
                catch
                {
                }
            });
        }

        public Task TryLoadSilentAlertTypes()
        {
            SilentAlertTypes.Clear();
            // A null timeout counts as 0, so a type with a null timeout and no E911 call is
            // silent, while one with a timeout of 10 or with CallsE911 set is not.
            SilentAlertTypes.AddRange(alertService.Alerts.Where(x => (x.CancellationTimeout ?? 0) == 0 && !x.CallsE911));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Finds the model behind the first main item by Id; the result is null when there are no
        /// main alerts or the service has no type with that Id.
        /// </summary>
        public AlertType DefaultAlertType => FirstMainAlert == null ? null : alertService.Alerts.FirstOrDefault(x => x.Id == FirstMainAlert.Id);

        public string Query
        {
            get
            {
                return query;
            }
            set
            {
                Set(ref query, value);
                // OtherAlerts depends on the query, so it is notified together with Query.
                RaisePropertyChanged(() => OtherAlerts);
            }
        }

        private bool displayMainAlerts = true;

        public bool DisplayMainAlerts
        {
            // Setting this to true has no visible effect while there are no main alerts.
            get { return displayMainAlerts && HasMain; }
            set { Set(ref displayMainAlerts, value); }
        }

        public IEnumerable<AlertItemViewModel> OtherAlerts
        {
            get
            {
                // Uses a case-insensitive substring match on Title, so the query "Fire" matches
                // the title "fire drill"; main alerts are never filtered by the query.
                return Alerts.Where(x => !x.IsMain && (string.IsNullOrWhiteSpace(query) || x.Title.ToLower().Contains(query.ToLower())));
            }
        }

        public IEnumerable<AlertItemViewModel> MainAlerts
        {
            get
            {
                // Alerts with no matching user setting, no user or no settings take position 0; the
                // original order is kept among equal positions.
                return Alerts.Where(x => x.IsMain)
                    .OrderBy(x => authenticationService.CurrentUser?.UserMainAlertSettings?.FirstOrDefault(y => y.AlertTypeId == x.Id)?.Position ?? 0);
            }
        }

        public bool HasMain { get; private set; }

        public bool HasSecondMain
        {
            get
            {
                // Each get repeats MainAlerts' lookup and sort over the user's settings.
                return MainAlerts.Count() > 1;
            }
        }

        public bool HasNonMain { get; private set; }

        public bool HasAlerts
        {
            get
            {
                return Alerts.Any();
            }
        }

        public int AlertsCount
        {
            get
            {
                return Alerts.Count;
            }
        }

        public AlertItemViewModel FirstMainAlert
        {
            get
            {
                return MainAlerts.FirstOrDefault();
            }
        }

        /// <summary>
        /// Takes the second main alert; with one main alert it returns the same item as
        /// FirstMainAlert.
        /// </summary>
        public AlertItemViewModel SecondMainAlert
        {
            get
            {
                // Returns null when there are no main alerts.
                return MainAlerts.Take(2).LastOrDefault();
            }
        }
    }
}
